/*
 * Unit tests for the pack header round trip, the update page reader and the two loggers. Parallel
 * runs are turned off because the tests set static fields such as CyvoraWeb_URL and the loggers'
 * AppStartupPath.
 */
using System;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using LibCyvora;
using LibPack;
using UnPack;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    public class LibraryTests
    {
        [Fact]
        public void PackedHeaderReadsBackAsUnPackNode()
        {
            PackNode node = PackNodeFactory.Create("数据/地图.dat", 100);
            byte[] bytes = new byte[Marshal.SizeOf(node)];
            IntPtr ptr = Marshal.AllocHGlobal(bytes.Length);
            Marshal.StructureToPtr(node, ptr, false);
            Marshal.Copy(ptr, bytes, 0, bytes.Length);
            // The structure is read back before FreeHGlobal releases the memory it reads.
            UnPackNode unpack = (UnPackNode)Marshal.PtrToStructure(ptr, typeof(UnPackNode));
            Marshal.FreeHGlobal(ptr);

            Assert.Equal(UnPackNodeFactory.BaseHeadSize, bytes.Length);
            // Nine characters give 13 bytes, so Encode stores each of the four CJK characters in
            // two bytes and FileNameLen counts bytes.
            Assert.Equal(13, unpack.FileNameLen);
            Assert.Equal("数据/地图.dat", UnPackNodeFactory.Encode.GetString(unpack.FileName, 0, unpack.FileNameLen));
            // 416 is the 316-byte header plus the 100 content bytes.
            Assert.Equal(416UL, unpack.NodeLength);
            Assert.Equal(100UL, unpack.ContentLength);
            // A name of 141 two-byte characters, 282 bytes, is expected to be rejected with
            // ArgumentException.
            Assert.Throws<ArgumentException>(() => PackNodeFactory.Create(new string('名', 141), 0));
        }

        static string WritePage(string strBody)
        {
            // The key is read by reflection from CyvoraWeb's private static field, so the page
            // holds the same key CyvoraWeb itself uses.
            string strKey = (string)typeof(CyvoraWeb).GetField("WelrizaInfoKey", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            string strPath = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".html");
            // A 0.1 version paragraph comes before the key; the tests expect only a version after
            // the key to count, as 1.2 in the next test shows.
            File.WriteAllText(strPath, "<p>Welriza-Ver:0.1</p><p>" + strKey + "</p>" + strBody);
            return new Uri(strPath).AbsoluteUri;
        }

        [Fact]
        public void UpdatePageGivesVersionChecksumAndDownloader()
        {
            CyvoraWeb.CyvoraWeb_URL = WritePage("<p>Welriza-Ver:1.2</p><p>Welriza-SHA256:abc123</p>");
            string strVersion = "", strSha = "", strName = "", strUrl = "";
            for (int i = 0; i < 2; ++i)
            {
                Assert.True(CyvoraWeb.Instance().UpdateWebInformation());
                Assert.True(CyvoraWeb.Instance().GetDownloaderWebVersion(ref strVersion));
                Assert.Equal("1.2", strVersion);
                Assert.True(CyvoraWeb.Instance().GetDownloaderWebSHA256(ref strSha));
                Assert.Equal("abc123", strSha);
            }
            Assert.True(CyvoraWeb.Instance().GetDownloaderVersionName(ref strName));
            // The downloader's name and address are built from the version: SyteRa plus 1.2.zip,
            // and the prefix plus 1.2.zip.
            Assert.Equal("SyteRa1.2.zip", strName);
            Assert.True(CyvoraWeb.Instance().GetDownloaderUrl(ref strUrl));
            Assert.Equal(CyvoraWeb.DownloaderUrl_prefix + "1.2.zip", strUrl);
        }

        [Fact]
        public void UpdatePageFailsWithoutVersionOrPage()
        {
            CyvoraWeb.CyvoraWeb_URL = WritePage("<p>Welriza-SHA256:abc123</p>");
            // Only the 0.1 version before the key is present, so the update fails; so does a page
            // address whose file does not exist.
            Assert.False(CyvoraWeb.Instance().UpdateWebInformation());
            CyvoraWeb.CyvoraWeb_URL = new Uri(Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".html")).AbsoluteUri;
            Assert.False(CyvoraWeb.Instance().UpdateWebInformation());
        }

        [Fact]
        public void LogsWriteOnlyOnceNamed()
        {
            string strDir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString()) + Path.DirectorySeparatorChar;
            CyvoraLog.AppStartupPath = strDir;
            PackLog.AppStartupPath = strDir;
            // Before a log name is set, Check writes nothing and makes no log folder.
            CyvoraLog.Check(true, "early");
            PackLog.Check(true, "early");
            Assert.False(Directory.Exists(strDir + "log"));

            CyvoraLog.SetAppLogName("cyvora");
            PackLog.SetAppLogName("pack");
            CyvoraLog.Check(true, "done");
            PackLog.Check(false, "broken");
            // Each logger writes "Success" or "Error" by its flag, then the text, into the log
            // folder under its own name.
            Assert.Equal("Success done\r\n", File.ReadAllText(Directory.GetFiles(strDir + "log", "cyvora*.txt")[0]));
            Assert.Equal("Error broken\r\n", File.ReadAllText(Directory.GetFiles(strDir + "log", "pack*.txt")[0]));
        }
    }
}
