/*
 * Builds PackNode headers from a file name and content size, encoding text as GB2312 and sizing
 * each node as header plus content.
 */
using System;

using System.Text;
using System.Runtime.InteropServices;

namespace LibPack
{
    public class PackNodeFactory
    {
        /// <summary>
        /// Field sizes summed under Pack = 1, giving 316, which matches Marshal.SizeOf of a node.
        /// </summary>
        public static int BaseHeadSize = 8 + 8 + 280 + 4 + 8 + 8;
        public static System.Text.Encoding Encode = System.Text.Encoding.GetEncoding("gb2312");

        public static string Signature = "##abc##";
        private static byte[] byteSignature = Encode.GetBytes(Signature);

        public static PackNode Create(string strFileName,UInt64 nContentSize)
        {
            PackNode node = new PackNode();
            node.Signature = new byte[8];
            // The signature encodes to 7 bytes, so the eighth byte stays zero.
            Array.Copy(byteSignature, node.Signature, byteSignature.Length);

            node.FileName = new byte[280];
            byte[] byteFileName = Encode.GetBytes(strFileName);
            // The encoded byte count, which is how many of the 280 bytes UnPackNode reads back.
            node.FileNameLen = byteFileName.Length;
            // Array.Copy throws if the name encodes to more than 280 bytes.
            Array.Copy(byteFileName, node.FileName, byteFileName.Length);
            node.ContentLength = nContentSize;
            // Example: 1000 content bytes give 316 + 1000 = 1316.
            node.NodeLength = (UInt64)Marshal.SizeOf(node) + nContentSize;
            node.ContentOffset = 0;
            return node;
        }
    }
}
