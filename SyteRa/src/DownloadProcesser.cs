/*
 * Downloads a list of relative paths into an output directory using a fixed number of worker
 * tasks. Workers claim list indexes from one shared counter. Progress, failures and an animated
 * dots string are reported by writing to the FilePathList given to Set. Set must be called before
 * Do. Do blocks until every worker has ended, while Pause and Cancel are called from another
 * thread and only act while a job is running. Each path gets up to two attempts before it is
 * recorded as failed.
 */
using CommonClassLibrary;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace SyteRa
{
    public class DownloadProcesser
    {
        public DownloadProcesser()
        {
        }

        /// <summary>
        /// Until this is called, Pause and Cancel return false and Do has no FilePathList to report
        /// to.
        /// </summary>
        public void Set(FilePathList filePathList, int nWorkerCount)
        {
            m_filePathList = filePathList;
            m_nWorkerCount = nWorkerCount;
        }
        private void _Clear()
        {
            // Starting at -1 makes the first Interlocked.Increment hand out index 0.
            m_nArrIndex = -1;
            // 0 means no failure yet; the first failure writes the header line.
            m_errorCount = 0;
            m_nProcSize = 0;
            m_bDone = true;
            m_bCancel = false;
        }
        public int GetErrorCount()
        {

            return m_errorCount;
        }

        /// <summary>
        /// Returns false when the job was cancelled or a worker threw.
        /// </summary>
        public bool Do(string[] lstFiles, string strOutDir)
        {
            m_workFileList = lstFiles;
            m_strOutDir = strOutDir;
            m_lstError = new List<string>();
            bool bResult = OperateFilePaths(DoDownload);
            // Set once after the workers end, so it holds every failed path of the job.
            m_filePathList.ErrorPaths = m_lstError.ToArray();
            if (bResult)
            {

                return true;
            }

            return false;
        }
        /// <summary>
        /// Each worker gets its own CancellationTokenSource, and m_tokenSource is linked over all
        /// their tokens. Cancel triggers that linked source, and workers poll it. If any worker
        /// throws, Task.WaitAll throws, and the catch turns the result into false.
        /// </summary>
        bool OperateFilePaths(Action operateAction)
        {
            bool bResult = true;
            try
            {
                _Clear();
                m_bDone = false;
                // The dots task runs until m_bDone or m_bCancel is set.
                m_tsNetStream = Task.Run(backgroundWorker_NetworkStream);
                m_arrTsWork = new Task[m_nWorkerCount];
                m_Token = new CancellationToken[m_nWorkerCount];

                for (int i = 0; i < m_nWorkerCount; ++i)
                {
                    CancellationTokenSource cts = new CancellationTokenSource();
                    m_Token[i] = cts.Token;
                    m_arrTsWork[i] = new Task(operateAction, m_Token[i]);
                }

                // Created before the workers start, because every worker reads m_tokenSource on
                // its first file.
                m_tokenSource = CancellationTokenSource.CreateLinkedTokenSource(m_Token);

                m_arrTsWork.ToList().ForEach(t => t.Start());

                Task.WaitAll(m_arrTsWork);
                bResult = !m_bCancel;
                LOG.WriteLine(bResult ? "Download All Finish!" : "Download All Canceled!");
            }
            catch (Exception e)
            {

                LOG.WriteLine("Error: failed OperateFilePaths..." + e.Message + "\n");
                bResult = false;
                if (m_tokenSource != null)
                    m_tokenSource.Dispose();

            }
            finally
            {
                m_bDone = true;
                // m_bDone is set first, so the synchronous dots call in backgroundWorker_Finished
                // skips its loop and only clears the text.
                backgroundWorker_Finished();
            }
            return bResult;

        }
        private delegate void InvokeDelegate();
        /// <summary>
        /// Interlocked.Increment gives each worker a distinct index. With 3 files and 8 workers,
        /// indexes 0 to 2 are downloaded and the other claims (3 and up) end their workers. Null,
        /// empty and folder entries ending in '/' are not downloaded but still count as processed.
        /// </summary>
        void DoDownload()
        {

            if (m_workFileList == null)
                return;
            try
            {
                int nRetryCount = m_nRetryCount;
                int i = Interlocked.Increment(ref m_nArrIndex);
                while (i < m_workFileList.Length)
                {
                    string strPath = m_workFileList[i];

                    if (strPath != null && strPath.Length != 0 && !strPath.EndsWith("/"))
                    {
                        // Cancellation is seen only between files, so a download already running
                        // finishes first.
                        if (m_tokenSource.IsCancellationRequested)
                        {
                            LOG.WriteLine("Download Canceled...");
                            break;
                        }
                        if (m_bPause)
                        {
                            LOG.WriteLine("Download Pause...");
                            // Blocks until Pause(false) or Cancel sets the event again.
                            m_resetEvent.WaitOne();
                        }
                        // Each loop is one attempt. A target outside the output directory fails
                        // the attempt without any download. On final failure, strReason holds the
                        // reason from the last attempt.
                        while (nRetryCount > 0)
                        {
                            string strReason = string.Empty;
                            string strTmp = Path.Combine(m_strOutDir, strPath);
                            // Path.Combine returns strPath unchanged when it is rooted, and ".."
                            // segments can climb out of the output directory. The _IsInsideDir
                            // test catches both.
                            if (_IsInsideDir(m_strOutDir, strTmp) && Program.g_s_pk5Proxy.DownloadToLocal(strPath, strTmp, ref strReason))
                            {
                                LOG.WriteLine("Success:" + strPath + " download successfully...");
                                break;
                            }
                            nRetryCount--;
                            if (nRetryCount == 0)
                            {
                                // The lock serialises access to the List and the string appends to
                                // ErrorMessages, which are not atomic.
                                lock (m_lstError)
                                {
                                    // The first failure is numbered 1.
                                    int nError = Interlocked.Increment(ref m_errorCount);
                                    if(nError == 1)
                                        m_filePathList.ErrorMessages += "下载文件失败：\n";

                                    m_lstError.Add(strPath);
                                    m_filePathList.ErrorMessages += (nError + "." + strPath + "原因：" + strReason + "\n");
                                }
                                LOG.WriteLine("Error:下载文件失败：" + strPath + "\n");

                                Form_UpdateProcessBar(m_workFileList.Length);

                            }
                        }
                    }
                    // Each file starts with the full attempt count again.
                    nRetryCount = m_nRetryCount;
                    Interlocked.Increment(ref m_nProcSize);
                    i = Interlocked.Increment(ref m_nArrIndex);
                    Form_UpdateProcessBar(m_workFileList.Length);
                }
            }
            catch (Exception e)
            {
                // Rethrown, so Task.WaitAll fails and the job reports false.
                LOG.WriteLine("Error: failed DoDownload..." + e.Message + "\n");
                throw;
            }
        }
        /// <summary>
        /// Both paths are resolved to full form. A separator is appended to the base so that
        /// "C:\out" does not match "C:\output\x". The comparison ignores case, so "C:\OUT\a" lies
        /// inside "C:\out".
        /// </summary>
        private static bool _IsInsideDir(string strBaseDir, string strTargetPath)
        {
            string strBase = Path.GetFullPath(string.IsNullOrEmpty(strBaseDir) ? "." : strBaseDir);
            if (!strBase.EndsWith(Path.DirectorySeparatorChar.ToString()) && !strBase.EndsWith(Path.AltDirectorySeparatorChar.ToString()))
                strBase += Path.DirectorySeparatorChar;
            return Path.GetFullPath(strTargetPath).StartsWith(strBase, StringComparison.OrdinalIgnoreCase);
        }
        void Form_UpdateProcessBar(float TotalLength)
        {
            // 100 * m_nProcSize is an int divided by a float, then truncated: 3 of 8 gives 37.5,
            // then 37.
            m_filePathList.Processed = (int)(100 * m_nProcSize / TotalLength);
        }

        public bool Pause(bool pause)
        {
            if (m_filePathList == null || m_bDone)
                return false;
            if (pause)
            {
                //暂停
                m_bPause = true;
                // Reset makes the WaitOne calls in workers and the dots loop block.
                m_resetEvent.Reset();
            }
            else
            {
                //恢复
                m_bPause = false;
                m_resetEvent.Set();
            }
            return true;
        }
        /// <summary>
        /// A paused job is released first, so blocked workers wake, see the cancelled token and
        /// stop. m_bCancel ends the dots loop and makes Do return false.
        /// </summary>
        public bool Cancel()
        {
            if (m_filePathList == null || m_bDone)
                return false;
            if (m_bPause)
            {
                //恢复
                m_resetEvent.Set();
            }
            m_bCancel = true;
            m_tokenSource?.Cancel();
            return true;
        }
        public bool Completed()
        {
            return m_bDone;
        }

        /// <summary>
        /// Every 500 ms the counter cycles 1, 2, 3, 0, and Substring(1, n) of "...." gives that
        /// many dots: ".", "..", "...", "". The text is cleared when the loop ends.
        /// </summary>
        void backgroundWorker_NetworkStream()
        {
            while (!m_bDone && !m_bCancel)
            {
                System.Threading.Thread.Sleep(500);

                if (m_bPause)
                    m_resetEvent.WaitOne();
                m_nIndexUpdate++;
                m_nIndexUpdate %= 4;
                string strPoints = "....";
                strPoints = strPoints.Substring(1, m_nIndexUpdate);
                m_filePathList.DownloadStatePoints = strPoints;
            }
            m_filePathList.DownloadStatePoints = string.Empty;
        }

        void backgroundWorker_Finished()
        {
            if (m_errorCount < 0)
                m_errorCount = 0;
            backgroundWorker_NetworkStream();
            m_arrTsWork.ToList().ForEach(t => t.Dispose());
        }


        /// <summary>
        /// Two means two attempts in total, not two retries after a first try.
        /// </summary>
        const int m_nRetryCount = 2;
        string[] m_workFileList;
        string m_strOutDir;
        Task[] m_arrTsWork;
        CancellationTokenSource m_tokenSource;
        CancellationToken[] m_Token;
        int m_nWorkerCount = 8;        //默认为8
        int m_nProcSize = 0;
        FilePathList m_filePathList;


        /// <summary>
        /// Starts signalled, so WaitOne passes until Pause resets it.
        /// </summary>
        ManualResetEvent m_resetEvent = new ManualResetEvent(true);
        Task m_tsNetStream;
        int m_nIndexUpdate;

        int m_nArrIndex = -1;
        int m_errorCount = 0;
        List<string> m_lstError = new List<string>();

        bool m_bCancel = false;
        bool m_bPause = false;
        /// <summary>
        /// True whenever no job is running, which makes Pause and Cancel refuse.
        /// </summary>
        bool m_bDone = true;
    }



}
