using System.Windows;

namespace PokerShowdown_WPF
{
    /// <summary>
    /// The application; it opens the main window.
    /// </summary>
    public partial class App : Application
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            new MainWindow().Show();
        }
    }
}
