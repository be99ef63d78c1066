// Stand-in: replaces the company library's native pak5 file system, which is not among the six
// parts. It reads the server address from the pak5 config ini and downloads over HTTP (or file://)
// with WebClient; the memory layer has nothing to set up here.
using System;
using System.IO;
using System.Net;

namespace CommonClassLibrary
{
    public class PakFileSystemProxy
    {
        static string s_strServer = string.Empty;

        /// <summary>
        /// Downloads here go to full local paths, so the root path is not needed.
        /// </summary>
        public static void g_SetRootPath(string strRootPath)
        {
        }

        public static int InitializeKMemory(string strConfig)
        {
            return 1;
        }

        public static void UnitInitializeKMemory()
        {
        }

        /// <summary>
        /// Reads the server address from the line "Server=..." of the ini; 0 when the file or the
        /// address is missing.
        /// </summary>
        public static int g_InitHttpFile(string strConfigPath)
        {
            if (!File.Exists(strConfigPath))
                return 0;
            foreach (string strLine in File.ReadAllLines(strConfigPath))
            {
                string strTrim = strLine.Trim();
                if (strTrim.StartsWith("Server=") && strTrim.Length > "Server=".Length)
                {
                    s_strServer = strTrim.Substring("Server=".Length);
                    return 1;
                }
            }
            return 0;
        }

        public static void g_UnInitHttpFile()
        {
            s_strServer = string.Empty;
        }

        /// <summary>
        /// Downloads server address + strPath to strLocalPath, creating its folders.
        /// </summary>
        public bool DownloadToLocal(string strPath, string strLocalPath, ref string strReason)
        {
            try
            {
                if (s_strServer.Length == 0)
                    throw new InvalidOperationException("g_InitHttpFile has not succeeded");
                Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(strLocalPath)));
                using (WebClient webClient = new WebClient())
                {
                    webClient.DownloadFile(s_strServer + strPath, strLocalPath);
                }
            }
            catch (Exception ex)
            {
                strReason = ex.Message;
                return false;
            }
            return true;
        }
    }
}
