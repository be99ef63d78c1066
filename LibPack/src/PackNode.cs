/*
 * Declares a pack header record with no padding and fixed-size byte arrays, so marshalling it
 * always gives 316 bytes.
 */
using System;
using System.Runtime.InteropServices;

namespace LibPack
{
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 1)]
    public struct PackNode
    {
        /// <summary>
        /// The factory sets this to the marshalled header size plus ContentLength.
        /// </summary>
        public UInt64 NodeLength;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8, ArraySubType = UnmanagedType.U1)]
        public byte[] Signature;   //##abc##
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 280, ArraySubType = UnmanagedType.U1)]
        public byte[] FileName;
        public Int32 FileNameLen;
        public UInt64 ContentOffset;
        public UInt64 ContentLength;
    }
}
