/*
 * Drives the poker showdown statistics window. It loads showdowns through the model and marks the
 * ones the exclusion options leave out. For each view mode it groups them by site, player and
 * period, and has the model compute cumulative stats for each group. ApplyFilters flattens the
 * groups for the current mode, applies the player, room and date filters, puts a model-computed
 * row in front and publishes the result through dependency properties. Hand history processing,
 * extraction and the stats rebuild run on thread-pool threads through delegate BeginInvoke, and
 * their results return through the Dispatcher. The usual order is load showdowns, rebuild stats,
 * then ApplyFilters, because each step reads the dictionaries the step before it filled.
 */
using System;
using System.Data;
using System.Collections.ObjectModel;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.IO;
using System.Data.SqlServerCe;
using System.Diagnostics;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using System.Linq;
using System.Runtime.Remoting.Messaging;

namespace PokerShowdown_WPF
{
    /// <summary>
    /// Derives from DependencyObject so the properties below can be bound. Its dependency
    /// properties may only be read or written on the thread that created it, which is why
    /// background work hands its results back through the Dispatcher.
    /// </summary>
    public class ViewModel : DependencyObject
    {
        /// <summary>
        /// Rows of the stats grid. ApplyFilters assigns a new list instead of changing the old one,
        /// so bindings see a changed value.
        /// </summary>
        public static readonly DependencyProperty CumulativeStatsProperty = DependencyProperty.Register("CumulativeStats", typeof(List<CumulativeStats>), typeof(ViewModel));
        public List<CumulativeStats> CumulativeStats { get { return (List<CumulativeStats>)GetValue(CumulativeStatsProperty); } set { SetValue(CumulativeStatsProperty, value); } }
       
        /// <summary>
        /// Showdowns behind the stats row passed to ApplyFilters. The list is empty when no row was
        /// passed.
        /// </summary>
        public static readonly DependencyProperty ShowdownsProperty = DependencyProperty.Register("Showdowns", typeof(List<Showdown>), typeof(ViewModel));
        public List<Showdown> Showdowns { get { return (List<Showdown>)GetValue(ShowdownsProperty); } set { SetValue(ShowdownsProperty, value); } }

        /// <summary>
        /// Set by GetHandHistorySync, which substitutes a fallback message when the model returns
        /// null or empty text.
        /// </summary>
        public static readonly DependencyProperty HandHistoryProperty = DependencyProperty.Register("HandHistory", typeof(string), typeof(ViewModel));
        public string HandHistory { get { return (string)GetValue(HandHistoryProperty); } set { SetValue(HandHistoryProperty, value); } }

        /// <summary>
        /// Filled from the settings file by ReadWatchFolders and written back by
        /// ChangeWatchFolders. ProcessHandHistoriesAsync copies each entry's info before it starts
        /// work.
        /// </summary>
        public static readonly DependencyProperty WatchFoldersProperty = DependencyProperty.Register("WatchFolders", typeof(ObservableCollection<WatchFolder>), typeof(ViewModel));
        public ObservableCollection<WatchFolder> WatchFolders { get { return (ObservableCollection<WatchFolder>)GetValue(WatchFoldersProperty); } set { SetValue(WatchFoldersProperty, value); } }

        /// <summary>
        /// Read together with DBUserName and DBPassword to build a DBInfo after the connection
        /// dialog in ExtractHandHistoriesAsync returns true.
        /// </summary>
        public static readonly DependencyProperty DBNameProperty = DependencyProperty.Register("DBName", typeof(string), typeof(ViewModel));
        public string DBName { get { return (string)GetValue(DBNameProperty); } set { SetValue(DBNameProperty, value); } }

        public static readonly DependencyProperty DBUserNameProperty = DependencyProperty.Register("DBUserName", typeof(string), typeof(ViewModel));
        public string DBUserName { get { return (string)GetValue(DBUserNameProperty); } set { SetValue(DBUserNameProperty, value); } }

        public static readonly DependencyProperty DBPasswordProperty = DependencyProperty.Register("DBPassword", typeof(string), typeof(ViewModel));
        public string DBPassword { get { return (string)GetValue(DBPasswordProperty); } set { SetValue(DBPasswordProperty, value); } }

        /// <summary>
        /// An empty value means no player filter. ApplyFilters overwrites it with MyPlayerName
        /// while JustMyShowdowns is checked.
        /// </summary>
        public static readonly DependencyProperty PlayerNameFilterProperty = DependencyProperty.Register("PlayerNameFilter", typeof(string), typeof(ViewModel));
        public string PlayerNameFilter { get { return (string)GetValue(PlayerNameFilterProperty); } set { SetValue(PlayerNameFilterProperty, value); } }

        /// <summary>
        /// The selected period mode. It is the key into the per-period dictionaries, so
        /// ApplyFilters finds data only for a mode the stats rebuild has already stored.
        /// </summary>
        public static readonly DependencyProperty ViewModeProperty = DependencyProperty.Register("ViewMode", typeof(ViewMode), typeof(ViewModel));
        public ViewMode ViewMode { get { return (ViewMode)GetValue(ViewModeProperty); } set { SetValue(ViewModeProperty, value); } }

