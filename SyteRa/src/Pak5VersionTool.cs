using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;

namespace SyteRa
{
    /// <summary>
    /// Holds the client checksum list of the pak5 server: one "relative/path&lt;TAB&gt;hash" line a
    /// file, '/' separators, folder entries ending in '/'. The hash is the file's MD5 in hex.
    /// </summary>
    public class Pak5VersionTool
    {
        static Pak5VersionTool ms_instance = new Pak5VersionTool();
        public static Pak5VersionTool Instance()
        {
            return ms_instance;
        }

        public static string ChecksumListName = "client_checksum.txt";

        /// <summary>
        /// Fetches the list and returns its paths in order; an empty array when it can't be had.
        /// </summary>
        public string[] CollectAllDownLoadList()
        {
            string strReason = string.Empty;
            string strLocal = Path.GetTempFileName();
            if (!Program.g_s_pk5Proxy.DownloadToLocal(ChecksumListName, strLocal, ref strReason))
            {
                LOG.WriteLine("Error: " + ChecksumListName + " " + strReason);
                return new string[0];
            }
            List<string> lstPaths = new List<string>();
            Dictionary<string, string> dicHash = new Dictionary<string, string>();
            foreach (string strLine in File.ReadAllLines(strLocal))
            {
                string[] arrParts = strLine.Split('\t');
                if (arrParts[0].Length == 0)
                    continue;
                lstPaths.Add(arrParts[0]);
                dicHash[arrParts[0]] = arrParts.Length > 1 ? arrParts[1].Trim() : string.Empty;
            }
            File.Delete(strLocal);
            // Replaced whole, so workers reading the old list are not disturbed.
            m_dicHash = dicHash;
            return lstPaths.ToArray();
        }

        /// <summary>
        /// True only when the file exists under the work folder and its MD5 equals the list's.
        /// </summary>
        public bool EqulePak5Hash(string strPath)
        {
            string strHash;
            string strFile = Path.Combine(SettingStatus.g_strWorkDir, strPath);
            if (!m_dicHash.TryGetValue(strPath, out strHash) || !File.Exists(strFile))
                return false;
            using (MD5 md5 = MD5.Create())
            using (FileStream stream = File.OpenRead(strFile))
            {
                string strFileHash = BitConverter.ToString(md5.ComputeHash(stream)).Replace("-", "");
                return string.Equals(strFileHash, strHash, StringComparison.OrdinalIgnoreCase);
            }
        }

        Dictionary<string, string> m_dicHash = new Dictionary<string, string>();
    }
}
