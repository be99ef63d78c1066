/*
 * Appends text to one log file in a log folder under the application base directory. SetAppLogName
 * must run first to choose the file; until then Write, WriteLine and Check return without writing
 * anything. All three writers take the same lock, and each creates the log folder if it is missing
 * before appending.
 */
using System;
using System.IO;

namespace LibCyvora
{
    public class CyvoraLog
    {
        //绝对路径
        public static string AppStartupPath = AppDomain.CurrentDomain.SetupInformation.ApplicationBase;

        /// <summary>
        /// Shared by all three writers so that appends from different threads in the process do not
        /// interleave.
        /// </summary>
        static private object m_dLockLog = new object();

        //日志文件的绝对地址名字（绝对）
        static string m_logFile = String.Empty;

        public static void SetAppLogName(string strName)
        {
            if (strName.Length > 0)
            {
                // A non-empty name gives log\<name><timestamp>.txt, where the hour is 24-hour and
                // not zero-padded. An empty name keeps the previous path. Each later call starts a
                // new file.
                m_logFile = AppStartupPath + "log\\" + strName + DateTime.Now.ToString("yyyy-MM-dd-H-mm-ss") + ".txt";
            }
        }
        public static void Write(string value)
        {
            if (m_logFile.Length == 0)
            {
                return;
            }
            lock (m_dLockLog)
            {
                // This check runs on every write, so the folder is recreated if it is removed
                // while the program runs.
                if (!Directory.Exists(AppStartupPath + "log"))
                {
                    Directory.CreateDirectory(AppStartupPath + "log");//创建 log 文件夹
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
                    Directory.CreateDirectory(AppStartupPath + "log");//创建 log 文件夹
                }
                File.AppendAllText(m_logFile, value + "\r\n");
            }
        }

        public static void Check(bool bResult, string value)
        {
            if (m_logFile.Length == 0)
            {
                return;
            }
            lock (m_dLockLog)
            {
                if (!Directory.Exists(AppStartupPath + "log"))
                {
                    Directory.CreateDirectory(AppStartupPath + "log");//创建 log 文件夹
                }
                string strResult = bResult ? "Success " : "Error ";
                File.AppendAllText(m_logFile, strResult + value + "\r\n");
            }
        }
    }
}