        /// <summary>
        /// Compared exactly with the Site of stats rows and showdowns. An empty value, the first
        /// entry of PokerRooms, means all rooms.
        /// </summary>
        public static readonly DependencyProperty PokerRoomFilterProperty = DependencyProperty.Register("PokerRoomFilter", typeof(string), typeof(ViewModel));
        public string PokerRoomFilter { get { return (string)GetValue(PokerRoomFilterProperty); } set { SetValue(PokerRoomFilterProperty, value); } }

        /// <summary>
        /// Only the date part is compared, against Timestamp_sort for stats rows and timestamp for
        /// showdowns. TodayOnlyFunc sets it to the current time or clears it.
        /// </summary>
        public static readonly DependencyProperty DateFilterProperty = DependencyProperty.Register("DateFilter", typeof(DateTime?), typeof(ViewModel));
        public DateTime? DateFilter { get { return (DateTime?)GetValue(DateFilterProperty); } set { SetValue(DateFilterProperty, value); } }

        public static readonly DependencyProperty CumulativeStatsPeriodProperty = DependencyProperty.Register("CumulativeStatsPeriod", typeof(string), typeof(ViewModel));
        public string CumulativeStatsPeriod { get { return (string)GetValue(CumulativeStatsPeriodProperty); } set { SetValue(CumulativeStatsPeriodProperty, value); } }

        /// <summary>
        /// Choices for PokerRoomFilter. The empty first entry stands for no room filter.
        /// </summary>
        public static readonly DependencyProperty PokerRoomsProperty = DependencyProperty.Register("PokerRooms", typeof(List<string>), typeof(ViewModel));
        public List<string> PokerRooms { get { return (List<string>)GetValue(PokerRoomsProperty); } set { SetValue(PokerRoomsProperty, value); } }

        /// <summary>
        /// The eight period modes. Value picks the grouping branch in CalculateCumulativeStatsSync,
        /// and DetermineMyPlayerName reads the entry at index 1, Per Month.
        /// </summary>
        public static readonly DependencyProperty ViewModesProperty = DependencyProperty.Register("ViewModes", typeof(List<ViewMode>), typeof(ViewModel));
        public List<ViewMode> ViewModes { get { return (List<ViewMode>)GetValue(ViewModesProperty); } set { SetValue(ViewModesProperty, value); } }

        /// <summary>
        /// An empty entry followed by the distinct player names in sorted order, rebuilt by
        /// GetShowdownsFromDBSync.
        /// </summary>
        public static readonly DependencyProperty PlayerListProperty = DependencyProperty.Register("PlayerList", typeof(List<string>), typeof(ViewModel));
        public List<string> PlayerList { get { return (List<string>)GetValue(PlayerListProperty); } set { SetValue(PlayerListProperty, value); } }

        /// <summary>
        /// The check-box options are nullable, but the code reads .Value, which throws
        /// InvalidOperationException if they are null when a command runs.
        /// </summary>
        public static readonly DependencyProperty TodayOnlyProperty = DependencyProperty.Register("TodayOnly", typeof(bool?), typeof(ViewModel));
        public bool? TodayOnly { get { return (bool?)GetValue(TodayOnlyProperty); } set { SetValue(TodayOnlyProperty, value); } }

        public static readonly DependencyProperty JustMyShowdownsProperty = DependencyProperty.Register("JustMyShowdowns", typeof(bool?), typeof(ViewModel));
        public bool? JustMyShowdowns { get { return (bool?)GetValue(JustMyShowdownsProperty); } set { SetValue(JustMyShowdownsProperty, value); } }

        /// <summary>
        /// Read by DetermineIfShowdownExcluded. A change only takes effect once OptionChangedFunc
        /// re-marks the showdowns and rebuilds the stats.
        /// </summary>
        public static readonly DependencyProperty ExcludeMuckedProperty = DependencyProperty.Register("ExcludeMucked", typeof(bool?), typeof(ViewModel));
        public bool? ExcludeMucked { get { return (bool?)GetValue(ExcludeMuckedProperty); } set { SetValue(ExcludeMuckedProperty, value); } }

        public static readonly DependencyProperty ExcludeSplitPotProperty = DependencyProperty.Register("ExcludeSplitPot", typeof(bool?), typeof(ViewModel));
        public bool? ExcludeSplitPot { get { return (bool?)GetValue(ExcludeSplitPotProperty); } set { SetValue(ExcludeSplitPotProperty, value); } }

        public static readonly DependencyProperty ExcludeNumberAtShowdownLessThanAtFlopProperty = DependencyProperty.Register("ExcludeNumberAtShowdownLessThanAtFlop", typeof(bool?), typeof(ViewModel));
        public bool? ExcludeNumberAtShowdownLessThanAtFlop { get { return (bool?)GetValue(ExcludeNumberAtShowdownLessThanAtFlopProperty); } set { SetValue(ExcludeNumberAtShowdownLessThanAtFlopProperty, value); } }
        
