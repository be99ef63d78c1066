/*
 * Builds the folder tree shown by the path dialog from the client download list, under one root
 * node "All" whose path is empty. Only the folder part of each file path is used, and it is cut to
 * three levels. Every node is also indexed by its path ending in '/', which lets a saved selection
 * be mapped back onto nodes. The constructor builds the tree first and then restores the checks
 * saved in ChoosePathStatus, because that step looks nodes up in the index. GetCheckedPath then
 * turns the checks back into the shortest list of folder paths.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using SyteRa.ViewModels;

namespace SyteRa
{
    public class ChoosePathWindowVM : ViewModelBased
    {
        public ChoosePathWindowVM()
        {
            InitData();
            InitCheckedState();
        }

        public ObservableCollection<CheckBoxTreeVM> PathItems
        {
            get { return _PathItems; }
            set
            {
                SetProperty(ref _PathItems, value);
            }
        }
        public Dictionary<string, CheckBoxTreeVM> PathNodeDic
        {
            get { return m_PathNodeDic; }
            // The dictionary also contains the root, keyed by the empty string.
            set { m_PathNodeDic = value; }
        }
       
        private void InitData()
        {
            //客户端checksum列表
            string[] arrPaths = Pak5VersionTool.Instance().CollectAllDownLoadList();
            CheckBoxTreeVM tmpRoot = new CheckBoxTreeVM("All", string.Empty);
            // The root is keyed by "", the same as its Path, so a saved selection of "All" maps
            // back to it.
            m_PathNodeDic.Add(string.Empty, tmpRoot);
            foreach (string strPath in arrPaths)
            {
                // Entries ending in '/' are folders, not files, and files at the top level have no
                // folder part: neither adds nodes.
                if (strPath == null || strPath.Length == 0 || strPath.EndsWith("/") || !strPath.Contains("/"))
                    continue;
                // For example, "client/data/a.bin" gives "client/data", then ["client","data"].
                int nLastIndex = strPath.LastIndexOf("/");
                string strTmpPath = strPath.Substring(0, nLastIndex);
                string pathTmp = string.Empty;
                string[] arrTmpPath = strTmpPath.Split('/');
                InitNodeByPath(arrTmpPath, 0, tmpRoot, ref pathTmp);
           
            }
            PathItems = new ObservableCollection<CheckBoxTreeVM>() { tmpRoot };
        }
        /// <summary>
        /// Splits the saved string on commas and checks each known node. Checking a node also
        /// checks its subtree and updates its ancestors. Paths that are no longer in the tree are
        /// skipped.
        /// </summary>
        private void InitCheckedState()
        {
            List<string> checkedPathList = new List<string>();
            if (ChoosePathStatus.g_bCheckDir)
                checkedPathList = ChoosePathStatus.g_strCheckDir.Split(',').ToList();
            foreach (string checkedPath in checkedPathList)
            {
                if (m_PathNodeDic.ContainsKey(checkedPath))
                    m_PathNodeDic[checkedPath].IsChecked = true;
            }
        }

        
        /// <summary>
        /// Walks one folder per level, appending it to pathTmp, so "client/" then "client/data/"
        /// are built. Index 0 to nMaxLevel gives at most three levels: "a/b/c/d/e.txt" makes nodes
        /// a/, a/b/ and a/b/c/, and d is dropped. Nodes already in the index are reused, so files
        /// with shared prefixes merge into one branch.
        /// </summary>
        private void InitNodeByPath(string[] folders, int index, CheckBoxTreeVM parentNode, ref string pathTmp)
        {
            int nMaxLevel = 2;
            if (index >= folders.Count() || index > nMaxLevel)
                return;
            string curFolder = folders.ElementAt(index);
            pathTmp += curFolder + "/";
            CheckBoxTreeVM curNode;
            if (!m_PathNodeDic.ContainsKey(pathTmp))
            {
                curNode = new CheckBoxTreeVM(curFolder, pathTmp);
                if (parentNode.Children == null)
                    parentNode.Children = new List<CheckBoxTreeVM>();
                parentNode.Children.Add(curNode);
                // Adding to the list bypasses the Children setter, so the back link is set here.
                curNode.Parent = parentNode;
                m_PathNodeDic.Add(pathTmp, curNode);
            }
            else
                curNode = m_PathNodeDic[pathTmp];
            InitNodeByPath(folders, index + 1, curNode, ref pathTmp);
        }
        public void GetCheckedPath(ref List<string> pathList)
        {
            GetCheckedPathByTreeNodes(ref pathList, PathItems.ToList());
        }
        /// <summary>
        /// Unchecked nodes and their subtrees are skipped. A checked node adds its own path without
        /// descending, since its whole subtree is checked. Only indeterminate nodes are searched
        /// further. For example, with root indeterminate and "client/" checked, the result is just
        /// "client/".
        /// </summary>
        private void GetCheckedPathByTreeNodes(ref List<string> pathList, List<CheckBoxTreeVM> nodeList)
        {
            if (nodeList == null)
                return;
            foreach (var curNode in nodeList)
            {
                
                if (curNode.IsChecked == true)
                    pathList.Add(curNode.Path);
                else if(curNode.IsChecked == null)
                    GetCheckedPathByTreeNodes(ref pathList, curNode.Children);
                
            }
        }

        private ObservableCollection<CheckBoxTreeVM> _PathItems;
        private Dictionary<string, CheckBoxTreeVM> m_PathNodeDic = new Dictionary<string, CheckBoxTreeVM>();
    }
}
