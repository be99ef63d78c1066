/*
 * LinkChecker tells whether a relative path passes through a directory reparse point under the
 * work directory. It probes the disk once per new path segment and keeps the answers in a trie of
 * lowercased segments plus a set of known link prefixes. The static classes hold application-wide
 * flags and paths as public mutable fields. SettingStatus gives the work directory the checker
 * resolves against, and ChoosePathStatus carries the folder selection between the path dialog and
 * its view model.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using CommonClassLibrary;

namespace SyteRa
{
    /// <summary>
    /// Children are keyed by lowercased path segment. IsLink marks a segment whose directory is a
    /// reparse point.
    /// </summary>
    public class TrieNode
    {
        public Dictionary<string, TrieNode> Children { get; } = new Dictionary<string, TrieNode>();
        public bool IsLink { get; set; }
    }
    class LinkChecker
    {
        /// <summary>
        /// Walks the path one segment at a time, building the absolute on-disk path and the
        /// relative path in parallel. Only segments missing from the trie are probed on disk. A
        /// folder found not to be a link stays cached as not a link until ClearLinkCache. A path
        /// given in another case or with '\' misses the prefix set, but the trie walk still reaches
        /// the IsLink node.
        /// </summary>
        public bool IsLinked(string path)
        {
            string strTrace = string.Empty;
            string strCurTracePath = SettingStatus.g_strWorkDir;
            // Cached entries are lowercased, use '/' separators, and are matched as folder prefixes
            // of the given path.
            foreach (string strLink in _cachedLinks)
            {
                if (path.StartsWith(strLink + "/"))
                    return true;
            }
            var parts = NormalizeAndSplit(path);
            TrieNode current = _root;
            foreach (var part in parts)
            {
                // Path.Combine joins with the platform separator, which is why strTrace is
                // converted to '/' before caching.
                strCurTracePath = Path.Combine(strCurTracePath, part);
                if (strTrace != string.Empty)
                    strTrace = Path.Combine(strTrace, part);
                else
                    strTrace = part;
                // The first segment with an extension is taken as the file name and ends the walk,
                // so the file itself is never probed. For example, "Client/Data/x.bin" checks only
                // "client" and "client/data".
                if (!string.IsNullOrEmpty(Path.GetExtension(Path.GetFileName(strCurTracePath))))
                    break;
                if (!current.Children.ContainsKey(part))
                {
                    current.Children[part] = new TrieNode();
                    // If "client/data" is a reparse point, "client/data" is cached, and any later
                    // path starting with "client/data/" returns true at the prefix check.
                    if (IsHaveReparsePoint(strCurTracePath))
                    {
                        _cachedLinks.Add(strTrace.Replace(@"\", @"/"));
                        current.Children[part].IsLink = true;
                        return true;
                    }
                }
                current = current.Children[part];
                if (current.IsLink)
                    return true;
            }
           
            return false;
        }
        /// <summary>
        /// Drops both caches, so the next calls probe the disk again. Always returns true.
        /// </summary>
        public bool ClearLinkCache()
        {
            _root = new TrieNode();
            _cachedLinks.Clear();
            return true;
        }
        private string[] NormalizeAndSplit(string path)
        {
            return path.ToLowerInvariant()
                      .Split(new[] { @"\", @"/" }, StringSplitOptions.RemoveEmptyEntries);
        }

        /// <summary>
        /// Missing paths and plain files both give false, since DirectoryInfo.Exists is false for
        /// them.
        /// </summary>
        private bool IsHaveReparsePoint(string path)
        {
            var dirInfo = new DirectoryInfo(path);
            if (!dirInfo.Exists)
                return false;

            if (dirInfo.Attributes.HasFlag(FileAttributes.ReparsePoint))
                return true;

            return false;
        }
        private TrieNode _root = new TrieNode();
        private HashSet<string> _cachedLinks = new HashSet<string>();
    }
    
    public class AppStatus
    {
        public static bool RunRestart = false;
        public static bool RunLauncher = false;
        public static bool RunTrayService = false;
        public static bool ClearCache = false;
        public static bool CoverConfig = true;
        public static string g_strPk5ConfigPath = string.Empty;         //Pak5.config 路径
        public static string g_strPak5UpdaterPath = string.Empty;       //Pak5Updater路径
        public static string g_strCyvoraUpdaterPath = string.Empty;       //Updater路径

    }
    public class SettingStatus
    {
        public static string g_strWorkDir = string.Empty;
        public static string g_strCompileDate = "0.0";                  //编译日期
        public static bool g_bCheckUpdater = true;                      //检查更新模式
        public static bool g_bCheckDir = true;                          //是否进行选中目录校验
        public static string g_strCheckDir = string.Empty;              //选中目录列表
    }
    /// <summary>
    /// g_strCheckDir holds folder paths ending in '/', joined by commas. g_bCheckDir is false when
    /// the dialog was confirmed with nothing checked.
    /// </summary>
    public class ChoosePathStatus
    {
        public static bool g_bCheckDir = true;                          //是否进行选中目录校验
        public static string g_strCheckDir = string.Empty;              //选中目录列表
    }

    public class HelperFunction
    {      
    }
}
