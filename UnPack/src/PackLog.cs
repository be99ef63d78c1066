/*
 * Appends log text to a timestamped file in a log folder under the application base directory.
 * Nothing is written until SetAppLogName sets a non-empty name. Every write takes one shared lock
 * and creates the folder first if it is missing.
 */
using System;
using System.IO;

namespace UnPack
{
    public class PackLog
    {
        public static string AppStartupPath = AppDomain.CurrentDomain.SetupInformation.ApplicationBase;

        static private object m_dLockLog = new Object();
        static private string m_logFile = string.Empty;

        public static void SetAppLogName(string strName)
        {
            // An empty name leaves any earlier log file name in place.
            if (strName.Length > 0)
            {
                // The name is fixed once, so every later write in this run goes to the same file.
                m_logFile = AppStartupPath + @"log\" + strName + DateTime.Now.ToString("yyyy-MM-dd-H-mm-ss") + ".txt";
            }
        }

        public static void Write(string value)
        {
            if (m_logFile.Length == 0)
            {
                return;
            }
            // Serializes appends from concurrent callers so their lines do not interleave.
            lock (m_dLockLog)
            {
                if (!Directory.Exists(AppStartupPath + "log"))
                {
                    Directory.CreateDirectory(AppStartupPath + "log");
                }
                File.AppendAllText(m_logFile, value);
            }
        }

        public static void WriteLine(string value)
        {
            if (m_logFile.Length == 0)
            {
                return;
            }
            lock (m_dLockLog)
            {
                if (!Directory.Exists(AppStartupPath + "log"))
                {
                    Directory.CreateDirectory(AppStartupPath + "log");
                }

                File.AppendAllText(m_logFile, value + "\r\n");
            }
        }

        public static void Check(Boolean bResult, string value)
        {
            if (m_logFile.Length == 0)
            {
                return;
            }
            lock (m_dLockLog)
            {
                if (!Directory.Exists(AppStartupPath + "log"))
                {
                    Directory.CreateDirectory(AppStartupPath + "log");
                }
                // Prefixes the line with Success or Error, chosen by bResult.
                string strResult = bResult ? "Success " : "Error ";
                File.AppendAllText(m_logFile, strResult + value + "\r\n");
            }
        }
    }
}
