/*
 * Runs one update job at a time on a background task: the server's path list is cut to files in
 * the chosen folders, the processer picks the changed ones and downloads them to the work folder.
 * Progress arrives through m_filePathList, the window's DataContext, which the processer writes;
 * Pause and Cancel act on the latest processer.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;

namespace SyteRa
{
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();
            this.DataContext = m_filePathList;
        }
        private void btn_ChoosePath_Click(object sender, RoutedEventArgs e)
        {
            new ChoosePathWindow() { Owner = this }.ShowDialog();
        }

        /// <summary>
        /// On a background task: the server's list, kept to the chosen folders ("" means all),
        /// its changed files, then their download into the work folder.
        /// </summary>
        private void btn_Update_Click(object sender, RoutedEventArgs e)
        {
            // A second click while the job still runs is ignored; a finished task lets a new job
            // start.
            if (m_taskUpdate != null && !m_taskUpdate.IsCompleted)
                return;
            MultWorkProcesser processer = new MultWorkProcesser();
            processer.Set(m_filePathList, 8);
            m_processer = processer;
            m_bPause = false;
            m_taskUpdate = Task.Run(() =>
            {
                string[] arrDirs = ChoosePathStatus.g_strCheckDir.Split(',');
                // Folder entries end in '/' and are dropped; a path is kept when filtering is off
                // or when it begins with one of the comma-separated folders, e.g.
                // client/data/b.dat under "client/data/,client/other/".
                string[] arrPaths = Pak5VersionTool.Instance().CollectAllDownLoadList()
                    .Where(p => !p.EndsWith("/") && (!ChoosePathStatus.g_bCheckDir || arrDirs.Any(d => p.StartsWith(d))))
                    .ToArray();
                List<string> lstModify = new List<string>();
                if (processer.DoCollectModifyFiles(arrPaths, ref lstModify))
                    processer.DoDownloadLocal(lstModify.ToArray(), SettingStatus.g_strWorkDir);
            });
        }
        private void btn_Pause_Click(object sender, RoutedEventArgs e)
        {
            // The flag flips only when Pause succeeds, so it keeps matching the processer's state.
            if (m_processer != null && m_processer.Pause(!m_bPause))
                m_bPause = !m_bPause;
        }
        private void btn_Cancel_Click(object sender, RoutedEventArgs e)
        {
            m_processer?.Cancel();
        }
        private FilePathList m_filePathList = new FilePathList();
        private MultWorkProcesser m_processer;
        private Task m_taskUpdate;
        private bool m_bPause;
    }
}
