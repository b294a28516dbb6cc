using System.Windows;

namespace PokerShowdown_WPF
{
    /// <summary>
    /// Asks for the PokerTracker database name, user and password, into the main window's
    /// ViewModel.
    /// </summary>
    public partial class DB_Connection : Window
    {
        public DB_Connection()
        {
            InitializeComponent();
            Owner = Application.Current.MainWindow;
            DataContext = Owner.DataContext;
            PasswordBox.Password = ((ViewModel)DataContext).DBPassword;
        }

        // A PasswordBox does not bind, so the password is handed on here
        private void OK_Click(object sender, RoutedEventArgs e)
        {
            ((ViewModel)DataContext).DBPassword = PasswordBox.Password;
            DialogResult = true;
        }
    }
}
