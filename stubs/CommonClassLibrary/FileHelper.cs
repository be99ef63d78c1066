// Stand-in: the company library's path helpers, handing on to System.IO.Path.
using System.IO;

namespace CommonClassLibrary
{
    public class FileHelper
    {
        public static string GetFileNameNoExt(string strPath)
        {
            return Path.GetFileNameWithoutExtension(strPath);
        }

        /// <summary>
        /// The extension without its dot: "a/b.bin" gives "bin".
        /// </summary>
        public static string GetExtension(string strPath)
        {
            return Path.GetExtension(strPath).TrimStart('.');
        }

        public static string ChangeExtension(string strPath, string strExtension)
        {
            return Path.ChangeExtension(strPath, strExtension);
        }
    }
}
