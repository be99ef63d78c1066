/*
 * Tests for SyteRa against a server made of local files: each test builds its own temp tree, since
 * xUnit makes a new class instance per test, and points the proxy and the work folder at it. The
 * tests cover the folder tree's check states, the folder chooser, hash comparison, the download
 * processer with cancel and failures, and link detection.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using CommonClassLibrary;
using SyteRa;
using Xunit;

namespace Tests
{
    /// <summary>
    /// A temp folder serves as the pak5 server (its file:// address in an ini given to
    /// g_InitHttpFile), with the checksum list and files under srv/pub/; work/ is the client.
    /// </summary>
    public class SyteRaTests
    {
        readonly string m_strRoot = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());

        public SyteRaTests()
        {
            string strServer = Path.Combine(m_strRoot, "srv", "pub") + Path.DirectorySeparatorChar;
            // Each server file holds its own path as text, so its list hash is the Md5 of that
            // path.
            string[] arrFiles = { "readme.txt", "client/a.txt", "client/data/b.dat", "client/data/sub/deep/c.dat", "client/other/d.dat" };
            StringBuilder sbList = new StringBuilder("client/\nclient/data/\n");
            foreach (string strFile in arrFiles)
            {
                Write(strServer + strFile, strFile);
                sbList.Append(strFile + "\t" + Md5(strFile) + "\n");
            }
            Write(strServer + Pak5VersionTool.ChecksumListName, sbList.ToString());
            // srv/x sits where the server address plus "../x" would point, so the download test
            // can show that path fails even though a file is there.
            Write(Path.Combine(m_strRoot, "srv", "x"), "outside");
            Write(Path.Combine(m_strRoot, "pak5.ini"), "[Pak5]\nServer=" + new Uri(strServer).AbsoluteUri + "\n");
            // Fails the test unless the ini's Server= line was read.
            Assert.True(PakFileSystemProxy.g_InitHttpFile(Path.Combine(m_strRoot, "pak5.ini")) > 0);
            SettingStatus.g_strWorkDir = Path.Combine(m_strRoot, "work");
        }

        static void Write(string strPath, string strText)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(strPath));
            File.WriteAllText(strPath, strText);
        }

        static string Md5(string strText)
        {
            // BitConverter gives upper-case hex, and EqulePak5Hash compares ignoring case.
            return BitConverter.ToString(MD5.Create().ComputeHash(Encoding.UTF8.GetBytes(strText))).Replace("-", "");
        }

        [Fact]
        public void CheckBoxTreeStatesFlowBetweenParentAndChildren()
        {
            CheckBoxTreeVM child1 = new CheckBoxTreeVM("a", "p/a/"), child2 = new CheckBoxTreeVM("b", "p/b/");
            CheckBoxTreeVM parent = new CheckBoxTreeVM("p", "p/", new List<CheckBoxTreeVM> { child1, child2 });
            // Checking the parent checks both children; unchecking one then leaves the parent
            // null, that is partly checked, and the other child unchanged.
            parent.IsChecked = true;
            Assert.True(child1.IsChecked == true && child2.IsChecked == true);
            child1.IsChecked = false;
            Assert.Null(parent.IsChecked);
            Assert.True(child2.IsChecked);
        }

        [Fact]
        public void ChoosePathTreeComesFromServerListAndSavedSelection()
        {
            // The saved selection turns on folder filtering for client/data/ only.
            ChoosePathStatus.g_bCheckDir = true;
            ChoosePathStatus.g_strCheckDir = "client/data/";
            ChoosePathWindowVM vm = new ChoosePathWindowVM();

            CheckBoxTreeVM root = vm.PathItems.Single();
            Assert.Equal("client/", root.Children.Single().Path);
            // One node per folder plus the root at ""; the test expects no node for
            // client/data/sub/deep/ although c.dat lies there.
            Assert.Equal(new[] { "", "client/", "client/data/", "client/data/sub/", "client/other/" }, vm.PathNodeDic.Keys.OrderBy(k => k));
            // client/ has one checked and one unchecked child, so it is partly checked; sub/
            // inherits the check from client/data/.
            Assert.Null(vm.PathNodeDic["client/"].IsChecked);
            Assert.True(vm.PathNodeDic["client/data/sub/"].IsChecked);
            List<string> lstChecked = new List<string>();
            vm.GetCheckedPath(ref lstChecked);
            // Only the highest checked folder is returned, not its checked sub/.
            Assert.Equal(new[] { "client/data/" }, lstChecked);
        }

        [Fact]
        public void EqulePak5HashComparesFileWithServerList()
        {
            Pak5VersionTool.Instance().CollectAllDownLoadList();
            Write(Path.Combine(SettingStatus.g_strWorkDir, "client/a.txt"), "client/a.txt");
            Write(Path.Combine(SettingStatus.g_strWorkDir, "client/data/b.dat"), "changed");
            Assert.True(Pak5VersionTool.Instance().EqulePak5Hash("client/a.txt"));
            Assert.False(Pak5VersionTool.Instance().EqulePak5Hash("client/data/b.dat"));
            // d.dat is in the list but not in the work folder.
            Assert.False(Pak5VersionTool.Instance().EqulePak5Hash("client/other/d.dat"));
        }

        [Fact]
        public void DownloadProcesserDownloadsAndCountsEveryFailure()
        {
            string strOut = Path.Combine(m_strRoot, "out");
            FilePathList filePathList = new FilePathList();
            DownloadProcesser processer = new DownloadProcesser();
            processer.Set(filePathList, 2);
            string[] arrFiles = { "client/a.txt", "client/data/", "client/m1.txt", "client/data/b.dat", "client/m2.txt", "../x" };
            // A cancelled job leaves the processer ready for the next one.
            Task<bool> taskCancelled = Task.Run(() => processer.Do(Enumerable.Repeat("client/m0.txt", 2000).ToArray(), strOut));
            // Waits until the job has started, so Cancel has a running job to stop.
            SpinWait.SpinUntil(() => !processer.Completed());
            Assert.True(processer.Cancel());
            Assert.False(taskCancelled.Result);

            Assert.True(processer.Do(arrFiles, strOut));
            Assert.Equal("client/data/b.dat", File.ReadAllText(Path.Combine(strOut, "client/data/b.dat")));
            // Workers finish in any order, so the failures are sorted; the folder entry and the
            // two files that exist are not failures.
            Assert.Equal(new[] { "../x", "client/m1.txt", "client/m2.txt" }, filePathList.ErrorPaths.OrderBy(p => p));
            // The count matches this job's three failures alone.
            Assert.Equal(3, processer.GetErrorCount());
            // "../x" must not be written outside the out folder, at the root's x.
            Assert.False(File.Exists(Path.Combine(m_strRoot, "x")));
        }

        [Fact]
        public void LinkCheckerFindsLinkedFolders()
        {
            Directory.CreateDirectory(Path.Combine(SettingStatus.g_strWorkDir, "real", "sub"));
            Directory.CreateDirectory(Path.Combine(SettingStatus.g_strWorkDir, "linkage", "sub"));
            // Needs the ln command; the link's target "real" is relative, so it resolves beside
            // the link in the work folder.
            Process.Start("ln", "-s real \"" + Path.Combine(SettingStatus.g_strWorkDir, "link") + "\"").WaitForExit();
            LinkChecker checker = new LinkChecker();
            Assert.True(checker.IsLinked("link/sub/a.txt"));
            Assert.False(checker.IsLinked("real/sub/a.txt"));
            // A sibling whose name begins with the cached link's name is not linked.
            Assert.False(checker.IsLinked("linkage/sub/a.txt"));
        }
    }
}
