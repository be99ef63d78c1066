/*
 * Runs one batch job at a time over a list of paths, split across parallel worker tasks. Each
 * public Do method installs a per-path delegate in m_taskWork and then calls _DoBatchTaskWork.
 * That method starts m_nWorkerCount tasks that claim indexes from a shared counter, call the
 * delegate and update progress, and it blocks until they end. The jobs are: download with two
 * attempts per path, collect paths whose hash differs according to Pak5VersionTool, and a variant
 * that handles cached shader binaries through their ini counterpart. Pause and Cancel act only
 * while a job runs. The finally block clears m_taskWork and sets m_bDone, so another job can start
 * after a failure as well.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using CommonClassLibrary;

namespace SyteRa
{
    public class MultWorkProcesser
    {
        public MultWorkProcesser()
        {
        }

        public void Set(FilePathList filePathList, int nWorkerCount)
        {
            m_filePathList = filePathList;
            m_nWorkerCount = nWorkerCount;
        }
        public int GetErrorCount()
        {
            return m_errorCount;
        }

        
        /// <summary>
        /// Accepts only paths under one of the two shader cache prefixes, compared with case. The
        /// file name without extension must be wrapped in braces, and FileHelper.GetExtension must
        /// report "bin".
        /// </summary>
        private bool _IsCacheShaderFile(string strPath)
        {
            if (!strPath.StartsWith("client/cachedshaders/") && !strPath.StartsWith("client/cachedshaders_editor/"))
                return false;
            string fileName = FileHelper.GetFileNameNoExt(strPath);
            if (!fileName.StartsWith("{") || !fileName.EndsWith("}"))
                return false;
            if (String.Compare(FileHelper.GetExtension(strPath), "bin") != 0)
                return false;
            return true;
        }

        /// <summary>
        /// Returns false when Set was not called or no job is running. Reset blocks workers at
        /// their next path.
        /// </summary>
        public bool Pause(bool pause)
        {
            if (m_filePathList == null || m_bDone)
                return false;
            if (pause)
            {
                //暂停
                m_bPause = true;
                m_resetEvent.Reset();
            }
            else{
                //恢复
                m_bPause = false;
                m_resetEvent.Set();
            }
            return true;
        }
        /// <summary>
        /// Sets the event first so paused workers wake, then flags and triggers the linked token
        /// that workers poll.
        /// </summary>
        public bool Cancel()
        {
            if (m_filePathList == null || m_bDone)
                return false;
            if (m_bPause){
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
        /// Refuses to start while another job runs or a delegate is still installed. Failed paths
        /// are gathered in a list local to this call and copied to ErrorPaths once all workers have
        /// ended. The error text starts empty because _Clear resets it.
        /// </summary>
        public bool DoDownloadLocal(string[] lstFiles, string strOutDir)
        {
            if (!m_bDone)
                return false;
            if (m_taskWork != null)
                return false;
            m_workFileList = lstFiles;           
            if(m_tsNetStream == null)
                m_tsNetStream = Task.Run(_backgroundWorker_NetworkStream);
            List<string> lstError = new List<string>();
            m_taskWork = new WorkTaskFun((strPath) =>
            {
                int nRetryCount = 2;
                while(nRetryCount > 0)
                {
                    string strReason = string.Empty;
                    string strTmp = Path.Combine(strOutDir, strPath);
                    // Path.Combine returns a rooted strPath as is, so _IsInsideDir also fails that
                    // case and it counts as a failed attempt.
                    if (_IsInsideDir(strOutDir, strTmp) && Program.g_s_pk5Proxy.DownloadToLocal(strPath, strTmp, ref strReason))
                        break; 
                    else
                    {
                        nRetryCount--;
                        if (nRetryCount == 0)
                        {
                            Interlocked.Increment(ref m_errorCount);
                            lock (lstError)
                            {
                                m_filePathList.ErrorMessages += ("下载文件失败: " + strPath + "原因：" + strReason + "\n");
                                lstError.Add(strPath);
                            }
                        }
                    }
                }
                
            });
            bool bResult = _DoBatchTaskWork();
            m_filePathList.ErrorPaths = lstError.ToArray();

            return bResult;
        }
        /// <summary>
        /// lstResult is replaced only on success. After a cancel or a worker exception, the
        /// caller's list is left untouched.
        /// </summary>
        public bool DoCollectModifyFiles(string[] lstFiles, ref List<string> lstResult)
        {
            if (!m_bDone)
                return false;
            if (m_taskWork != null)
                return false;
            m_workFileList = lstFiles;
            if (m_tsNetStream == null)
                m_tsNetStream = Task.Run(_backgroundWorker_NetworkStream);
            List<string> lstTmp = new List<string>();
            // Workers share lstTmp, so additions are locked.
            m_taskWork = new WorkTaskFun((strPath) =>
            {
                if (!Pak5VersionTool.Instance().EqulePak5Hash(strPath))
                    lock (lstTmp)
                        lstTmp.Add(strPath);
            });
            bool bResult = _DoBatchTaskWork();
            if(bResult)
                lstResult = lstTmp;
            return bResult;
        }

        /// <summary>
        /// Paths that are not cached shaders are compared directly. For a cached shader, a matching
        /// ini hash means the bin is skipped. Otherwise the bin is checked on its own hash and
        /// added if it differs. As in DoCollectModifyFiles, the result is assigned only on success.
        /// </summary>
        public bool DoCollectModifyFiles_Innet(string[] lstFiles, ref List<string> lstResult)
        {
            if (!m_bDone)
                return false;
            m_workFileList = lstFiles;
            if (m_tsNetStream == null)
                m_tsNetStream = Task.Run(_backgroundWorker_NetworkStream);
            List<string> lstTmp = new List<string>();
            m_taskWork = new WorkTaskFun((strPath) =>
            {

                if (!_IsCacheShaderFile(strPath))
                {
                    if (!Pak5VersionTool.Instance().EqulePak5Hash(strPath))
                        lock (lstTmp)
                            lstTmp.Add(strPath);
                    return;
                }
                
                string strTmpIni = FileHelper.ChangeExtension(strPath, "ini");
                if (Pak5VersionTool.Instance().EqulePak5Hash(strTmpIni))
                    return;
                string strTmpBin = FileHelper.ChangeExtension(strPath, "bin");
                if (!Pak5VersionTool.Instance().EqulePak5Hash(strTmpBin))
                    lock (lstTmp)
                        lstTmp.Add(strTmpBin);
                   
            });
            
            bool bResult = _DoBatchTaskWork();
            if(bResult)
                lstResult = lstTmp;
            return bResult;
        }

        /// <summary>
        /// Runs after the delegate is installed and before workers start. The counter at -1 makes
        /// the first claim index 0.
        /// </summary>
        void _Clear()
        {
            m_nArrIndex = -1;
            // Each job starts with zero errors, zero progress, no error text and not cancelled.
            m_errorCount = 0;     
            m_nProcSize = 0;
            m_bCancel = false;
            if(m_filePathList != null)
                m_filePathList.ErrorMessages = string.Empty;
        }

        /// <summary>
        /// Each worker gets its own token source, and the linked m_tokenSource is what Cancel
        /// triggers. If a worker throws, Task.WaitAll throws, and the result becomes false. A
        /// cancelled job also returns false.
        /// </summary>
        bool _DoBatchTaskWork()
        {
            bool bResult = true;
            try
            {
                _Clear();
                // Shows 0% before any worker runs.
                _Form_UpdateProcessBar();

                m_bDone = false;
                m_arrTsWork = new Task[m_nWorkerCount];
                m_Token = new CancellationToken[m_nWorkerCount];

                for (int i = 0; i < m_nWorkerCount; ++i)
                {
                    CancellationTokenSource cts = new CancellationTokenSource();
                    m_Token[i] = cts.Token;
                    m_arrTsWork[i] = new Task(_SingleTask, m_Token[i]);
                }

                m_tokenSource = CancellationTokenSource.CreateLinkedTokenSource(m_Token);

                m_arrTsWork.ToList().ForEach(t => t.Start());

                Task.WaitAll(m_arrTsWork);
                bResult = !m_bCancel;

            }
            catch (Exception)
            {
                bResult = false;
                if (m_tokenSource != null)
                    m_tokenSource.Dispose();
            }
            finally
            {
                m_bDone = true;
                m_taskWork = null;
                _backgroundWorker_Finished();
            }
            return bResult;
        }
        private delegate void WorkTaskFun(string strPath);
        /// <summary>
        /// Every pass claims a new index, so no path is handled twice. With 3 paths and 8 workers,
        /// indexes 3 and up end the extra workers at once. Null and empty entries skip the delegate
        /// but still count as processed, so progress can reach 100%.
        /// </summary>
        void _SingleTask()
        {
            if (m_workFileList == null)
                return;
            if (m_taskWork == null)
                return;
            try
            {
                for (int i = Interlocked.Increment(ref m_nArrIndex); i >= 0 && i < m_workFileList.Length;
                    i = Interlocked.Increment(ref m_nArrIndex))
                {
                    // Checked only between paths. A path already being handled finishes first.
                    if (m_tokenSource.IsCancellationRequested)
                    {
                        break;
                    }
                    if (m_bPause)
                        m_resetEvent.WaitOne();

                    string strPath = m_workFileList[i];

                    if (strPath != null && strPath.Length > 0)
                        m_taskWork.Invoke(strPath);
                    Interlocked.Increment(ref m_nProcSize);
                    _Form_UpdateProcessBar();

                }
            }
            catch(Exception ex)
            {
                // An exception ends only this worker; the others go on with the remaining indexes.
                // Rethrown, so Task.WaitAll fails and the job reports false.
                MessageBox.Show("MultWork::_SingleTask: " + ex.Message);
                throw;
            }
            
        }
        /// <summary>
        /// A separator is appended so "C:\out" does not match "C:\output\x". The test ignores case
        /// after both paths are resolved to full form.
        /// </summary>
        private static bool _IsInsideDir(string strBaseDir, string strTargetPath)
        {
            string strBase = Path.GetFullPath(string.IsNullOrEmpty(strBaseDir) ? "." : strBaseDir);
            if (!strBase.EndsWith(Path.DirectorySeparatorChar.ToString()) && !strBase.EndsWith(Path.AltDirectorySeparatorChar.ToString()))
                strBase += Path.DirectorySeparatorChar;
            return Path.GetFullPath(strTargetPath).StartsWith(strBase, StringComparison.OrdinalIgnoreCase);
        }
        /// <summary>
        /// An empty list is skipped to avoid dividing by zero. Otherwise 1 of 3 gives 33.33, then
        /// 33.
        /// </summary>
        void _Form_UpdateProcessBar()
        {
            int nCount = m_workFileList.Length;
            if (nCount > 0)
                m_filePathList.Processed = (int)(100 * ((float)m_nProcSize / nCount));
        }


        /// <summary>
        /// Cycles ".", "..", "...", "" every 500 ms until the job is done or cancelled, waiting on
        /// the reset event while paused.
        /// </summary>
        void _backgroundWorker_NetworkStream()
        {
            int nCounter = 0;
            while (!m_bDone && !m_bCancel)
            {                
                System.Threading.Thread.Sleep(500);
                if (m_bPause) 
                    m_resetEvent.WaitOne();
                nCounter++;
                nCounter %= 4;
                string strPoints = "....";
                strPoints = strPoints.Substring(1, nCounter);
                m_filePathList.DownloadStatePoints = strPoints;
            }
        }
        
        /// <summary>
        /// The final progress update shows 100% after a full run. m_bDone is already true, so the
        /// synchronous dots call returns at once, and the text is then cleared.
        /// </summary>
        void _backgroundWorker_Finished()
        {
            if (m_errorCount < 0)
                m_errorCount = 0;
            _Form_UpdateProcessBar();
            _backgroundWorker_NetworkStream();

            m_filePathList.DownloadStatePoints = string.Empty;

            m_arrTsWork.ToList().ForEach(t => t.Dispose());
        }

        /// <summary>
        /// Non-null only while a job is set up or running. _DoBatchTaskWork clears it in its
        /// finally block.
        /// </summary>
        WorkTaskFun m_taskWork;
        string[] m_workFileList;

        Task[] m_arrTsWork;

        CancellationTokenSource m_tokenSource;
        CancellationToken[] m_Token;
        int m_nWorkerCount = 8;        //默认为8
        int m_nProcSize = 0;
        int m_errorCount = 0;

        FilePathList m_filePathList;

        
        /// <summary>
        /// Starts signalled, so WaitOne passes until Pause resets it.
        /// </summary>
        ManualResetEvent m_resetEvent = new ManualResetEvent(true);              
        Task m_tsNetStream;
        int m_nArrIndex = -1;
        bool m_bCancel = false;
        bool m_bPause = false;
        /// <summary>
        /// True whenever no job is running. The Do methods refuse to start while it is false.
        /// </summary>
        bool m_bDone = true;
    }
}
