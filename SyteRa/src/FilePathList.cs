using SyteRa.ViewModels;

namespace SyteRa
{
    /// <summary>
    /// What a download job reports to MainWindow: error text, failed paths, percent done and the
    /// moving dots. The processers write it from their worker threads.
    /// </summary>
    public class FilePathList : ViewModelBased
    {
        public string ErrorMessages
        {
            get { return _ErrorMessages; }
            set { SetProperty(ref _ErrorMessages, value); }
        }
        public string[] ErrorPaths
        {
            get { return _ErrorPaths; }
            set { SetProperty(ref _ErrorPaths, value); }
        }
        public int Processed
        {
            get { return _Processed; }
            set { SetProperty(ref _Processed, value); }
        }
        public string DownloadStatePoints
        {
            get { return _DownloadStatePoints; }
            set { SetProperty(ref _DownloadStatePoints, value); }
        }
        private string _ErrorMessages = string.Empty;
        private string[] _ErrorPaths = new string[0];
        private int _Processed;
        private string _DownloadStatePoints = string.Empty;
    }
}
