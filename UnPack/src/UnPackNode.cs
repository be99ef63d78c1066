/*
 * Fixed byte layout for one packed entry: lengths, a signature, a name buffer with its used
 * length, and the content's offset and length.
 */
using System;
using System.Runtime.InteropServices;

namespace UnPack
{
    // Packet information structure
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct UnPackNode
    {
		public UInt64 NodeLength;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
        public byte[] Signature;


        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 280)]
        public byte[] FileName;

        public int  FileNameLen;

        public UInt64 ContentOffset;
		public UInt64 ContentLength;
	}
}