        /// <summary>
        /// ProcessHandHistoriesAsync refuses to start once the loaded showdowns exceed this count:
        /// 5001 showdowns are refused, 5000 are allowed. About also reports it.
        /// </summary>
        public const int FREE_VERSION_LIMITATION = 5000;
        public CumulativeStats SelectedCS { get; set; }
        public bool Filter { get; set; }
        public DateTime? DateTimeFilter { get; set; }
        public string SiteFilter { get; set; }
        private Model _model;
        /// <summary>
        /// Set by DetermineMyPlayerName. It is an empty string when no monthly stats exist.
        /// </summary>
        public string MyPlayerName;
        private string _player_stats;
        private string app_settings_path;
        /// <summary>
        /// The showdowns loaded by GetShowdownsFromDBSync, which replaces the whole dictionary. The
        /// limit check and About read its count.
        /// </summary>
        public Dictionary<string, Showdown> all_showdowns;
        /// <summary>
        /// After GetShowdownsFromDBSync this is the same dictionary object as all_showdowns, so
        /// exclusion flags set through one are seen through the other. The stats rebuild reads from
        /// it.
        /// </summary>
        private Dictionary<string, Showdown> all_showdowns_post_processed;
        // Written by the stats rebuild on a pool thread while the UI thread reads them
        private ConcurrentDictionary<ViewMode, Dictionary<Tuple<string, string, string>, Dictionary<string, CumulativeStats>>> all_cs_per_period = new ConcurrentDictionary<ViewMode, Dictionary<Tuple<string, string, string>, Dictionary<string, CumulativeStats>>>();
        /// <summary>
        /// Has the same keys as the stats map: per mode, each (Site, PlayerName, period label) key
        /// maps to the showdowns that fed that stats group. ApplyFilters looks up a selected row's
        /// showdowns here.
        /// </summary>
        private ConcurrentDictionary<ViewMode, Dictionary<Tuple<string, string, string>, Dictionary<string, Showdown>>> all_showdowns_per_period = new ConcurrentDictionary<ViewMode, Dictionary<Tuple<string, string, string>, Dictionary<string, Showdown>>>();
        private Dictionary<ViewMode, List<CumulativeStats>> cumulative_stats_lists = new Dictionary<ViewMode, List<CumulativeStats>>();

        /// <summary>
        /// These delegates let background code set the matching dependency properties through
        /// Dispatcher.Invoke.
        /// </summary>
        Action<int> update_pb;
        Action<List<CumulativeStats>> update_cs;
        Action<List<string>> update_player_list;

        /// <summary>
        /// Backed by a plain field rather than a dependency property, so setting it sends no change
        /// notice to bindings.
        /// </summary>
        public string Player_stats
        {
            get { return _player_stats; }
            set { _player_stats = value; }
        }

        /// <summary>
        /// Reset to 0 before each background job starts.
        /// </summary>
        public static readonly DependencyProperty ProgressProperty = DependencyProperty.Register("Progress", typeof(int), typeof(ViewModel));
        public int Progress { get { return (int)GetValue(ProgressProperty); } set { SetValue(ProgressProperty, value); } }

        public static readonly DependencyProperty OutputBufferProperty = DependencyProperty.Register("OutputBuffer", typeof(string), typeof(ViewModel));
        public string OutputBuffer { get { return (string)GetValue(OutputBufferProperty); } set { SetValue(OutputBufferProperty, value); } }

