/*
 * Downloads a web page, pulls three values out of it by searching for fixed key texts, and keeps
 * them in static fields that the getters read. UpdateWebInformation must succeed before the
 * getters return true; each getter returns false while its field is empty. A value is the text
 * between the end of its key and the next "</", so each key must sit inside an element on the
 * page. The single instance adds no state of its own, since every stored value is static.
 */
using System;
using System.IO;
using System.Net;
using System.Text;

namespace LibCyvora
{
    public class CyvoraWeb
    {
        static CyvoraWeb ms_instance = new CyvoraWeb();
        public static CyvoraWeb Instance()
        {
            return ms_instance;
        }

        public static string CyvoraWeb_URL = "https://editor-updates.example/partials/readme.html";
        public static string DownloaderUrl_prefix = "https://downloads.example/other/SceneEditor/SyteRa";
        public static string DownloaderExtension = "zip";
        public static string DownloaderFileName = "SyteRa";

        static string WelrizaSHA256Key = "Welriza-SHA256:";
        public static string WelrizaSHA256Value = String.Empty;

        static string WelrizaVersionKey = "Welriza-Ver:";

        public static string WelrizaVersionValue = String.Empty;

        static string WelrizaInfoKey = "西山居编辑器更新程序";
        static string WelrizaInfoValue = String.Empty;

        /// <summary>
        /// Where the info key's value starts on the page of the last call; the version and
        /// checksum are searched from there.
        /// </summary>
        static int WelrizaKeyStartPos = 0;

        /// <summary>
        /// Returns false as soon as any step fails, but values parsed before the failure stay
        /// stored. If only the checksum is missing, the version from this call is still kept and
        /// GetDownloaderUrl succeeds.
        /// </summary>
        public bool UpdateWebInformation()
        {
            string strWebString = String.Empty;
            int nCurKeyIndex = 0;
            if (!_CatchWebStreamString(CyvoraWeb_URL, ref strWebString))
            {
                return false;
            }
            // Each call searches the page from its start for the info key.
            if (!_ParseHtmlValue(strWebString, WelrizaInfoKey, 0, ref WelrizaInfoValue, ref nCurKeyIndex))
            {
                return false;
            }
            WelrizaKeyStartPos = nCurKeyIndex;
            // Version and checksum are both searched from the info value's start, not one after
            // the other. They may appear in either order, but both must come after the info key.
            if (!_ParseHtmlValue(strWebString, WelrizaVersionKey, WelrizaKeyStartPos, ref WelrizaVersionValue, ref nCurKeyIndex))
            {
                return false;
            }
            if (!_ParseHtmlValue(strWebString, WelrizaSHA256Key, WelrizaKeyStartPos, ref WelrizaSHA256Value, ref nCurKeyIndex))
            {
                return false;
            }

            return true;
        }

        public bool GetDownloaderVersionName(ref string strUrl)
        {
            if (WelrizaVersionValue.Length == 0)
            {
                return false;
            }
            // With version "1.2", this gives SyteRa1.2.zip.
            strUrl = DownloaderFileName + WelrizaVersionValue + "." + DownloaderExtension;
            return true;
        }
        public bool GetDownloaderUrl(ref string strUrl)
        {
            if (WelrizaVersionValue.Length == 0)
            {
                return false;
            }
            // The prefix is joined to the version without a separator, for example
            // .../SyteRa1.2.zip.
            strUrl = DownloaderUrl_prefix + WelrizaVersionValue + "." + DownloaderExtension;
            return true;
        }

        public bool GetDownloaderWebSHA256(ref string strSha256)
        {
            if (WelrizaSHA256Value.Length == 0)
            {
                return false;
            }
            strSha256 = WelrizaSHA256Value;
            return true;
        }

        public bool GetDownloaderWebVersion(ref string strVersion)
        {
            if (WelrizaVersionValue.Length == 0)
            {
                return false;
            }
            strVersion = WelrizaVersionValue;
            return true;
        }

        /// <summary>
        /// Any exception from the download, such as a network or HTTP error, becomes a false return
        /// and leaves webStream unchanged.
        /// </summary>
        bool _CatchWebStream(string strUrl, ref byte[] webStream)
        {
            try
            {
                using (WebClient webClient = new WebClient())
                {
                    webClient.Credentials = CredentialCache.DefaultCredentials; // 使用WebClient进行请求不受跨域问题影响
                    webStream = webClient.DownloadData(strUrl);
                }
            }
            catch
            {
                return false;
            }
            return true;
        }

        bool _CatchWebStreamString(string strUrl, ref string strStream)
        {
            try
            {
                byte[] byteValue = null;
                // When the download fails, byteValue stays null, so the MemoryStream constructor
                // throws and the catch below returns false.
                _CatchWebStream(strUrl, ref byteValue);
                MemoryStream tMemStream = new MemoryStream(byteValue, 0, byteValue.Length);
                using (var sr = new StreamReader(tMemStream, Encoding.UTF8))
                {
                    // The decoded text is appended to whatever strStream already held;
                    // UpdateWebInformation passes an empty string.
                    strStream += sr.ReadToEnd();
                }
            }
            catch
            {
                return false;
            }
            return true;
        }

        bool _ParseHtmlValue(string strContent, string strKey, int nBegin, ref string strValueRef, ref int nIndexRef)
        {
            // Matching ignores case using the current culture, so a key written with different
            // capitals on the page still matches.
            int nWelrizaGetPos = strContent.IndexOf(strKey, nBegin, StringComparison.CurrentCultureIgnoreCase);
            if (nWelrizaGetPos < 0)
            {
                return false;
            }
            // 从 key 的末尾开始查找 到"</" 为止
            int nWelrizaValueBgn = nWelrizaGetPos + strKey.Length;
            int nWelrizaValueEnd = strContent.IndexOf("</", nWelrizaValueBgn);
            if (nWelrizaValueEnd < 0)
            {
                return false;
            }
            nIndexRef = nWelrizaValueBgn;
            // For content "<p>Welriza-Ver: 1.2</p>" the value is " 1.2", keeping the leading space
            // because nothing is trimmed. nIndexRef points at that space, the start of the value.
            strValueRef = strContent.Substring(nWelrizaValueBgn, nWelrizaValueEnd - nWelrizaValueBgn);
            return true;
        }
    }
}
