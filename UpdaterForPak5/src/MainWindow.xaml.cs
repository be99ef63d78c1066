/*
 * Shows the updater's window, whose content comes only from its XAML.
 */
using System.Windows;

namespace UpdaterForPak5
{
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();
        }
    }
}