        /// <summary>
        /// Sets the lists, options and filter defaults. Model receives this and is created only
        /// after every default is in place.
        /// </summary>
        public ViewModel()
        {
            // Watch folder settings live in a text file under the roaming application data folder.
            app_settings_path = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + @"\PokerShowdown\ps_settings.txt";
            CumulativeStats = new List<CumulativeStats> { };
            WatchFolders = new ObservableCollection<WatchFolder>();
            update_pb = (int x) => { this.Progress = x; };
            update_cs = (List<CumulativeStats> x) => { this.CumulativeStats = x; };
            update_player_list = (List<string> x) => { this.PlayerList = x; };
            PokerRooms = new List<string>();
            // The empty first entry lets the room selector mean no filter.
            PokerRooms.Add(String.Empty);
            PokerRooms.Add("PS");
            PokerRooms.Add("FTP");
            PokerRooms.Add("ACR/BCP");
            PokerRoomFilter = String.Empty;
            ViewModes = new List<ViewMode>();
            ViewModes.Add(new ViewMode(0, "Per Day"));
            ViewModes.Add(new ViewMode(1, "Per Month"));
            ViewModes.Add(new ViewMode(2, "All Time"));
            ViewModes.Add(new ViewMode(3, "Last 3 Days"));
            ViewModes.Add(new ViewMode(4, "Last 7 Days"));
            ViewModes.Add(new ViewMode(5, "Last 15 Days"));
            ViewModes.Add(new ViewMode(6, "Last 30 Days"));
            ViewModes.Add(new ViewMode(7, "Last 90 Days"));
            // Per Day is the default mode, the same mode TodayOnlyFunc forces.
            ViewMode = ViewModes[0];
            PlayerList = new List<string>();
            PlayerList.Add(String.Empty);
            PlayerNameFilter = String.Empty;
            TodayOnly = false;
            JustMyShowdowns = false;
            // Mucked and split-pot showdowns start out excluded, while the
            // fewer-at-showdown-than-at-flop rule starts off.
            ExcludeMucked = true;
            ExcludeSplitPot = true;
            ExcludeNumberAtShowdownLessThanAtFlop = false;
            _model = new Model(this);
        }
        /// <summary>
        /// Checks the rules in a fixed order and records only the first that applies. With both the
        /// mucked and split-pot options on, a showdown with NM = 1 and NW = 2 gets the mucked
        /// reason. If no rule applies, the flag and reason are cleared, so re-running after an
        /// option change can bring a showdown back in.
        /// </summary>
        private void DetermineIfShowdownExcluded(Showdown s)
        {
            if (ExcludeMucked.Value && s.NM > 0)
            {
                s.exclude = 1;
                s.ExcludeReason = "Showdown player mucked cards";
            }
            else if (ExcludeSplitPot.Value && s.NW > 1)
            {
                s.exclude = 1;
                s.ExcludeReason = "Split pot (more than 1 player won chips)";
            }
            else if (ExcludeNumberAtShowdownLessThanAtFlop.Value && s.NAS < s.NSF)
            {
                s.exclude = 1;
                s.ExcludeReason = "More players saw flop than at showdown";
            }
            else
            {
                s.exclude = 0;
                s.ExcludeReason = String.Empty;
            }
        }
        /// <summary>
        /// Marks every loaded showdown in place. It reads the option properties, so it must run on
        /// the UI thread.
        /// </summary>
        private void PostProcessesShowdowns()
        {
            foreach (var kvp in all_showdowns)
            {
                DetermineIfShowdownExcluded(kvp.Value);
            }
        }
        /// <summary>
        /// Runs on a pool thread from the ProcessHandHistoriesAsync callback and on the UI thread
        /// from DeletePSDatabaseData. The exclusion marking reads dependency properties, so it goes
        /// through Dispatcher.Invoke, which waits until the marking finishes before the loaded data
        /// is passed on.
        /// </summary>
        public void GetShowdownsFromDBSync()
        {
            List<string> exceptions = new List<string>();

            Dictionary<string, Showdown> db_showdowns = this._model.GetShowdownsFromDB(exceptions);
            this.all_showdowns = db_showdowns;
            Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() => PostProcessesShowdowns()));
            this.all_showdowns_post_processed = db_showdowns;

