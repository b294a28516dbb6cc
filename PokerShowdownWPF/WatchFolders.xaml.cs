/*
 * A dialog owned by the main window that shares its DataContext, so Add and Remove change the main
 * window's ViewModel.WatchFolders collection at once, not when the dialog closes. OK only sets
 * DialogResult.
 */
using System.Windows;

namespace PokerShowdown_WPF
{
    /// <summary>
    /// Edits the main window's ViewModel.WatchFolders; the ViewModel saves them on OK.
    /// </summary>
    public partial class WatchFolders : Window
    {
        public WatchFolders()
        {
            InitializeComponent();
            // Owner must be set before the next line, which reads Owner.DataContext.
            Owner = Application.Current.MainWindow;
            DataContext = Owner.DataContext;
        }

        private void Add_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.FolderBrowserDialog fbd = new System.Windows.Forms.FolderBrowserDialog();
            fbd.Description = "Select Hand History Folder";

            // A folder chosen here is added with Enable true.
            if (fbd.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                ((ViewModel)DataContext).WatchFolders.Add(new WatchFolder(fbd.SelectedPath, true));
            }
        }

        private void Remove_Click(object sender, RoutedEventArgs e)
        {
            // The as cast yields null when no row is selected, and then nothing is removed.
            WatchFolder selected = FolderGrid.SelectedItem as WatchFolder;
            if (selected != null)
            {
                ((ViewModel)DataContext).WatchFolders.Remove(selected);
            }
        }

        private void OK_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult closes a window opened with ShowDialog and makes ShowDialog
            // return true.
            DialogResult = true;
        }
    }
}
