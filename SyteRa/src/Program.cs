using System;
using System.IO;
using System.Windows;
using CommonClassLibrary;

namespace SyteRa
{
    public class Program
    {
        public static PakFileSystemProxy g_s_pk5Proxy = new PakFileSystemProxy();

        /// <summary>
        /// Works in the exe's folder, with the Pak5Config_outnet.ini beside it; sets up the pak5
        /// layers as UpdaterForPak5 does, runs MainWindow and releases both layers on exit.
        /// </summary>
        [STAThread]
        public static void Main()
        {
            SettingStatus.g_strWorkDir = AppDomain.CurrentDomain.BaseDirectory;
            AppStatus.g_strPk5ConfigPath = Path.Combine(SettingStatus.g_strWorkDir, "Pak5Config_outnet.ini");
            PakFileSystemProxy.g_SetRootPath(SettingStatus.g_strWorkDir);
            if (PakFileSystemProxy.InitializeKMemory("") <= 0)
            {
                LOG.WriteLine("Error: InitializeKMemory failed...");
                MessageBox.Show("InitializeKMemory failed");
                return;
            }
            if (PakFileSystemProxy.g_InitHttpFile(AppStatus.g_strPk5ConfigPath) <= 0)
            {
                LOG.WriteLine("Error: g_InitHttpFile failed...");
                MessageBox.Show("g_InitHttpFile failed: " + AppStatus.g_strPk5ConfigPath);
                PakFileSystemProxy.UnitInitializeKMemory();
                return;
            }
            new Application().Run(new MainWindow());
            PakFileSystemProxy.g_UnInitHttpFile();
            PakFileSystemProxy.UnitInitializeKMemory();
        }
    }
}