            // The empty entry goes first so the no-filter choice stays at the top of the sorted
            // names.
            var playerNames = new List<string>();
            playerNames.Add(String.Empty);
            var db_player_names = all_showdowns.Select(x => x.Value.PlayerName).Distinct().ToList();
            db_player_names.Sort();
            playerNames.AddRange(db_player_names);
            // PlayerList is a dependency property, so it is set on the UI thread.
            Application.Current.Dispatcher.Invoke(update_player_list, DispatcherPriority.Normal, playerNames);
        }
        /// <summary>
        /// Reads the Per Month grouping, so stats must be rebuilt first or the indexer throws
        /// KeyNotFoundException. All monthly rows are gathered and sorted by CumulativeStats' own
        /// ordering, and the player of the first row is taken. The result is an empty string when
        /// there are no rows.
        /// </summary>
        public void DetermineMyPlayerName()
        {
            string my_name = String.Empty;
            var cs_dicts = all_cs_per_period[ViewModes[1]].Values.ToList();
            var cs_list = new List<CumulativeStats>();
            foreach (var cs_dict in cs_dicts)
            {
                foreach (var kvp in cs_dict)
                {
                    cs_list.Add(kvp.Value);
                }
            }
            cs_list.Sort();
            if (cs_list != null && cs_list.Count > 0)
            {
                my_name = cs_list[0].PlayerName;
            }
            MyPlayerName = my_name;
        }
        /// <summary>
        /// Only refreshes the view. ApplyFilters reads the check box itself.
        /// </summary>
        private void JustMyShowdownsFunc(object parameter)
        {
            this.ApplyFilters(null);
        }
        /// <summary>
        /// Turning the option on forces Per Day, whose sort dates are parsed from the day label, so
        /// the date-part comparison in ApplyFilters matches that day's rows. Turning it off only
        /// clears the date filter and leaves the view mode as it is.
        /// </summary>
        private void TodayOnlyFunc(object parameter)
        {
            if (TodayOnly.Value)
            {
                DateFilter = DateTime.Now;
                ViewMode = ViewModes[0];
            }
            else
            {
                DateFilter = null;
            }
            this.ApplyFilters(null);
        }
        
        /// <summary>
        /// Runs CalculateCumulativeStatsSync on a thread-pool thread through delegate BeginInvoke,
        /// so the completion callback also runs off the UI thread. ApplyFilters is marshalled back
        /// through the Dispatcher because it writes dependency properties, and a DependencyObject
        /// may only be touched from its owning thread. EndInvoke rethrows what the rebuild threw,
        /// which is then shown instead of filtering on stale data.
        /// </summary>
        public void CalculateCumulativeStatsAsync()
        {
            new Action<List<ViewMode>>((x) => CalculateCumulativeStatsSync(x)).
                BeginInvoke(this.ViewModes, new AsyncCallback((IAsyncResult ar) =>
                {
                    // Exceptions from the rebuild or from ApplyFilters land in the catch block and
                    // are shown from the pool thread.
                    try
                    {
                        do
                        {
                        }
                        while (!ar.IsCompleted);
                        ((Action<List<ViewMode>>)((AsyncResult)ar).AsyncDelegate).EndInvoke(ar);

                        Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                        {
                            ApplyFilters(null);
                        }));
                    }
                    catch (Exception e)
                    {
                        MessageBox.Show("Exception: " + e.Message);
                    }
                }), null);
        }
        /// <summary>
        /// For each mode, groups the post-processed showdowns by (Site, PlayerName, period label),
        /// asks the model for stats per group, and stamps each stats row with its label and a sort
        /// date. Per Day and Per Month labels use the culture's "d" and "y" formats. Rolling modes
        /// drop showdowns older than their day count and label the rest with the mode description.
        /// For example, in Last 7 Days a showdown 10 days old is skipped, and one 2 days old joins
        /// the group (site, player, "Last 7 Days").
        /// </summary>
        public void CalculateCumulativeStatsSync(List<ViewMode> vms)
        {
            foreach (var v in vms)
            {
                var cs_per_period = new Dictionary<Tuple<string, string, string>, Dictionary<string, CumulativeStats>>();
                var showdowns_per_period = new Dictionary<Tuple<string, string, string>, Dictionary<string, Showdown>>();
                // Captured once after grouping, so every rolling and all-time row of this mode
                // gets the same sort time.
                DateTime now;
                foreach (var kvp in all_showdowns_post_processed)
                {
                    Showdown s = kvp.Value;
                    string timestamp;
                    if (v.Value == 0)
                    {
                        timestamp = s.timestamp.ToString("d");
                    }
                    else if (v.Value == 1)
                    {
                        timestamp = s.timestamp.ToString("y");
                    }
                    else if (v.Value == 2)
                    {
                        timestamp = "All Time";
                    }
                    else if (v.Value == 3)
                    {
                        // The cutoff is computed from the current time for each showdown.
                        if (s.timestamp < DateTime.Now.AddDays(-3))
                        {
                            continue;
                        }

                        timestamp = v.Description;
                    }
                    else if (v.Value == 4)
                    {
                        if (s.timestamp < DateTime.Now.AddDays(-7))
                        {
                            continue;
                        }

                        timestamp = v.Description;
                    }
                    else if (v.Value == 5)
                    {
                        if (s.timestamp < DateTime.Now.AddDays(-15))
                        {
                            continue;
                        }

                        timestamp = v.Description;
                    }
                    else if (v.Value == 6)
                    {
                        if (s.timestamp < DateTime.Now.AddDays(-30))
                        {
                            continue;
                        }

                        timestamp = v.Description;
                    }
                    else if (v.Value == 7)
                    {
                        if (s.timestamp < DateTime.Now.AddDays(-90))
                        {
                            continue;
                        }

                        timestamp = v.Description;
                    }
                    else
                    {
                        // A mode Value outside 0 to 7 is treated as All Time.
                        timestamp = "All Time";
                    }
                    // Showdowns with the same site, player and label share one group, and one
                    // stats dictionary is computed per group.
                    Tuple<string, string, string> key = Tuple.Create(s.Site, s.PlayerName, timestamp);
                    Dictionary<string, Showdown> d;
                    // The inner dictionary is created the first time a key is seen.
                    if(!showdowns_per_period.TryGetValue(key, out d))
                    {
                        showdowns_per_period[key] = new Dictionary<string, Showdown>();
                    }

                    // Assignment by key, so a repeated showdown key replaces the earlier entry.
                    showdowns_per_period[key][kvp.Key] = s;
                }
                now = DateTime.Now;
                foreach (var kvp in showdowns_per_period)
                {
                    Tuple<string, string, string> key = kvp.Key;
                    var cum_stats = new Dictionary<string, CumulativeStats>();
                    var showdowns = kvp.Value;

                    // The model fills cum_stats from this group's showdowns.
                    this._model.CalculateCumulativeStats(showdowns, cum_stats);
                    string timestamp = kvp.Key.Item3;
                    foreach (var kvp2 in cum_stats)
                    {
                        kvp2.Value.Timestamp = timestamp;
                        // These literals must match the ViewMode descriptions set in the
                        // constructor. A label that matches none of them is parsed as a date, and
                        // a month label parses to the first day of that month.
                        if (timestamp == "All Time" ||
                            timestamp == "Last 3 Days" ||
                            timestamp == "Last 7 Days" ||
                            timestamp == "Last 15 Days" ||
                            timestamp == "Last 30 Days" ||
                            timestamp == "Last 90 Days")
                        {
                            kvp2.Value.Timestamp_sort = now;
                        }
                        else
                        {
                            kvp2.Value.Timestamp_sort = DateTime.Parse(timestamp);
                        }
                    }
                    cs_per_period[key] = cum_stats;
                }
                // Each mode's maps are replaced whole, so a reader sees either the old or the new
                // map for a mode.
                this.all_cs_per_period[v] = cs_per_period;
                this.all_showdowns_per_period[v] = showdowns_per_period;
            }
        }
        /// <summary>
        /// A line must match the whole pattern to count. Other lines, including the blank line
        /// written for an empty list, are skipped. The list is cleared only when the file exists,
        /// so a missing file keeps the current entries. The path group is greedy, and
        /// Convert.ToBoolean accepts True or False in any case.
        /// </summary>
        public void ReadWatchFolders()
        {
            try
            {
                Regex r = new Regex(@"^<watch_folder><enable>(true|false)</enable><path>(.*)</path></watch_folder>$", RegexOptions.IgnoreCase);

                if (File.Exists(app_settings_path))
                {
                    using (StreamReader sr = new StreamReader(app_settings_path))
                    {
                        WatchFolders.Clear();
                        string line;

                        while ((line = sr.ReadLine()) != null)
                        {
                            MatchCollection m = r.Matches(line);
                            if (m.Count > 0)
                            {
                                string path = m[0].Groups[2].Value;
                                bool enable = Convert.ToBoolean(m[0].Groups[1].Value);
                                WatchFolders.Add(new WatchFolder(path, enable));
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                string err = String.Format("Exception: {0}\n", e.Message);
                Logger.getInstance().Log(err);
                MessageBox.Show(err);
            }
        }
        /// <summary>
        /// Reloads from the file so the dialog starts from the saved state. Only when the dialog
        /// returns true is the file overwritten with whatever WatchFolders holds. Enable is written
        /// through bool formatting as True or False, which the case-insensitive pattern reads back.
        /// </summary>
        private void ChangeWatchFolders(object parameter)
        {
            try
            {
                ReadWatchFolders();

                WatchFolders wf = new WatchFolders();
                wf.ShowDialog();
                if (wf.DialogResult == true)
                {
                    using (StreamWriter sw = new StreamWriter(app_settings_path))
                    {
                        if (WatchFolders.Count == 0)
                        {
                            // A blank line keeps the file present with no entries, so the next
                            // read clears the list instead of skipping the read.
                            sw.WriteLine(String.Empty);
                        }
                        foreach (var f in WatchFolders)
                        {
                            sw.WriteLine(String.Format("<watch_folder><enable>{0}</enable><path>{1}</path></watch_folder>", f.info.Enable, f.info.Path));
                        }
                    }
                }
            }
            catch (Exception e)
            {
                string err = String.Format("Exception: {0}\n", e.Message);
                Logger.getInstance().Log(err);
                MessageBox.Show(err);
            }
        }
        /// <summary>
        /// Asks for connection details, then for a destination folder. Cancelling either dialog
        /// ends the method. The model's extraction runs on a pool thread, and the callback logs the
        /// collected exception messages and schedules a stats rebuild.
        /// </summary>
        private void ExtractHandHistoriesAsync(object parameter)
        {
            ProcessingResults results = new ProcessingResults();
            try
            {
                DB_Connection db_conn_window = new DB_Connection();
                db_conn_window.ShowDialog();
                if (db_conn_window.DialogResult == true)
                {
                    DBInfo cdb_info = new DBInfo(this.DBName, this.DBUserName, this.DBPassword);
                    System.Windows.Forms.FolderBrowserDialog fbd = new System.Windows.Forms.FolderBrowserDialog();

                    fbd.Description = "Select Destination Folder";

                    if (fbd.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                    {
                        string folder_path = fbd.SelectedPath;

                        Progress = 0;
                        // results is shared with the worker, and the callback reads it only after
                        // the worker has returned.
                        new Action<DBInfo, string, ProcessingResults>((x, y, z) => _model.ExtractHandHistories(x, y, z)).
                            BeginInvoke(cdb_info, folder_path, results, new AsyncCallback((IAsyncResult ar) =>
                            {
                                string s = "Exception Details:\n";
                                foreach (var ss in results.exceptions)
                                {
                                    s += ss;
                                    s += "\n";
                                }

                                Logger.getInstance().Log(s);
                                // ViewModes is read on the UI thread, which owns it
                                Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() => { this.CalculateCumulativeStatsAsync(); }));
                            }), null);
                    }
                }
            }
            catch (Exception e)
            {
                string err = String.Format("Exception: {0}\n", e.Message);
                Logger.getInstance().Log(err);
                MessageBox.Show(err);
            }
        }
        /// <summary>
        /// Follows the same flow as ExtractHandHistoriesAsync but asks only for the destination
        /// folder before the model's extraction runs in the background.
        /// </summary>
        private void ExtractPSHandHistoriesAsync(object parameter)
        {
            ProcessingResults results = new ProcessingResults();
            try
            {
                DB_Connection db_conn_window = new DB_Connection();

                System.Windows.Forms.FolderBrowserDialog fbd = new System.Windows.Forms.FolderBrowserDialog();

                fbd.Description = "Select Destination Folder";

                if (fbd.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    string folder_path = fbd.SelectedPath;

                    Progress = 0;
                    new Action<string, ProcessingResults>((y, z) => _model.ExtractPSHandHistories(y, z)).
                        BeginInvoke(folder_path, results, new AsyncCallback((IAsyncResult ar) =>
                        {
                            string s = "Exception Details:\n";
                            foreach (var ss in results.exceptions)
                            {
                                s += ss;
                                s += "\n";
                            }

                            Logger.getInstance().Log(s);
                            Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() => { this.CalculateCumulativeStatsAsync(); }));
                        }), null);
                }
            }
            catch (Exception e)
            {
                string err = String.Format("Exception: {0}\n", e.Message);
                Logger.getInstance().Log(err);
                MessageBox.Show(err);
            }
        }

        /// <summary>
        /// Expects all_showdowns to be loaded already, because its count is checked against the
        /// limit first. The watch folder infos are copied on the UI thread, so the worker never
        /// touches the ObservableCollection. The callback shows the results, reloads the showdowns
        /// on the pool thread, and schedules the rebuild through the Dispatcher.
        /// </summary>
        public void ProcessHandHistoriesAsync(object parameter)
        {
            var results = new ProcessingResults();
            if (this.all_showdowns.Count > FREE_VERSION_LIMITATION)
            {
                MessageBox.Show(String.Format("The database has {0} showdowns.  The free version is limited to {1} showdowns.  The full version can be found at cardtools.example", all_showdowns.Count, FREE_VERSION_LIMITATION));
                return;
            }

            try
            {
                Progress = 0;
                var list_wfi = new List<WatchFolderInfo>();
                foreach (var w in WatchFolders)
                {
                    list_wfi.Add(w.info);
                }

                new Action<List<WatchFolderInfo>, ProcessingResults>((x, y) => this._model.ProcessHandHistoriesAsync(x, y)).
                    BeginInvoke(list_wfi, results, new AsyncCallback((IAsyncResult ar) =>
                    {
                        var processingResults = String.Format("Processing Results:\n{0}", results.ToString());
                        Logger.getInstance().Log(processingResults);
                        MessageBox.Show(processingResults);

                        this.GetShowdownsFromDBSync();
                        Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() => { this.CalculateCumulativeStatsAsync(); }));
                    }), null);
            }
            catch (Exception e)
            {
                string err = String.Format("Exception: {0}\n", e.Message);
                Logger.getInstance().Log(err);
                MessageBox.Show(err);
            }
        }

        /// <summary>
        /// Needs stats built for the current ViewMode, or the lookup throws KeyNotFoundException. A
        /// CumulativeStats argument selects that row's showdowns, and any other argument leaves the
        /// showdown list empty. The player, room and date filters apply in that order to both
        /// lists. Both lists are then sorted, and a row the model computes from the filtered stats
        /// goes first.
        /// </summary>
        public void ApplyFilters(object obj)
        {
            var sel_cs = obj as CumulativeStats;
            List<CumulativeStats> filtered_cs_list = new List<CumulativeStats>();

            foreach (var kvp in all_cs_per_period[this.ViewMode])
            {
                var cs_dict = kvp.Value;
                filtered_cs_list.AddRange(cs_dict.Select(x => x.Value));
            }

            List<Showdown> filtered_showdown_list = new List<Showdown>();
            if (sel_cs != null)
            {
                // The key rebuilt from the row matches the grouping key because the rebuild set
                // each row's Timestamp to its group label.
                var key = Tuple.Create(sel_cs.Site, sel_cs.PlayerName, sel_cs.Timestamp);
                filtered_showdown_list = all_showdowns_per_period[this.ViewMode][key].Values.ToList();
            }

            // PlayerNameFilter keeps this value until something else changes it, even after the
            // box is unchecked.
            if (JustMyShowdowns.Value)
            {
                PlayerNameFilter = MyPlayerName;
            }

            List<CumulativeStats> stats = new List<CumulativeStats>();
            var listShowdowns = new List<Showdown>();
            if (!String.IsNullOrEmpty(PlayerNameFilter))
            {
                filtered_cs_list = filtered_cs_list.Where(x => x.PlayerName == PlayerNameFilter).ToList();
                filtered_showdown_list = filtered_showdown_list.Where(x => x.PlayerName == PlayerNameFilter).ToList();
            }
            if (!String.IsNullOrEmpty(PokerRoomFilter))
            {
                filtered_cs_list = filtered_cs_list.Where(x => x.Site == PokerRoomFilter).ToList();
                filtered_showdown_list = filtered_showdown_list.Where(x => x.Site == PokerRoomFilter).ToList();
            }
            if (DateFilter != null)
            {
                // For rolling and all-time rows Timestamp_sort is the rebuild time, so those rows
                // pass only when the rebuild ran on the filter's date.
                filtered_cs_list = filtered_cs_list.Where(x => x.Timestamp_sort.Date == DateFilter.Value.Date).ToList();
                filtered_showdown_list = filtered_showdown_list.Where(x => x.timestamp.Date == DateFilter.Value.Date).ToList();
            }


            filtered_cs_list.Sort();
            filtered_showdown_list.Sort();
            // The model builds this row from the filtered rows only, so it follows the active
            // filters.
            CumulativeStats regionalCS = this._model.CalculateCumulativeDBStats(filtered_cs_list);
            stats.Add(regionalCS);
            stats.AddRange(filtered_cs_list);
            this.CumulativeStats = stats;
            this.Showdowns = filtered_showdown_list;
        }
        /// <summary>
        /// Opens the text file from the current directory with the shell's default handler.
        /// </summary>
        private void WhatIsThis(object parameter)
        {
            Process.Start(Directory.GetCurrentDirectory() + @"\what_is_this.txt");
        }
        /// <summary>
        /// Reports the assembly version, the showdown limit, the loaded count, and the log and
        /// database locations.
        /// </summary>
        private void About(object parameter)
        {
            int showdowns = this.all_showdowns.Count;
            MessageBox.Show(String.Format("PokerShowdown Version {0} (Free version - {1} showdown limit)\nNumber of showdowns in database: {2}\nEmail support@cardtools.example with any issues\nLogfile location: {3}\nDB location: {4}",
                typeof(ViewModel).Assembly.GetName().Version, FREE_VERSION_LIMITATION, showdowns, Logger.logfile_path, PS_DB_SQLCE2.db_location));

        }
        private void QuickStart(object parameter)
        {
            Process.Start(Directory.GetCurrentDirectory() + @"\quick_start.txt");
        }
        /// <summary>
        /// Re-marks every loaded showdown in place, then rebuilds the stats in the background.
        /// ApplyFilters runs when the rebuild ends.
        /// </summary>
        private void OptionChangedFunc(object parameter)
        {
            try
            {
                foreach (var kvp in all_showdowns)
                {
                    DetermineIfShowdownExcluded(kvp.Value);
                }

                this.CalculateCumulativeStatsAsync();
            }
            catch (Exception e)
            {
                string err = String.Format("Exception: {0}\n", e.Message);
                Logger.getInstance().Log(err);
                MessageBox.Show(err);
            }
        }

        /// <summary>
        /// Re-filters the stats already built without rebuilding them. Errors such as a missing
        /// mode entry are logged and shown.
        /// </summary>
        private void CalculateStatsFunc(object parameter)
        {
            try
            {
                ApplyFilters(null);
            }
            catch (Exception e)
            {
                string err = String.Format("Exception: {0}\n", e.Message);
                Logger.getInstance().Log(err);
                MessageBox.Show(err);
            }
        }

        /// <summary>
        /// Runs entirely on the UI thread. Showdowns are reloaded, stats rebuilt and filters
        /// applied in that order, because each step reads what the previous one stored.
        /// </summary>
        private void DeletePSDatabaseData(object parameter)
        {
            this._model.DeletePSDatabaseData();
            GetShowdownsFromDBSync();
            CalculateCumulativeStatsSync(ViewModes);
            ApplyFilters(null);
        }
        
        /// <summary>
        /// The result goes to HandHistory. A null or empty result is replaced by a fallback
        /// message.
        /// </summary>
        public void GetHandHistorySync(Showdown s)
        {
            var hand_history = _model.GetHandHistory(s);
            if (String.IsNullOrEmpty(hand_history))
            {
                hand_history = "Hand history not found";
            }

            this.HandHistory = hand_history;
        }

        /// <summary>
        /// Each getter builds a new DelegateCommand every time it is read.
        /// </summary>
        public ICommand DeletePSDatabaseCommand { get { return new DelegateCommand(this.DeletePSDatabaseData); } }
        public ICommand ProcessHandHistoriesCommand { get { return new DelegateCommand(this.ProcessHandHistoriesAsync); } }
        public ICommand AddWatchFolderCommand { get { return new DelegateCommand(this.ChangeWatchFolders); } }
        public ICommand ExtractHandHistoriesCommand { get { return new DelegateCommand(this.ExtractHandHistoriesAsync); } }
        public ICommand ExtractPSHandHistoriesCommand { get { return new DelegateCommand(this.ExtractPSHandHistoriesAsync); } }
        public ICommand WhatIsThisCommand { get { return new DelegateCommand(this.WhatIsThis); } }
        public ICommand AboutCommand { get { return new DelegateCommand(this.About); } }
        public ICommand QuickStartCommand { get { return new DelegateCommand(this.QuickStart); } }
        public ICommand JustMyShowdownsCommand { get { return new DelegateCommand(this.JustMyShowdownsFunc); } }
        public ICommand TodayOnlyCommand { get { return new DelegateCommand(this.TodayOnlyFunc); } }
        public ICommand CalculateCumulativeStatsCommand { get { return new DelegateCommand(this.CalculateStatsFunc); } }
        public ICommand ApplyFiltersCommand { get { return new DelegateCommand(this.ApplyFilters); } }
        public ICommand OptionChangedCommand { get { return new DelegateCommand(this.OptionChangedFunc); } }
    }
}
