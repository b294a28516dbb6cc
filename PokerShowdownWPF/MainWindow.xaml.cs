using System;
using System.Windows;
using System.Windows.Controls;

namespace PokerShowdown_WPF
{
    /// <summary>
    /// The statistics, the showdowns of the chosen row and the hand history of the chosen
    /// showdown.
    /// </summary>
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();
        }

        private ViewModel ViewModel
        {
            get { return (ViewModel)DataContext; }
        }

        // Each step reads what the one before it built
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                ViewModel.ReadWatchFolders();
                ViewModel.GetShowdownsFromDBSync();
                ViewModel.CalculateCumulativeStatsSync(ViewModel.ViewModes);
                ViewModel.DetermineMyPlayerName();
                ViewModel.ApplyFilters(null);
            }
            catch (Exception ex)
            {
                ShowError(ex);
            }
        }

        private static void ShowError(Exception ex)
        {
            string err = String.Format("Exception: {0}\n", ex.Message);
            Logger.getInstance().Log(err);
            MessageBox.Show(err);
        }

        // The totals row, first in the list, has no showdowns of its own. A row of the period
        // shown before another was chosen is not in the chosen period's map until Calculate.
        private void StatsGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                CumulativeStats cs = StatsGrid.SelectedItem as CumulativeStats;
                if (cs != null && cs != ViewModel.CumulativeStats[0])
                {
                    ViewModel.ApplyFiltersCommand.Execute(cs);
                }
            }
            catch (Exception ex)
            {
                ShowError(ex);
            }
        }

        private void ShowdownsGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            Showdown s = ShowdownsGrid.SelectedItem as Showdown;
            if (s != null)
            {
                ViewModel.GetHandHistorySync(s);
            }
        }
    }
}
