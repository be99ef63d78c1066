/*
 * Starts the updater only when it is launched with the /sytera switch. An optional second argument
 * of /innet picks the inner-network config file instead of the outer one. Startup sets the pak
 * root to the application folder, initializes KMemory and then the HTTP file layer with that
 * config, and only then shows the main window. On exit the two layers are released in reverse
 * order.
 */
using System;
using System.IO;
using System.Windows;

namespace UpdaterForPak5
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        public static string AppStartupPath = System.AppDomain.CurrentDomain.SetupInformation.ApplicationBase;

        private void App_Startup(object sender, StartupEventArgs e)
        {
            // With no arguments, or a first argument other than /sytera, the process exits quietly
            // with code 0. The comparison is case-sensitive.
            if (e.Args.Length < 1)
            {
                Environment.Exit(0);
            }
            if (string.Compare(e.Args[0], "/sytera") != 0)
            {
                Environment.Exit(0);
            }
            bool bInNet = false;
            if (e.Args.Length >= 2)
            {
                // Any second argument other than exactly /innet keeps the outer-network config.
                bInNet = (string.Compare(e.Args[1], "/innet") == 0);
            }

            LibCyvora.CyvoraLog.SetAppLogName("UpdaterForPak5");
            try
            {
                string downloadconfigfile = "Pak5Config_outnet.ini";
                if (bInNet)
                {
                    downloadconfigfile = "Pak5Config_innet.ini";
                }


                String configfilepath = Path.Combine(AppStartupPath, downloadconfigfile);
                CommonClassLibrary.PakFileSystemProxy.g_SetRootPath(AppStartupPath);
                // Both init calls signal failure with a result of zero or less, which becomes an
                // exception caught below.
                if (CommonClassLibrary.PakFileSystemProxy.InitializeKMemory("") <= 0)
                {
                    LibCyvora.CyvoraLog.WriteLine("Error: InitializeKMemory failed...");
                    throw new Exception("InitializeKMemory failed");
                }
                if (CommonClassLibrary.PakFileSystemProxy.g_InitHttpFile(configfilepath) <= 0)
                {
                    LibCyvora.CyvoraLog.WriteLine("Error: g_InitHttpFile failed...");
                    throw new Exception("g_InitHttpFile failed");
                }
                MainWindow mainWindow = new MainWindow();
                mainWindow.Show();

            }
            catch (Exception ex)
            {
                MessageBox.Show("AppStartup:" + ex.Message + "\n" + ex.StackTrace);
                // The exit code stays 0 even after a failed startup.
                System.Environment.Exit(0);
            }
        }
        private void App_Exit(object sender, ExitEventArgs e)
        {
            CommonClassLibrary.PakFileSystemProxy.g_UnInitHttpFile();
            CommonClassLibrary.PakFileSystemProxy.UnitInitializeKMemory();
        }
    }
}
