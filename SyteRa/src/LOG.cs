/*
 * Appends text to one timestamped file in a "log" folder under the application base directory,
 * with every writer sharing one lock. Each call creates the folder first if it is missing.
 */
using System;
namespace SyteRa
{
    public class LOG
    {
        static public void Write(string value)
        {
            lock (m_dLockLog)
            {
                if (!System.IO.Directory.Exists(AppStartupPath + "log"))
                {
                    System.IO.Directory.CreateDirectory(AppStartupPath + "log");
                }
                System.IO.File.AppendAllText(m_logFile, value);
            }
        }
        static public void WriteLine(string value)
        {
            lock (m_dLockLog)
            {
                if (!System.IO.Directory.Exists(AppStartupPath + "log"))
                {
                    System.IO.Directory.CreateDirectory(AppStartupPath + "log");
                }
                System.IO.File.AppendAllText(m_logFile, value + "\r\n");
            }
        }
        /// <summary>
        /// Prefixes the message with "Success " or "Error " according to bResult, then ends the
        /// line with CRLF.
        /// </summary>
        static public void Check(bool bResult, string value)
        {
            lock (m_dLockLog)
            {
                if (!System.IO.Directory.Exists(AppStartupPath + "log"))
                {
                    System.IO.Directory.CreateDirectory(AppStartupPath + "log");
                }
                string strResult = bResult ? "Success " : "Error ";
                System.IO.File.AppendAllText(m_logFile, strResult + value + "\r\n");
            }
        }
        /// <summary>
        /// A single lock shared by Write, WriteLine and Check, so their folder check and append
        /// never interleave across threads.
        /// </summary>
        private static object m_dLockLog = new object();
        public static string AppStartupPath = AppDomain.CurrentDomain.SetupInformation.ApplicationBase;
        /// <summary>
        /// Built once, when the type initializes, so every call in a process appends to the same
        /// file.
        /// </summary>
        private static string m_logFile = AppStartupPath + "log\\SyteRalog" + DateTime.Now.ToString("yyyy-MM-dd-H-mm-ss") + ".txt";
    }
}
