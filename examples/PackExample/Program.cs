/*
 * Round-trips a pack header through unmanaged memory and a byte array, then fetches an update page
 * and prints its downloader details. It expects three arguments: a file name, a content size that
 * UInt64.Parse reads, and the page address.
 */
using System;
using System.Runtime.InteropServices;
using LibCyvora;
using LibPack;
using UnPack;

namespace PackExample
{
    /// <summary>
    /// PackExample name contentSize pageUrl: packs a header for the name, reads its 316 bytes back
    /// as an UnPackNode, then reads the update page.
    /// </summary>
    class Program
    {
        static void Main(string[] args)
        {
            PackNode node = PackNodeFactory.Create(args[0], UInt64.Parse(args[1]));
            // Marshal.SizeOf gives the unmanaged size, which is the header's byte count.
            byte[] bytes = new byte[Marshal.SizeOf(node)];
            IntPtr ptr = Marshal.AllocHGlobal(bytes.Length);
            // The fresh memory holds no old structure to release, hence false.
            Marshal.StructureToPtr(node, ptr, false);
            Marshal.Copy(ptr, bytes, 0, bytes.Length);
            Marshal.FreeHGlobal(ptr);

            // Pinning keeps the array from moving while PtrToStructure reads at its address; the
            // handle is freed right after.
            GCHandle handle = GCHandle.Alloc(bytes, GCHandleType.Pinned);
            UnPackNode unpack = (UnPackNode)Marshal.PtrToStructure(handle.AddrOfPinnedObject(), typeof(UnPackNode));
            handle.Free();
            Console.WriteLine("header: {0} bytes", bytes.Length);
            // Only the first FileNameLen bytes of FileName hold the name.
            Console.WriteLine("name: " + UnPackNodeFactory.Encode.GetString(unpack.FileName, 0, unpack.FileNameLen));
            Console.WriteLine("NodeLength: " + unpack.NodeLength);
            Console.WriteLine("ContentLength: " + unpack.ContentLength);

            CyvoraWeb.CyvoraWeb_URL = args[2];
            // When the page can't be read, none of the getters run.
            if (!CyvoraWeb.Instance().UpdateWebInformation())
            {
                Console.WriteLine("update page: failed");
                return;
            }
            string strVersion = string.Empty, strSha256 = string.Empty, strName = string.Empty, strUrl = string.Empty;
            CyvoraWeb.Instance().GetDownloaderWebVersion(ref strVersion);
            CyvoraWeb.Instance().GetDownloaderWebSHA256(ref strSha256);
            CyvoraWeb.Instance().GetDownloaderVersionName(ref strName);
            CyvoraWeb.Instance().GetDownloaderUrl(ref strUrl);
            Console.WriteLine("version: " + strVersion);
            Console.WriteLine("SHA256: " + strSha256);
            Console.WriteLine("downloader: " + strName);
            Console.WriteLine("address: " + strUrl);
        }
    }
}
