/*
 * Dialog over a folder tree. Confirm stores the selected folder paths in ChoosePathStatus as one
 * comma-separated string, with a flag telling whether anything was picked. Cancel closes and
 * leaves the stored selection as it was.
 */
using System.Collections.Generic;
using System.Windows;

namespace SyteRa
{
    public partial class ChoosePathWindow : Window
    {
        public ChoosePathWindow()
        {
            InitializeComponent();
            this.DataContext = choosePathVM;
        }
        private void btn_Confirm_Click(object sender, RoutedEventArgs e)
        {
            string strTmp = string.Empty;
            // Reset first, so an empty selection leaves no stale list behind.
            ChoosePathStatus.g_strCheckDir = string.Empty;
            List<string> selectedPath = new List<string>();
            choosePathVM.GetCheckedPath(ref selectedPath);
            if (selectedPath.Count > 0)
            {
                ChoosePathStatus.g_bCheckDir = true;
                foreach (var path in selectedPath)
                {
                    strTmp += path + ",";
                }
                // Drops the trailing comma: "a/,b/," becomes "a/,b/". If only the root is checked,
                // the list is [""], so "," becomes an empty string.
                ChoosePathStatus.g_strCheckDir = strTmp.Substring(0, strTmp.Length - 1);
            }
            else
                ChoosePathStatus.g_bCheckDir = false;
            Close();
        }

        private void btn_Cancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
        private ChoosePathWindowVM choosePathVM = new ChoosePathWindowVM();

    }
}
