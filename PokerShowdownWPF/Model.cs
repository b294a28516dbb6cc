using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Text.RegularExpressions;
using System.Data;
using System.Data.SqlServerCe;
using System.Diagnostics;
using System.Globalization;
using Npgsql;        // For PostgreSQL Access
using NpgsqlTypes;   // For PostgreSQL Access

namespace PokerShowdown_WPF
{
    /// <summary>
    /// Holds the card tables, the odds evaluator with its reusable result buffer, and running cache
    /// counters, so one instance carries state from every game it evaluates into the next.
    /// </summary>
    public class Model
    {
        private const bool READ_ODDS_FROM_FILE = true;

        /// <summary>
        /// Store for showdowns and hand histories, created in the constructor and used by the
        /// processing, extract, delete and lookup methods below.
        /// </summary>
        PS_DB_SQLCE2 ps_database;
        
        delegate void my_delegate(string msg);

        /// <summary>
        /// Set only by the Model(ViewModel) constructor; with the parameterless constructor it
        /// stays null, and ProcessHandHistoriesAsync then treats every parsed showdown as new.
        /// </summary>
        private ViewModel _vm;

        //game types
        const int TOURNAMENT = 0;
        const int RING = 1;

        //game rounds
        const int PREFLOP = 0;
        const int FLOP = 1;
        const int TURN = 2;
        const int RIVER = 3;

        const int STANDARD = 4;

        //supported sites
        const int POKERTRACKER_V2 = 0;
        const int POKERTRACKER_V3 = 1;

        /// <summary>
        /// Matches the 35 entries of m_confidenceLookup; CalculateCumulativeStats holds its floor
        /// and ceiling indices at this size minus one so the lookup stays inside the table.
        /// </summary>
        const int CONFIDENCE_TABLE_LOOKUP_SIZE = 35;

        //This is a totally arbitrary choice of maximum players, but it
        //should be sufficient
        const int MAX_PLAYERS = 10;
        const int MAX_CARDS_PER_SHOWDOWN = 25;
        const int BUFFER_SIZE = 80;
        const int CHARACTERS_PER_CARD = 3;
        const int NUMBER_CARDS_PER_GAME = 5;
        const int SQL_COMMAND_BUFFER_SIZE = 8192;

        public int dummy_var = 0;

        //These simply serve as my Unique ID from PokerStars and Full Tilt
        const int MY_PS_PLAYER_ID = 22;
        const int MY_FTP_PLAYER_ID = 128426;
        const int MY_UB_PLAYER_ID = 139618;

        //This is the expected ratio of pocket aces to the total number of random
        //pair of cards
        const float EXPECTED_PREMIUM_HAND_RATIO = 0.049773756f;

        //This is the expected variance from the expected win percentage
        //and the sqrt of the theoretical point estimate for the incidence
        //of pocket aces
        const float EXPECTED_PREMIUM_HAND_VARIANCE = 0.04729633f;

        //-------------------------------------------------------------
        const int NUMBER_OF_ACTIONS_PER_GAME = 5;
        const int NUMBER_CHARACTERS_IN_ID = 7;
        const int MAX_NUMBER_OF_PLAYER_IDS = 5;
        const int NUMBER_OF_SEATS_AT_TABLE = 10;
        const int TOTAL_STATS_INDEX = 4;
        const int MAX_REGEXP_MATCHES = 10;
        //-------------------------------------------------------------

        const int POKERSTARS = 100;
        const int FULLTILT = 300;

        /// <summary>
        /// The three luck-factor weights are equal, and LF4_WEIGHT is zero, so in
        /// CalculateCumulativeStats lf4 adds nothing to the weighted sum or to the total weight
        /// even when it is computed.
        /// </summary>
        const float LF1_WEIGHT = 33.333332f;
        const float LF2_WEIGHT = 33.333332f;
        const float LF3_WEIGHT = 33.333332f;
        const float LF4_WEIGHT = 0f;

        /// <summary>
        /// EvaluateBadBeat measures both odds weights from this 50 percent line: a suckout weight
        /// is 50 minus the winner's equity, a bad beat weight is the loser's equity minus 50, and
        /// each is raised to 1 when it falls below 1.
        /// </summary>
        const float BAD_BEAT_PERCENTAGE_LIMIT = 50f;

        /// <summary>
        /// Progress callback taking a percentage from 0 to 100; callers here run it on the UI
        /// thread through the dispatcher, and it is also handed to ps_database's storage calls.
        /// </summary>
        public Action<int> update_pb;

        /// <summary>
        /// Counted in EvaluatePlayerOdds: one hit when a heads-up spot is found in prob_lookup, one
        /// miss when the evaluator has to run. They are not reset anywhere in this class, so they
        /// keep growing over the Model's life.
        /// </summary>
        public int cache_hits;
        public int cache_misses;

        /// <summary>
        /// Any exception raised while building the database or reading the odds, including a
        /// missing odds file, is caught below and shown in a message box, so construction still
        /// completes with whatever prob_lookup holds by then.
        /// </summary>
        public Model()
        {
            try
            {
                // The lambda reads _vm when it is invoked, not when it is created, so the
                // assignment done later in the other constructor still takes effect.
                update_pb = x => { _vm.Progress = x; };

                // The database comes first, so that it is there even when the odds file can't
                // be read.
                ps_database = new PS_DB_SQLCE2();

                ReadOddsLookup();

            }
            catch (Exception e)
            {

                MessageBox.Show(String.Format("Exception: {0}\n", e.Message));
            }
        }

        public Model(ViewModel vm)
            : this()
        {
            // Runs after the parameterless constructor has built the database and read the odds;
            // nothing in that constructor reads _vm, so setting it afterwards changes nothing
            // there.
            _vm = vm;
        }

        private const string ERROR_NO_PT_DATABASE = "First a PT database must be added/processed\n";


        //Main data structure for holding all showdowns processed
        public Dictionary<string, Showdown> all_showdowns = new Dictionary<string, Showdown>();

        List<int> errors_game_ids = new List<int>();
        
        DataTable dt_player_odds_game_ids = new DataTable();
        
        /// <summary>
        /// Computes odds for hole-card strings that prob_lookup cannot answer; its results are
        /// written into m_PlayerOdds.
        /// </summary>
        PokerEvalWrapper.PokerEvalWrapper poker_eval = new PokerEvalWrapper.PokerEvalWrapper();

        /// <summary>
        /// Reused result buffer of 15 slots, filled by poker_eval and by the prob_lookup branches
        /// in EvaluatePlayerOdds. Slot i belongs to the i-th processable player in the order
        /// current_game.players is enumerated, and each fill is read back at once before the next
        /// call overwrites it.
        /// </summary>
        PokerEvalWrapper.PlayerOdds[] m_PlayerOdds = new PokerEvalWrapper.PlayerOdds[]
                {
                    new PokerEvalWrapper.PlayerOdds(),
                    new PokerEvalWrapper.PlayerOdds(),
                    new PokerEvalWrapper.PlayerOdds(),
                    new PokerEvalWrapper.PlayerOdds(),
                    new PokerEvalWrapper.PlayerOdds(),
                    new PokerEvalWrapper.PlayerOdds(),
                    new PokerEvalWrapper.PlayerOdds(),
                    new PokerEvalWrapper.PlayerOdds(),
                    new PokerEvalWrapper.PlayerOdds(),
                    new PokerEvalWrapper.PlayerOdds(),
                    new PokerEvalWrapper.PlayerOdds(),
                    new PokerEvalWrapper.PlayerOdds(),
                    new PokerEvalWrapper.PlayerOdds(),
                    new PokerEvalWrapper.PlayerOdds(),
                    new PokerEvalWrapper.PlayerOdds()
                };

        /// <summary>
        /// Heads-up odds loaded by ReadOddsLookup, keyed by the first comma field of each line.
        /// EvaluatePlayerOdds looks up two-player preflop spots here before falling back to
        /// poker_eval; keys must match exactly, including card order and single spaces as in 'Ah Kd
        /// Qs Qc'.
        /// </summary>
        Dictionary<string, ProbabilitiesHU> prob_lookup = new Dictionary<string, ProbabilitiesHU>();
        
        /// <summary>
        /// 35 entries read by CalculateCumulativeStats at the floor and ceiling of ten times a
        /// ratio; for example a ratio of 1.25 reads indices 12 and 13.
        /// </summary>
        readonly float[] m_confidenceLookup = {0.5f,
                                                 0.4602f,0.4207f,0.3821f,0.3446f,0.3085f,0.2743f,0.2420f,0.2199f,0.1841f,    //.10 - 1.0
                                                 0.1587f,0.1357f,0.1151f,0.0968f,0.0808f,0.0668f,0.0548f,0.0446f,0.0359f,    //1.1 - 2.0
                                                 0.0287f,0.0228f,0.0179f,0.0139f,0.0107f,0.0082f,0.0062f,0.0047f,0.0035f,    //2.1 - 3.0 
                                                 0.0026f,0.0019f,0.0013f,0.0010f,0.0007f,0.0005f,0.0003f     //3.1 - 3.7
            };

        /// <summary>
        /// Index 0 is a placeholder, and indices 1 to 52 run from deuces to aces with each rank in
        /// the suit order h, d, c, s, so a card sits at 4 * (rank - 2) + 1 plus its suit position:
        /// 2h is 1, Th is 33, As is 52.
        /// </summary>
        readonly string[] m_handLookup = {  "xx", "2h",   "2d",   "2c",   "2s",   "3h",   "3d",   "3c",   "3s",  "4h",   "4d",   "4c",   "4s",  "5h",   "5d",   "5c",   "5s",  "6h",   "6d",   "6c",   "6s",
                "7h",   "7d",   "7c",   "7s",   "8h",   "8d",   "8c",   "8s",   "9h",   "9d",   "9c",   "9s",   "Th",   "Td",   "Tc",   "Ts",  "Jh",   "Jd",   "Jc",   "Js",
                "Qh",   "Qd",   "Qc",   "Qs",   "Kh",   "Kd",   "Kc",   "Ks",   "Ah",   "Ad",   "Ac",   "As"  
        };

        Dictionary<string, List<double>> odds_lookup = new Dictionary<string, List<double>>();

        /// <summary>
        /// Card codes are a rank character followed by a suit character, ranked from 2 up to 14 for
        /// the ace. Every hand-category check indexes this map directly, so a non-empty card string
        /// not listed here throws KeyNotFoundException.
        /// </summary>
        readonly Dictionary<string, int> card_rank = new Dictionary<string, int>()
        {
            {"As", 14},   
            {"Ac", 14},   
            {"Ad", 14},   
            {"Ah", 14},   
            {"Ks", 13},   
            {"Kc", 13},   
            {"Kd", 13},   
            {"Kh", 13},   
            {"Qs", 12},   
            {"Qc", 12},   
            {"Qd", 12},   
            {"Qh", 12},   
            {"Js", 11},   
            {"Jc", 11},   
            {"Jd", 11},   
            {"Jh", 11},   
            {"Ts", 10},   
            {"Tc", 10},   
            {"Td", 10},   
            {"Th", 10},   
            {"9s", 9},   
            {"9c", 9},   
            {"9d", 9},   
            {"9h", 9},   
            {"8s", 8},   
            {"8c", 8},   
            {"8d", 8},   
            {"8h", 8},   
            {"7s", 7},   
            {"7c", 7},   
            {"7d", 7},   
            {"7h", 7},   
            {"6s", 6},   
            {"6c", 6},   
            {"6d", 6},   
            {"6h", 6},   
            {"5s", 5},   
            {"5c", 5},   
            {"5d", 5},   
            {"5h", 5},   
            {"4s", 4},   
            {"4c", 4},   
            {"4d", 4},   
            {"4h", 4},   
            {"3s", 3},   
            {"3c", 3},   
            {"3d", 3},   
            {"3h", 3},   
            {"2s", 2},   
            {"2c", 2},   
            {"2d", 2},   
            {"2h", 2}
        };  
        
        /// <summary>
        /// Suit numbers h 0, d 1, c 2, s 3; isFlush and isStraightFlush only compare these numbers
        /// for equality, so the particular values do not matter.
        /// </summary>
        readonly Dictionary<string, int> card_suit = new Dictionary<string, int>()
        {
            {"As", 3},   
            {"Ac", 2},   
            {"Ad", 1},   
            {"Ah", 0},   
            {"Ks", 3},   
            {"Kc", 2},   
            {"Kd", 1},   
            {"Kh", 0},   
            {"Qs", 3},   
            {"Qc", 2},   
            {"Qd", 1},   
            {"Qh", 0},   
            {"Js", 3},   
            {"Jc", 2},   
            {"Jd", 1},   
            {"Jh", 0},   
            {"Ts", 3},   
            {"Tc", 2},   
            {"Td", 1},   
            {"Th", 0},   
            {"9s", 3},   
            {"9c", 2},   
            {"9d", 1},   
            {"9h", 0},   
            {"8s", 3},   
            {"8c", 2},   
            {"8d", 1},  
            {"8h", 0},   
            {"7s", 3},   
            {"7c", 2},   
            {"7d", 1},   
            {"7h", 0},   
            {"6s", 3},   
            {"6c", 2},   
            {"6d", 1},   
            {"6h", 0},   
            {"5s", 3},   
            {"5c", 2},   
            {"5d", 1},   
            {"5h", 0},   
            {"4s", 3},   
            {"4c", 2},   
            {"4d", 1},   
            {"4h", 0},   
            {"3s", 3},   
            {"3c", 2},   
            {"3d", 1},   
            {"3h", 0},   
            {"2s", 3},   
            {"2c", 2},   
            {"2d", 1},   
            {"2h", 0}
        };

        /// <summary>
        /// Fills prob_lookup from OddsLookup7.txt, one record per line in the form
        /// key,wp1,eq1,wp2,eq2. Each line is handled in its own try so one bad line does not stop
        /// the read, while a file that cannot be opened throws out of the using block to the
        /// constructor's catch.
        /// </summary>
        private void ReadOddsLookup()
        {
            int i = 0;

            string path = Directory.GetCurrentDirectory() + ".\\OddsLookup7.txt";
            using (StreamReader lookup_reader = new StreamReader(path))
            {
                string line;
                while ((line = lookup_reader.ReadLine()) != null)
                {
                    try
                    {
                        // Fields past the fifth are ignored, and a line with fewer than five
                        // fields is skipped without any message.
                        string[] values = line.Split(',');

                        string key = values[0];

                        if (values.Length >= 5)
                        {
                            ProbabilitiesHU odds = new ProbabilitiesHU();
                            // The file's decimal separator is a dot, whatever the culture.
                            odds.ex_wp_p1 = Convert.ToSingle(values[1], CultureInfo.InvariantCulture);
                            odds.ex_eq_p1 = Convert.ToSingle(values[2], CultureInfo.InvariantCulture);
                            odds.ex_wp_p2 = Convert.ToSingle(values[3], CultureInfo.InvariantCulture);
                            odds.ex_eq_p2 = Convert.ToSingle(values[4], CultureInfo.InvariantCulture);

                            // The indexer overwrites, so when a key appears twice the later line
                            // wins.
                            prob_lookup[key] = odds;

                        }
                        // The counter only advances when no exception occurred, so the number
                        // shown for a bad line is how many earlier lines were read without error.
                        i++;
                    }
                    catch (Exception e)
                    {
                        // Each bad line raises its own message box and reading continues with the
                        // next line; the failed key is not added.
                        MessageBox.Show(String.Format("Exception: {0}\nCurrent line ({1}): {2}\n", e.Message, i, line));
                    }

                }
            }
        }
        
        /// <summary>
        /// Processes each enabled watch folder in turn and accumulates counts, timings and error
        /// messages into results. For each folder, files are parsed into Games, the Games are
        /// expanded into Showdowns and split into insert and update sets, and both sets and their
        /// Games are written to ps_database before the next folder starts. An error on one file is
        /// recorded and the loop moves on; an error outside the file loop ends the whole run.
        /// </summary>
        public void ProcessHandHistoriesAsync(List<WatchFolderInfo> directories,
                                                 ProcessingResults results)
        {

            Stopwatch sw = new Stopwatch();
           
            try
            {
                sw.Start();

                // Created once and reused for every file of every folder; each processor is given
                // this Model instance.
                HandHistoryProcessorPS pspc = new HandHistoryProcessorPS(this);
                HandHistoryProcessorACR acrpc = new HandHistoryProcessorACR(this);
                HandHistoryProcessorFTP ftppc = new HandHistoryProcessorFTP(this);


                foreach (WatchFolderInfo my_directory in directories)
                {


                    string message;

                    // A disabled folder is skipped entirely: no files are read, moved or stored.
                    if (true == my_directory.Enable)
                    {
                        // This first listing only feeds the count logged below and the divisor for
                        // the per-file progress percentage; the list is fetched again before
                        // processing.
                        List<string> fileEntries = my_directory.GetFiles();

                        //Used to provide a progress bar
                        int total_files = fileEntries.Count;

                        message = String.Format("Found {0} files in {1}\n", fileEntries.Count, my_directory.Path);
                        Logger.getInstance().Log(message);

                        string last_file_processed;
                        // Games from every file of this folder; they and the showdown maps are
                        // local, so each folder is matched and stored on its own.
                        List<Game> games_to_process = new List<Game>();
                        Dictionary<string, Showdown> all_showdowns_insert = new Dictionary<string, Showdown>();
                        Dictionary<string, Showdown> all_showdowns_update = new Dictionary<string, Showdown>();


                        string new_message = String.Format("Processing Directory: {0}\n", my_directory.Path);
                        Logger.getInstance().Log(new_message);

                        fileEntries = my_directory.GetFiles();
                        // With no files the parse loop is skipped, but the matching and storing
                        // steps below still run on empty collections.
                        if (fileEntries.Count > 0)
                        {
                            // The newest file by LastWriteTime in the whole folder is kept in
                            // place below, even when it is not in fileEntries. It is matched by
                            // file name.
                            last_file_processed = (
                                                    from f in
                                                        (
                                                            (new DirectoryInfo(my_directory.Path)).GetFiles()
                                                        )
                                                    orderby f.LastWriteTime
                                                    select f
                                                    ).ToList().Last().Name;


                            message = String.Format("Processing {0} files in {1}\n", fileEntries.Count, my_directory.Path);
                            Logger.getInstance().Log(message);

                            foreach (String file_to_process in fileEntries)
                            {
                                try
                                {
                                    // Files are moved to the processed subfolder by default; the
                                    // check below keeps the newest file and every file of a Rescan
                                    // folder where they are.
                                    bool delete_original_file = true;

                                    // The processed subfolder sits directly under the watch
                                    // folder, and the moved file keeps its name.
                                    string target_file_location = my_directory.Path + "\\" + "processed" + "\\" + Path.GetFileName(file_to_process);

                                    List<Game> this_pass = new List<Game>();
                                    new_message = String.Format("Processing File: {0}\n", file_to_process);
                                    Logger.getInstance().Log(new_message);

                                    // Processors are tried in a fixed order, and the first whose
                                    // isHandHistory accepts the file parses it, adding Games to
                                    // this_pass and updating results.
                                    if (pspc.isHandHistory(file_to_process))
                                    {
                                        pspc.processFile(file_to_process, this_pass, results);
                                    }
                                    else if (acrpc.isHandHistory(file_to_process))
                                    {
                                        acrpc.processFile(file_to_process, this_pass, results);
                                    }
                                    else if (ftppc.isHandHistory(file_to_process))
                                    {
                                        ftppc.processFile(file_to_process, this_pass, results);
                                    }
                                    else
                                    {
                                        new_message = String.Format("Not a hand history of a supported site\nFile: {0}", file_to_process);
                                        // Caught by the per-file handler below, so an unrecognised
                                        // file is logged and listed in results.exceptions, is not
                                        // counted as processed, and is not moved.
                                        throw (new Exception(new_message));
                                    }

                                    // Games are only added once the whole file has parsed without
                                    // throwing; if processFile throws, anything it put in
                                    // this_pass is dropped with it.
                                    games_to_process.AddRange(this_pass);

                                    results.number_files_processed++;

                                    if (Application.Current != null)
                                    {
                                        // Integer percentage of this folder's file count: 3 files
                                        // done out of 12 gives 300 / 12 = 25.
                                        Application.Current.Dispatcher.Invoke(update_pb,
                                                                                System.Windows.Threading.DispatcherPriority.Normal,
                                                                                ((results.number_files_processed) * 100) / total_files);

                                    }

                                    //Since we care about currency, we don't want to be processing 
                                    //the last file the sites have open for writing, so for PT
                                    //don't cleanup the last file in the directory unless
                                    //the rescan checkbox is checked
                                    if (Path.GetFileName(file_to_process) == last_file_processed ||
                                        my_directory.Rescan)
                                    {
                                        delete_original_file = false;
                                    }

                                    if (delete_original_file)
                                    {
                                        // File.Move throws when the destination already exists, so
                                        // an older copy with the same name in the processed folder
                                        // is deleted first and replaced.
                                        if (File.Exists(target_file_location))
                                        {
                                            File.Delete(target_file_location);
                                        }
                                        new_message = String.Format("Moving file {0} to processed folder\n", file_to_process);
                                        Logger.getInstance().Log(new_message);

                                        results.number_files_moved++;
                                        File.Move(file_to_process, target_file_location);
                                    }


                                }
                                catch (Exception e)
                                {
                                    // The message carries the file name and stack trace; it is
                                    // both logged and kept in results.exceptions for the caller.
                                    new_message = String.Format("Exception caught in Model::ProcessHandHistoriesAsync\nFile {0}\nException: {1}\nStack trace {2}\n\n",
                                                                    file_to_process, e.Message, e.StackTrace);
                                    Logger.getInstance().Log(new_message);
                                    results.exceptions.Add(new_message);
                                }
                            }
                               
                        }

                        //Significant number of showdowns can be discarded due to missing
                        //hole cards, so just because there are some game objects,
                        //we don't want to "continue"


                        Dictionary<string, Game> insert_handhistories = new Dictionary<string, Game>();
                        Dictionary<string, Game> update_handhistories = new Dictionary<string, Game>();
                        // Every processable player of every Game yields one Showdown, so a
                        // heads-up game with both hands shown gives two records.
                        foreach (Game current_game in games_to_process)
                        {
                            foreach (KeyValuePair<string, Player> player_entity in current_game.players)
                            {
                                Player this_player = player_entity.Value;
                                // processable is set by DetermineProcessablePlayers, so only
                                // players who reached showdown with two known hole cards produce a
                                // record.
                                if (!this_player.processable) continue;

                                Showdown new_showdown = new Showdown(current_game, this_player);



                                string key = new_showdown.GetKey();

                                //Match the incoming showdown with the showdowns in PSDB
                                if (null == _vm || !_vm.all_showdowns.ContainsKey(key))
                                {
                                    // The Game is keyed apart from the showdown, so a Game with
                                    // several new showdowns is stored once in
                                    // insert_handhistories; a repeated showdown key replaces the
                                    // earlier map entry but still adds to the counter.
                                    results.number_showdowns_to_be_added++;
                                    all_showdowns_insert[new_showdown.GetKey()] = new_showdown;
                                    insert_handhistories[current_game.GetKey()] = current_game;
                                }
                                else
                                {
                                    Showdown old_showdown = _vm.all_showdowns[key];

                                    //Need the id for updating SQL Server database
                                    new_showdown.id = old_showdown.id;
                                    
                                    // Showdown.Equals decides: only a record that differs from the
                                    // stored one is queued for update, and an identical one is
                                    // only counted as a duplicate.
                                    if (!new_showdown.Equals(old_showdown))
                                    {
                                        results.number_updates++;

                                        new_showdown.LastModified = DateTime.Now;
                                        all_showdowns_update[new_showdown.GetKey()] = new_showdown;
                                        update_handhistories[current_game.GetKey()] = current_game;

                                    }else
                                    {
                                        results.duplicate_games++;
                                    }
                                }
                            }

                        }//foreach game

                        // Resets the bar to 0 before the storage calls, which receive update_pb as
                        // well.
                        if (Application.Current != null)
                        {
                            Application.Current.Dispatcher.Invoke(update_pb,
                                                                    System.Windows.Threading.DispatcherPriority.Normal,
                                                                    0);

                        }

                        

                        // More than 5000 new showdowns in one folder stops the run: a message box
                        // gives the count and the method returns at once. Nothing from this folder
                        // is stored, later folders are not processed, and the timing fields in
                        // results are left unset, although the files already handled have been
                        // moved.
                        if (all_showdowns_insert.Count > 5000)
                        {
                            MessageBox.Show(String.Format("The free version is limited to {0} showdowns.  This run attempted to insert {1} showdowns.  The full version can be found at fullversion.example", 
                                                            5000, 
                                                            all_showdowns_insert.Count));
                            
                            return;
                        }

                        // Showdowns are written first, and the returned count is added to
                        // number_inserts. The update map goes in the same call, carrying the ids
                        // copied from the stored showdowns above.
                        results.number_inserts += ps_database.StoreShowdowns(all_showdowns_insert, all_showdowns_update, results.exceptions, update_pb);

                        if (Application.Current != null)
                        {
                            Application.Current.Dispatcher.Invoke(update_pb,
                                                                    System.Windows.Threading.DispatcherPriority.Normal,
                                                                    0);

                        }

                        // Only games that produced a new or changed showdown are passed; a game
                        // whose showdowns were all duplicates is not written again.
                        ps_database.StoreHandHistories(insert_handhistories, update_handhistories, results.exceptions, update_pb);


                        if (Application.Current != null)
                        {
                            Application.Current.Dispatcher.Invoke(update_pb,
                                                                    System.Windows.Threading.DispatcherPriority.Normal,
                                                                    0);

                        }
                    }


                }//foreach directory

                if (Application.Current != null)
                {
                    Application.Current.Dispatcher.Invoke(update_pb,
                                                            System.Windows.Threading.DispatcherPriority.Normal,
                                                            0);

                }

                // The stopwatch spans all folders, so the timing and rate cover the whole run.
                sw.Stop();

                TimeSpan ts = sw.Elapsed;
                results.processing_time = ts;
                // total_number_games is not set in this method; the rate uses whatever value
                // results already carries.
                results.games_per_second = (float)(results.total_number_games / ts.TotalSeconds);
                results.cache_hits = cache_hits;
                results.cache_misses = cache_misses;
                // These are the Model's own counters, not reset here, so the percentage covers
                // every EvaluatePlayerOdds call since construction.
                results.cache_hit_percentage = cache_hits * 100f / (cache_hits + cache_misses);

            }
            catch (Exception e)
            {

                // Failures outside the per-file handler, such as listing a folder or storing
                // records, end the run and are only logged, not added to results.exceptions.
                string message = String.Format("Exception: {0}\n", e.Message);
                Logger.getInstance().Log(message);
            }
        }//ProcessHandHistories


        

        /// <summary>
        /// Reads every game id from the database described by db_info and writes each game's hand
        /// history text to its own file in path, reporting progress and timing in results.
        /// </summary>
        public void ExtractHandHistories(DBInfo db_info, string path, ProcessingResults results)
        {
            Stopwatch sw = new Stopwatch();
            string str_val;

            try
            {

                sw.Start();

                List<GameID> game_ids = new List<GameID>();
                // The database object is disposed when the loop ends or when an exception leaves
                // it.
                using (PT_DB pt_database = new PT_DB(db_info.DBName, db_info.DBUserName, db_info.DBPassword))
                {
                    //The curent _game_id is the earliest possible game_id
                    game_ids = pt_database.LookupAllGameIDs();
                    // Also the divisor for the progress percentage below.
                    results.total_number_games = game_ids.Count;

                    str_val = String.Format("Found {0} hand histories to extract\nExtracting...\n", results.total_number_games);
                    Logger.getInstance().Log(str_val);

                    foreach (GameID gID in game_ids)
                    {
                        // Files are numbered by number_games_processed, so with a fresh results
                        // object the first is HandHistory_0.txt; StreamWriter overwrites any
                        // existing file of that name.
                        string file_name = path + "\\" + "HandHistory_" + results.number_games_processed.ToString() + ".txt";
                        string hh = pt_database.GetHHForGame(gID);

                        using (StreamWriter sw_file = new StreamWriter(file_name))
                        {
                            sw_file.Write(hh);
                        }

                        results.number_games_processed++;

                        // Unlike ProcessHandHistoriesAsync this calls Application.Current without
                        // a null check, so it needs a running WPF application; otherwise the
                        // exception is caught below and extraction stops.
                        Application.Current.Dispatcher.Invoke(update_pb,
                                                                System.Windows.Threading.DispatcherPriority.Normal,
                                                                (results.number_games_processed * 100) / results.total_number_games);
                    }
                }

                Application.Current.Dispatcher.Invoke(update_pb,
                                                        System.Windows.Threading.DispatcherPriority.Normal,
                                                        0);

                sw.Stop();

                TimeSpan ts = sw.Elapsed;
                results.processing_time = ts;
                results.games_per_second = (float)results.total_number_games / ((ts.Minutes * 60) + ts.Seconds);
                results.cache_hits = cache_hits;
                results.cache_misses = cache_misses;
                results.cache_hit_percentage = cache_hits * 100f / (cache_hits + cache_misses);

                str_val = String.Format("Processing Results:\n{0}", results.ToString());
                Logger.getInstance().Log(str_val);

            }
            catch (Exception e)
            {

                string message = String.Format("Exception: {0}\n", e.Message);
                Logger.getInstance().Log(message);
            }
        }//ExtractHandHistories


        /// <summary>
        /// Writes the stored hand histories of one player's showdowns back out as numbered text
        /// files, leaving out the annotation lines that the Evaluate methods add.
        /// </summary>
        public void ExtractPSHandHistories(string path, ProcessingResults results)
        {
            Stopwatch sw = new Stopwatch();

            try
            {

                sw.Start();


                List<long> showdown_ids = new List<long>();
                List<string> exceptions2 = new List<string>();
                // Matches whole lines beginning with ###, which is how EvaluateCall, EvaluateBet,
                // EvaluateRaise and EvaluateRIBH mark their annotation lines; only lines that do
                // not match are copied.
                Regex r1 = new Regex(@"^###.*$");

                string enhance_me = "SamplePlayer";

                showdown_ids = ps_database.LookupAllShowdownIDs(enhance_me, exceptions2);


                results.total_number_games = showdown_ids.Count;

                string str_val = String.Format("Found {0} hand histories to extract\nExtracting...\n", results.total_number_games);
                Logger.getInstance().Log(str_val);

                foreach (long sID in showdown_ids)
                {
                    string file_name = path + "\\" + "HandHistory_" + results.number_games_processed.ToString() + ".txt";

                    string hh = ps_database.GetHandHistory(sID);
                    StringBuilder sb = new StringBuilder();

                    // ReadLine splits on \r, \n or \r\n, and AppendLine writes each kept line with
                    // Environment.NewLine, so the exported file's line endings are normalised.
                    using (StringReader lookup_reader = new   StringReader(hh))
                    {
                        string line;
                        while ((line = lookup_reader.ReadLine()) != null)
                        {
                            MatchCollection ms = r1.Matches(line);
                            if (ms.Count == 0)
                            {
                                sb.AppendLine(line);
                            }
                        }
                    }

                    

                    using (StreamWriter sw_file = new StreamWriter(file_name))
                    {
                        sw_file.Write(sb.ToString());
                    }

                    results.number_games_processed++;

                    Application.Current.Dispatcher.Invoke(update_pb,
                                                            System.Windows.Threading.DispatcherPriority.Normal,
                                                            (results.number_games_processed * 100) / results.total_number_games);
                }



                Application.Current.Dispatcher.Invoke(update_pb,
                                                        System.Windows.Threading.DispatcherPriority.Normal,
                                                        0);

                sw.Stop();

                TimeSpan ts = sw.Elapsed;
                results.processing_time = ts;
                results.games_per_second = (float)results.total_number_games / ((ts.Minutes * 60) + ts.Seconds);
                results.cache_hits = cache_hits;
                results.cache_misses = cache_misses;
                results.cache_hit_percentage = cache_hits * 100f / (cache_hits + cache_misses);

                str_val = String.Format("Processing Results:\n{0}", results.ToString());
                Logger.getInstance().Log(str_val);

            }
            catch (Exception e)
            {

                string message = String.Format("Exception: {0}\n", e.Message);
                Logger.getInstance().Log(message);
            }
        }//ExtractPSHandHistories

        /// <summary>
        /// Deletes showdowns first and then hand histories through ps_database; an exception from
        /// the first call skips the second.
        /// </summary>
        public void DeletePSDatabaseData()
        {
            List<string> exceptions2 = new List<string>();

            //Fast Game Deletion:
            try
            {
                ps_database.DeleteShowdowns(exceptions2);
                ps_database.DeleteHandHistories(exceptions2);

                string message = String.Format("All PS data deleted\n");
                Logger.getInstance().Log(message);
            }
            catch (Exception e)
            {
                string message = String.Format("Exception: {0}\n", e.Message);
                Logger.getInstance().Log(message);
            }
        }


        /// <summary>
        /// Moves a call from the player's stack into every live player's available_pot. A call of
        /// at least the stack is cut to the stack and marks the player all-in; otherwise the amount
        /// may not exceed bet_to_be_called. Example: owing 4 with a stack of 20, a call of 6
        /// throws; with a stack of 5, a call of 8 becomes 5 and the player is all-in.
        /// </summary>
        public void ProcessCall(Game current_game, float call_amount, Player current_player)
        {
            if (call_amount >= current_player._chip_count)
            {
                call_amount = current_player._chip_count;
                current_player.allin = 1;
            }

            // The clamp above must come first: after it, a short all-in equals the stack and
            // passes this check.
            if(call_amount > current_player.bet_to_be_called && 
                call_amount != current_player._chip_count)
            {
                throw new Exception("Call amount inconsistent");
            }

            // Rounded to cents so results such as 5.30 - 1.10 land on 4.20 and the zero test below
            // can match after repeated float subtractions.
            current_player._chip_count = (float)Math.Round(current_player._chip_count - call_amount, 2);
            // After a short all-in the remainder stays recorded: owing 8 and calling 5 leaves 3.
            current_player.bet_to_be_called -= call_amount;

            if (current_player._chip_count == 0)
            {
                current_player.allin = 1;
            }

            // available_pot is kept per player, and only non-folded players' copies grow, so a
            // folded player keeps the pot as it stood when they folded.
            foreach (KeyValuePair<string, Player> player_entity in current_game.players)
            {
                Player this_player = player_entity.Value;
                if (this_player.folded != 1)
                {
                    this_player.available_pot += call_amount;
                }
            }
        }//ProcessCall

        /// <summary>
        /// Takes a bet or raise out of the bettor's stack, adds it to every live player's
        /// available_pot and bet_to_be_called, and clears the bettor's own bet_to_be_called.
        /// Example: with A, B and C live and owing nothing, A betting 4 leaves B and C owing 4 and
        /// A owing 0.
        /// </summary>
        public void ProcessBet(Game current_game, float bet_amount, Player current_player)
        {
            current_player._chip_count = (float)Math.Round(current_player._chip_count - bet_amount, 2);

            if (current_player._chip_count == 0)
            {
                current_player.allin = 1;
            }
           
            foreach (KeyValuePair<string, Player> player_entity
                in current_game.players)
            {
                Player this_player = player_entity.Value;

                if (this_player.folded != 1)
                {
                    this_player.available_pot += bet_amount;

                    // Players are matched by name, not by object reference.
                    if (this_player._player_name != current_player._player_name)
                    {
                        this_player.bet_to_be_called += bet_amount;
                    }
                    else
                    {
                        this_player.bet_to_be_called = 0;
                    }
                }
            }
        }//ProcessBet

        //Each round is evaluated for a favorite, so that expected bets are
        //calculated on round by round basis
        private void DetermineRoundFavorite(Game current_game, GameRound round)
        {
            // Scans processable players for the highest equity in this round and keeps every
            // player at that value, so an exact tie flags each tied player as favorite. The flag
            // is only ever set here, never cleared, and rounds[(int)round] must already exist for
            // each processable player.
            List<Player> favs = new List<Player>();
            float favorites_equity = 0f;
            foreach (KeyValuePair<string, Player> player_entity
                in current_game.players)
            {
                Player this_player = player_entity.Value;
                if (this_player.processable)
                {
                    if (this_player.rounds[(int) round]._expected_equity == favorites_equity)
                    {
                        favs.Add(this_player);
                    }
                    else if (this_player.rounds[(int) round]._expected_equity > favorites_equity)
                    {
                        favorites_equity = this_player.rounds[(int) round]._expected_equity;
                        favs.Clear();
                        favs.Add(this_player);
                    }
                }
            }

            foreach (Player fav in favs)
            {
                if (fav.processable)
                {
                    fav.rounds[(int) round].favorite = 1;
                }
            }
        }//DetermineFavorite

        /// <summary>
        /// Counts players with went_to_showdown set, whether or not they are processable;
        /// CountPlayersInHand sets that flag on the river.
        /// </summary>
        public int CountNumberAtShowdown(Game current_game)
        {
            int count = 0;

            foreach (KeyValuePair<string, Player> player_entity
                in current_game.players)
            {
                Player this_player = player_entity.Value;
                if (this_player.went_to_showdown)
                {
                    count++;
                }
            }

            return count;
        }

        /// <summary>
        /// Counts players flagged mucked_cards, without regard to their processable flag.
        /// </summary>
        public int CountNumberMucked(Game current_game)
        {
            int count = 0;

            foreach (KeyValuePair<string, Player> player_entity
                in current_game.players)
            {
                Player this_player = player_entity.Value;
                if (this_player.mucked_cards)
                {
                    count++;
                }
            }

            return count;
        }

        /// <summary>
        /// A player counts when amount_collected is non-zero, so in a split pot each player who got
        /// a share is counted.
        /// </summary>
        public int CountNumberWinners(Game current_game)
        {
            int count = 0;

            foreach (KeyValuePair<string, Player> player_entity
                in current_game.players)
            {
                Player this_player = player_entity.Value;
                if (this_player.amount_collected != 0)
                {
                    count++;
                }
            }

            return count;
        }



        /// <summary>
        /// True only for a showdown game with at least two processable players, which is the
        /// minimum EvaluatePlayerOdds accepts before it throws.
        /// </summary>
        public bool DetermineIfProcessableShowdown(Game current_game)
        {
            bool result = false;

            if (current_game.isshowdown &&
                current_game.number_processable_players >= 2)
            {
                result = true;
            }

            return result;
        }

        /// <summary>
        /// Marks players who reached showdown holding two non-empty hole cards. Nothing here sets
        /// processable back to false, and it relies on went_to_showdown, which CountPlayersInHand
        /// sets for every non-folded player when it runs on the river.
        /// </summary>
        public void DetermineProcessablePlayers(Game current_game)
        {
            foreach (KeyValuePair<string, Player> player_entity
                in current_game.players)
            {
                Player this_player = player_entity.Value;

                if (this_player.went_to_showdown && this_player.hole_cards.Count == 2 &&
                    !System.String.IsNullOrEmpty(this_player.hole_cards[0]) && 
                    !System.String.IsNullOrEmpty(this_player.hole_cards[1]))
                {
                    this_player.processable = true;
                }

            }
        }


        //This "finds the bad beat" for a given showdown
        /// <summary>
        /// The bad beat favorite is the player with the highest rounds[(int)round]._expected_equity
        /// </summary>
        /// <param name="current_game"></param>
        /// <param name="round"></param>
        /// <returns></returns>
        private Player DetermineBadBeatFavorite(Game current_game, GameRound round)
        {
            // Same scan as DetermineRoundFavorite but over current_game.bad_beat_players,
            // returning the single player with the highest equity this round; an exact tie for the
            // top throws.
            List<Player> favs = new List<Player>();
            float favorites_equity = 0f;

            foreach (Player this_player in current_game.bad_beat_players)
            {
                if (this_player.processable)
                {
                    if (this_player.rounds[(int)round]._expected_equity ==
                        favorites_equity)
                    {
                        favs.Add(this_player);
                    }
                    else if (this_player.rounds[(int)round]._expected_equity >
                        favorites_equity)
                    {
                        favorites_equity = this_player.rounds[(int)round]._expected_equity;
                        favs.Clear();
                        favs.Add(this_player);
                    }
                }
            }

            if (favs.Count > 1)
            {
                throw new Exception("More than 1 favorite found");
            }

            return favs[0];
        }//DetermineFavorite

        /// <summary>
        /// Judges the current round for each processable player. A player whose action this round
        /// was good and who has no bad action recorded is paired with every other processable
        /// player whose action this round was bad: both get opportunity flags, and if that opponent
        /// collected chips, the good player joins bad_beat_players and the opponent is marked as
        /// the suckout with its weights. Once candidates exist, exactly one of them ends up marked
        /// as the bad beat with its weights.
        /// </summary>
        public void EvaluateBadBeat(Game current_game)
        {
            foreach (KeyValuePair<string, Player> player_entity
                in current_game.players)
            {
                Player this_player = player_entity.Value;

                if (this_player.processable)
                {
                    // These flags sit on the player rather than on the round, so a value set while
                    // judging an earlier round is still seen when a later round is judged, unless
                    // something else resets it.
                    if (this_player.rounds[(int)current_game.round].good_bet == 1)
                    {
                        this_player.cannot_be_suckout_flag = 1;
                    }
                    if (this_player.rounds[(int)current_game.round].bad_bet == 1)
                    {
                        this_player.cannot_be_bad_beat_flag = 1;
                    }
                    // cannot_be_bad_beat_flag was just set if this round's action was bad, so a
                    // player with both good_bet and bad_bet in this round is left out as well.
                    if (this_player.rounds[(int)current_game.round].good_bet == 1 &&
                         this_player.cannot_be_bad_beat_flag == 0)
                    {

                        foreach (KeyValuePair<string, Player> player_entity2
                            in current_game.players)
                        {
                            Player potential_suckee = player_entity2.Value;

                            if (potential_suckee.processable &&
                                potential_suckee._player_name != this_player._player_name &&
                                potential_suckee.rounds[(int)current_game.round].bad_bet == 1)
                            {
                                //Flag the player for bad beat
                                this_player.bad_beat_opportunity_flag = 1;
                                potential_suckee.suckout_opportunity_flag = 1;
                                // The opponent only counts as having sucked out when
                                // amount_collected is non-zero, that is when it took at least part
                                // of the pot.
                                if (potential_suckee.amount_collected != 0)
                                {
                                    if (!current_game.bad_beat_players.Contains(this_player))
                                    {
                                        current_game.bad_beat_players.Add(this_player);
                                    }

                                    //the suckout player suckedout to win
                                    potential_suckee.suckout_flag = 1;


                                    //Record the playername of the bad beat player for the game
                                    current_game.suckout_playername = potential_suckee._player_name;

                                    //Derive the weojght of the bad beat
                                    potential_suckee.expected_equity = potential_suckee.rounds[(int)current_game.round]._expected_equity;
                                    potential_suckee.opponent_expected_equity = 100 - potential_suckee.rounds[(int)current_game.round]._expected_equity;
                                    // Example: a winner at 20 percent equity gives 50 - 20 = 30,
                                    // while one at 60 percent would give -10 and is raised to 1.
                                    // With available_pot 30 and amt_bb 2, the chips weight is 15
                                    // and the factor is 30 * 15 = 450.
                                    potential_suckee.suckout_odds_weight = BAD_BEAT_PERCENTAGE_LIMIT - potential_suckee.expected_equity;
                                    if (potential_suckee.suckout_odds_weight < 1) potential_suckee.suckout_odds_weight = 1;

                                    potential_suckee.suckout_chips_weight = potential_suckee.available_pot / current_game.amt_bb;

                                    potential_suckee.suckout_factor = potential_suckee.suckout_odds_weight * 
                                        potential_suckee.suckout_chips_weight;
                                }

                            }
                        }

                        //Can be more than 2 all in players, 
                        //but only 1 that wins the pot and one that 
                        //suckout

                        if (current_game.bad_beat_players.Count == 1)
                        {
                            // A single candidate gets the flag directly. This block sits inside
                            // the per-player loop, so it runs again for each later good-action
                            // player and recomputes the same fields from the same inputs.
                            Player bad_beat_player = current_game.bad_beat_players[0];

                            bad_beat_player.bad_beat_flag = 1;


                            //Derive the weight of the bad beat
                            bad_beat_player.expected_equity = bad_beat_player.rounds[(int)current_game.round]._expected_equity;
                            bad_beat_player.opponent_expected_equity = 100 - bad_beat_player.rounds[(int)current_game.round]._expected_equity;
                            // Mirror of the suckout weight: 80 percent equity gives 80 - 50 = 30,
                            // and anything up to 51 percent ends at 1. With available_pot 40 and
                            // amt_bb 2 the factor is 30 * 20 = 600.
                            bad_beat_player.bad_beat_odds_weight = bad_beat_player.expected_equity - BAD_BEAT_PERCENTAGE_LIMIT;
                            if (bad_beat_player.bad_beat_odds_weight < 1) bad_beat_player.bad_beat_odds_weight = 1;
                            bad_beat_player.bad_beat_chips_weight = bad_beat_player.available_pot / current_game.amt_bb;

                            bad_beat_player.bad_beat_factor = bad_beat_player.bad_beat_odds_weight * 
                                bad_beat_player.bad_beat_chips_weight;

                            //Record the playername of the bad beat player for the game
                            current_game.bad_beat_playername = bad_beat_player._player_name;

                        }else if(current_game.bad_beat_players.Count > 1)
                        {
                            // With several candidates, the one with the highest equity this round
                            // keeps the bad beat, an exact tie throws out of this method, and
                            // every other candidate has its flag, weights and the opportunity flag
                            // set above reset to 0.
                            Player favorite_bad_beat = DetermineBadBeatFavorite(current_game, current_game.round);

                            foreach (Player bad_beat_player in current_game.bad_beat_players)
                            {
                                if (bad_beat_player._player_name == favorite_bad_beat._player_name)
                                {
                                    bad_beat_player.bad_beat_flag = 1;

                                    current_game.bad_beat_playername = bad_beat_player._player_name;

                                    //Derive the weight of the bad beat
                                    bad_beat_player.expected_equity = bad_beat_player.rounds[(int)current_game.round]._expected_equity;
                                    bad_beat_player.opponent_expected_equity = 100 - bad_beat_player.rounds[(int)current_game.round]._expected_equity;
                                    bad_beat_player.bad_beat_odds_weight = bad_beat_player.expected_equity - BAD_BEAT_PERCENTAGE_LIMIT;
                                    if (bad_beat_player.bad_beat_odds_weight < 1) bad_beat_player.bad_beat_odds_weight = 1;
                                    bad_beat_player.bad_beat_chips_weight = bad_beat_player.available_pot / current_game.amt_bb;

                                    bad_beat_player.bad_beat_factor = bad_beat_player.bad_beat_odds_weight * 
                                        bad_beat_player.bad_beat_chips_weight;
                                }else
                                {
                                    bad_beat_player.bad_beat_flag = 0;
                                    bad_beat_player.bad_beat_opportunity_flag = 0;
                                    bad_beat_player.expected_equity = 0;
                                    bad_beat_player.opponent_expected_equity = 0;
                                    bad_beat_player.bad_beat_odds_weight = 0;
                                    bad_beat_player.bad_beat_chips_weight = 0;
                                    bad_beat_player.bad_beat_factor = 0;
                                }
                            }
                        }
                    }


                }
            }
        }

        /// <summary>
        /// True when exactly two non-empty hole cards share a rank, for example 7h 7s. The count
        /// and emptiness tests come before the card_rank lookups, so a missing or empty card
        /// returns false instead of throwing.
        /// </summary>
        public bool isPocketPair(List<string> hole_cards)
        {
            bool result = false;

            if (hole_cards.Count == 2 &&
                !System.String.IsNullOrEmpty(hole_cards[0]) && 
                !System.String.IsNullOrEmpty(hole_cards[1]) && 
                card_rank[hole_cards[0]] ==
                card_rank[hole_cards[1]])
            {
                result = true;
            }

            return result;
        }

        //AA, KK, or QQ
        public bool isBigPocketPair(List<string> hole_cards)
        {
            bool result = false;

            // Only the first card is compared with 12 because the pair test has already made both
            // ranks equal; jacks (11) fail.
            if (hole_cards.Count == 2 && 
                !System.String.IsNullOrEmpty(hole_cards[0]) && 
                !System.String.IsNullOrEmpty(hole_cards[1]) && 
                isPocketPair(hole_cards) &&
                card_rank[hole_cards[0]] >= 12)
            {
                result = true;
            }

            return result;
        }

        /// <summary>
        /// Counts the cards of each rank among the hole cards and the board, skipping empty
        /// strings, and is true only when exactly one rank occurs exactly twice. Examples: Ah Kd
        /// with As 7c 2d is true; Ah Kd with As Kc 2d has two pairs and is false; 9h 9d with 9s
        /// gives a count of 3 and is false. The pair may come entirely from the board.
        /// </summary>
        public bool isPair(List<string> hole_cards, List<string> board)
        {
            bool result = false;
            int pairs = 0;
            Dictionary<int, int> ranks = new Dictionary<int, int>();
            foreach (string card in hole_cards)
            {
                if (!System.String.IsNullOrEmpty(card))
                {
                    if (ranks.ContainsKey(card_rank[card]))
                    {
                        ranks[card_rank[card]]++;
                    }
                    else
                    {
                        ranks[card_rank[card]] = 1;
                    }
                }
            }

            foreach (string card in board)
            {
                if (!System.String.IsNullOrEmpty(card))
                {
                    if (ranks.ContainsKey(card_rank[card]))
                    {
                        ranks[card_rank[card]]++;
                    }
                    else
                    {
                        ranks[card_rank[card]] = 1;
                    }
                }
            }

            foreach (KeyValuePair<int, int> entry in ranks)
            {
                if (entry.Value == 2)
                    pairs++;
            }

            if (pairs == 1)
            {
                result = true;
            }

            return result;
        }

        /// <summary>
        /// True when isPair holds and one hole card's rank equals the highest board rank. Example:
        /// Kh 7d on Ks 9c 2d gives a maximum of 13, which Kh matches. With fewer than three board
        /// entries the maximum stays 0, which no rank equals, so preflop the result is false.
        /// </summary>
        public bool isTopPair(List<string> hole_cards, List<string> board)
        {
            bool result = false;
            int max = 0;

            if (isPair(hole_cards, board))
            {
                if (board.Count >= 3)
                {
                    List<int> ranks = new List<int>();
                    foreach (string card in board)
                    {
                        if (!System.String.IsNullOrEmpty(card))
                        {
                            ranks.Add(card_rank[card]);
                        }
                    }

                    max = ranks.Max();
                }

                //If either of the hole cards is the highest card on the board and
                //not an over pair then its top pair
                if (hole_cards.Count == 2 &&
                    !System.String.IsNullOrEmpty(hole_cards[0]) && 
                    !System.String.IsNullOrEmpty(hole_cards[1]))
                {
                    // A pocket pair above every board card fails here, because neither card equals
                    // the board's highest rank; isOverPair covers that case.
                    if (card_rank[hole_cards[0]] == max ||
                        card_rank[hole_cards[1]] == max)
                    {
                        result = true;
                    }
                }

            }


            return result;
        }


        /// <summary>
        /// True for a pocket pair ranked above every board card once the board has at least three
        /// entries. Example: Qh Qd on Jc 8s 3h gives 12 &gt; 11, true; on Kc 8s 3h it is false.
        /// </summary>
        public bool isOverPair(List<string> hole_cards, List<string> board)
        {
            bool result = false;
            int max = 0;

            if (isPocketPair(hole_cards))
            {
                if (board.Count >= 3)
                {
                    List<int> ranks = new List<int>();

                    foreach (string card in board)
                    {
                        if (!System.String.IsNullOrEmpty(card))
                        {
                            ranks.Add(card_rank[card]);
                        }
                    }

                    max = ranks.Max();

                    //If either of the hole cards is higher than all the
                    //cards on the board, then it is an overpair
                    if (hole_cards.Count == 2 &&
                        !System.String.IsNullOrEmpty(hole_cards[0]) && 
                        !System.String.IsNullOrEmpty(hole_cards[1]) && 
                        card_rank[hole_cards[0]] > max)
                    {
                        result = true;
                    }
                }
            }


            return result;
        }

        /// <summary>
        /// Counts ranks occurring exactly twice over the hole cards and board; a rank seen three or
        /// four times is not counted. Example: Ah Kd on As Kc 2d has aces and kings twice each,
        /// true.
        /// </summary>
        public bool isTwoPair(List<string> hole_cards, List<string> board)
        {
            bool result = false;
            int pairs = 0;
            Dictionary<int, int> ranks = new Dictionary<int, int>();

            //Aggregate ranks of all cards
            foreach (string card in hole_cards)
            {
                if (!System.String.IsNullOrEmpty(card))
                {
                    if (ranks.ContainsKey(card_rank[card]))
                    {
                        ranks[card_rank[card]]++;
                    }
                    else
                    {
                        ranks[card_rank[card]] = 1;
                    }
                }
            }

            foreach (string card in board)
            {
                if (!System.String.IsNullOrEmpty(card))
                {
                    if (ranks.ContainsKey(card_rank[card]))
                    {
                        ranks[card_rank[card]]++;
                    }
                    else
                    {
                        ranks[card_rank[card]] = 1;
                    }
                }
            }

            //Simple check for any pairs on the board in total
            //since the hole cards have been checked as a pair
            foreach (KeyValuePair<int, int> entry in ranks)
            {
                if (entry.Value == 2)
                    pairs++;
            }
            // Two or more ranks held twice; three pairs on the river play as two pair.
            if (pairs >= 2)
            {
                result = true;
            }

            return result;
        }


        /// <summary>
        /// True when some rank occurs exactly three times among the hole cards and board, whether
        /// from a pocket pair or from the board alone; four of a rank does not count. Example: 8h
        /// 8d on 8c Ks 2d, true.
        /// </summary>
        public bool isSet(List<string> hole_cards, List<string> board)
        {
            bool result = false;
            Dictionary<int, int> ranks = new Dictionary<int, int>();

            //Aggregate ranks of all cards
            foreach (string card in hole_cards)
            {
                if (!System.String.IsNullOrEmpty(card))
                {
                    if (ranks.ContainsKey(card_rank[card]))
                    {
                        ranks[card_rank[card]]++;
                    }
                    else
                    {
                        ranks[card_rank[card]] = 1;
                    }
                }
            }

            foreach (string card in board)
            {
                if (!System.String.IsNullOrEmpty(card))
                {
                    if (ranks.ContainsKey(card_rank[card]))
                    {
                        ranks[card_rank[card]]++;
                    }
                    else
                    {
                        ranks[card_rank[card]] = 1;
                    }
                }
            }

            foreach (KeyValuePair<int, int> entry in ranks)
            {
                if (entry.Value == 3)
                {
                    result = true;
                }
            }


            return result;
        }

        /// <summary>
        /// Sorts all ranks, adding each ace a second time as 1 so that A-2-3-4-5 can be found, then
        /// measures the longest run of consecutive distinct ranks; a run of five or more is a
        /// straight.
        /// </summary>
        public bool isStraight(List<string> hole_cards, List<string> board)
        {
            bool result = false;
            List<int> ranks = new List<int>();
            int current = 0;
            int max_straight = 0;



            foreach (string card in hole_cards)
            {
                if (!System.String.IsNullOrEmpty(card))
                {
                    ranks.Add(card_rank[card]);
                    if (card_rank[card] == 14)
                    {
                        ranks.Add(1);
                    }
                }
            }
            foreach (string card in board)
            {
                if (!System.String.IsNullOrEmpty(card))
                {
                    ranks.Add(card_rank[card]);
                    if (card_rank[card] == 14)
                    {
                        ranks.Add(1);
                    }
                }
            }

            ranks.Sort();

            // Fewer than five rank entries cannot hold five consecutive ranks, so the scan is
            // skipped; an ace counts twice towards this total.
            if (ranks.Count >= 5)
            {
                int last = ranks[0];
                current++;

                for (int i = 1; i < ranks.Count; i++)
                {
                    // A repeated rank neither extends nor breaks the run, so 5 6 6 7 8 9 still
                    // counts 5 to 9 as five, while a gap restarts the run at 1. Example with an
                    // ace: A 2 3 4 5 gives entries 1 2 3 4 5 14, and the run from 1 to 5 reaches
                    // five.
                    if (ranks[i] - last == 1)
                    {
                        current++;
                        if (current > max_straight)
                        {
                            max_straight = current;
                        }
                    }
                    else if (ranks[i] != last)
                    {
                        current = 1;
                    }

                    last = ranks[i];

                }
                if (max_straight >= 5)
                {
                    result = true;
                }
            }



            return result;
        }

        /// <summary>
        /// Counts cards per suit number from card_suit, skipping empty strings; five or more of one
        /// suit is a flush.
        /// </summary>
        public bool isFlush(List<string> hole_cards, List<string> board)
        {
            bool result = false;
            Dictionary<int, int> suits = new Dictionary<int, int>();

            //Aggregate ranks of all cards
            foreach (string card in hole_cards)
            {
                if (!System.String.IsNullOrEmpty(card))
                {
                    if (suits.ContainsKey(card_suit[card]))
                    {
                        suits[card_suit[card]]++;
                    }
                    else
                    {
                        suits[card_suit[card]] = 1;
                    }
                }
            }

            foreach (string card in board)
            {
                if (!System.String.IsNullOrEmpty(card))
                {
                    if (suits.ContainsKey(card_suit[card]))
                    {
                        suits[card_suit[card]]++;
                    }
                    else
                    {
                        suits[card_suit[card]] = 1;
                    }
                }
            }

            foreach (KeyValuePair<int, int> entry in suits)
            {
                if (entry.Value >= 5)
                {
                    result = true;
                }
            }

            return result;
        }

        /// <summary>
        /// Tallies ranks over the hole cards and board, then while walking the tallies remembers a
        /// rank seen exactly twice and a rank seen exactly three times; once both exist with
        /// different ranks the result is true. Example: 9h 9d on 9c Kh Ks has nines three times and
        /// kings twice, true. Ranks seen four times take no part.
        /// </summary>
        public bool isFullHouse(List<string> hole_cards, List<string> board)
        {
            bool result = false;
            Dictionary<int, int> ranks = new Dictionary<int, int>();

            //Aggregate ranks of all cards
            foreach (string card in hole_cards)
            {
                if (!System.String.IsNullOrEmpty(card))
                {
                    if (ranks.ContainsKey(card_rank[card]))
                    {
                        ranks[card_rank[card]]++;
                    }
                    else
                    {
                        ranks[card_rank[card]] = 1;
                    }
                }
            }

            foreach (string card in board)
            {
                if (!System.String.IsNullOrEmpty(card))
                {
                    if (ranks.ContainsKey(card_rank[card]))
                    {
                        ranks[card_rank[card]]++;
                    }
                    else
                    {
                        ranks[card_rank[card]] = 1;
                    }
                }
            }

            bool has_pair = false;
            int pair_rank = 0;
            bool has_three = false;
            int three_rank = 0;

            foreach (KeyValuePair<int, int> entry in ranks)
            {
                int count = entry.Value;

                if (count == 2)
                {
                    has_pair = true;
                    pair_rank = entry.Key;
                }
                if (count == 3)
                {
                    // A second set of trips plays as the pair
                    if (has_three)
                    {
                        has_pair = true;
                        pair_rank = three_rank;
                    }
                    has_three = true;
                    three_rank = entry.Key;
                }
                // Tested after every tally, and both flags only ever turn on, so the order in
                // which the dictionary yields its entries does not change the result.
                if (has_pair && has_three &&
                    pair_rank != three_rank)
                {
                    result = true;
                }
            }

            return result;
        }

        /// <summary>
        /// True when any rank appears four or more times among the hole cards and board, including
        /// four on the board alone.
        /// </summary>
        public bool isFourOfAKind(List<string> hole_cards, List<string> board)
        {
            bool result = false;
            Dictionary<int, int> ranks = new Dictionary<int, int>();

            //Aggregate ranks of all cards
            foreach (string card in hole_cards)
            {
                if (!System.String.IsNullOrEmpty(card))
                {
                    if (ranks.ContainsKey(card_rank[card]))
                    {
                        ranks[card_rank[card]]++;
                    }
                    else
                    {
                        ranks[card_rank[card]] = 1;
                    }
                }
            }

            foreach (string card in board)
            {
                if (!System.String.IsNullOrEmpty(card))
                {
                    if (ranks.ContainsKey(card_rank[card]))
                    {
                        ranks[card_rank[card]]++;
                    }
                    else
                    {
                        ranks[card_rank[card]] = 1;
                    }
                }
            }

            foreach (KeyValuePair<int, int> entry in ranks)
            {
                if (entry.Value >= 4)
                {
                    result = true;
                }
            }

            return result;
        }

        public bool isStraightFlush(List<string> hole_cards, List<string> board)
        {
            // Example: 9h Th with Jh Qh Kh 2c gives a heart group of five consecutive ranks, true;
            // a heart flush next to a straight of mixed suits leaves no single suit group with a
            // run of five, false.
            bool result = false;


            // The straight must be made of the flush's cards, so each suit's cards are tested alone.
            foreach (List<string> suited in hole_cards.Concat(board).Where(card => !System.String.IsNullOrEmpty(card))
                                                   .GroupBy(card => card_suit[card]).Select(g => g.ToList()))
            {
                // Passing an empty board list makes isStraight and isFlush look only at this suit
                // group.
                if (isStraight(suited, new List<string>()) && isFlush(suited, new List<string>()))
                {
                    result = true;
                }
            }

            return result;
        }



        /// <summary>
        /// For the current round, grades each processable player's made hand into hand_rank from 1
        /// to 12, updates the ribhb and ribha counters under per-round rank thresholds, and appends
        /// one ### annotation line per processable player to the game's hand history. It reads this
        /// round's rounds entry, so EvaluatePlayerOdds must have run, and the annotation records
        /// bad_beat_flag and suckout_flag as they stand at the time of the call.
        /// </summary>
        public void EvaluateRIBH(Game current_game, bool flip_hh)
        {
            List<string> cards_seen = new List<string>();
            string board_cards = String.Empty;

            if (current_game.game_id == 732206747)
            {
                dummy_var = 5423464;
            }

            // cards_seen holds the board cards visible in this round: three on the flop, four on
            // the turn, five on the river, none preflop. board_cards is the same list as a
            // space-prefixed string for the annotation, such as ' Ah 7c 2d'.
            if (current_game.round == GameRound.Flop)
            {
                cards_seen.Add(current_game.board[0]);
                board_cards += " " + current_game.board[0];

                cards_seen.Add(current_game.board[1]);
                board_cards += " " + current_game.board[1];

                cards_seen.Add(current_game.board[2]);
                board_cards += " " + current_game.board[2];

            }
            else if (current_game.round == GameRound.Turn)
            {
                cards_seen.Add(current_game.board[0]);
                board_cards += " " + current_game.board[0];

                cards_seen.Add(current_game.board[1]);
                board_cards += " " + current_game.board[1];

                cards_seen.Add(current_game.board[2]);
                board_cards += " " + current_game.board[2];

                cards_seen.Add(current_game.board[3]);
                board_cards += " " + current_game.board[3];

            }
            else if (current_game.round == GameRound.River)
            {
                cards_seen.Add(current_game.board[0]);
                board_cards += " " + current_game.board[0];

                cards_seen.Add(current_game.board[1]);
                board_cards += " " + current_game.board[1];

                cards_seen.Add(current_game.board[2]);
                board_cards += " " + current_game.board[2];

                cards_seen.Add(current_game.board[3]);
                board_cards += " " + current_game.board[3];

                cards_seen.Add(current_game.board[4]);
                board_cards += " " + current_game.board[4];


            }

            foreach (KeyValuePair<string, Player> player_entity
                            in current_game.players)
            {
                Player player = player_entity.Value;

                if (player.processable)
                {

                    // The checks run from weakest to strongest and each match overwrites
                    // hand_rank, so the value left is the highest-numbered category that matched:
                    // 1 pocket pair, 2 big pocket pair, 3 one pair, 4 top pair, 5 overpair, 6 two
                    // pair, 7 set, 8 straight, 9 flush, 10 full house, 11 four of a kind, 12
                    // straight flush. Example: a flush that also holds a pair ends at 9.
                    if (isPocketPair(player.hole_cards))
                    {
                        player.rounds[(int) current_game.round].hand_rank = 1;
                    }
                    if (isBigPocketPair(player.hole_cards))
                    {
                        player.rounds[(int)current_game.round].hand_rank = 2;
                    }

                    if (isPair(player.hole_cards, cards_seen))
                    {
                        player.rounds[(int) current_game.round].hand_rank = 3;
                    }

                    if (isTopPair(player.hole_cards, cards_seen))
                    {
                        player.rounds[(int) current_game.round].hand_rank = 4;
                    }

                    if (isOverPair(player.hole_cards, cards_seen))
                    {
                        player.rounds[(int)current_game.round].hand_rank = 5;
                    }

                    if (isTwoPair(player.hole_cards, cards_seen))
                    {
                        player.rounds[(int)current_game.round].hand_rank = 6;
                    }

                    if (isSet(player.hole_cards, cards_seen))
                    {
                        player.rounds[(int)current_game.round].hand_rank = 7;
                    }

                    if (isStraight(player.hole_cards, cards_seen))
                    {
                        player.rounds[(int)current_game.round].hand_rank = 8;
                    }

                    if (isFlush(player.hole_cards, cards_seen))
                    {
                        player.rounds[(int)current_game.round].hand_rank = 9;
                    }

                    if (isFullHouse(player.hole_cards, cards_seen))
                    {
                        player.rounds[(int)current_game.round].hand_rank = 10;
                    }

                    if (isFourOfAKind(player.hole_cards, cards_seen))
                    {
                        player.rounds[(int)current_game.round].hand_rank = 11;
                    }

                    if (isStraightFlush(player.hole_cards, cards_seen))
                    {
                        player.rounds[(int)current_game.round].hand_rank = 12;
                    }



                    // Each round has its own rank threshold: 2 preflop, 4 on the flop, 6 on the
                    // turn, 7 on the river. A player qualifies only below 50 percent equity for
                    // this round, with ribhb still 0 and won_game 0, and while CountAllinPlayers
                    // finds nobody all-in.
                    if (current_game.round == GameRound.Preflop &&
                        player.rounds[(int)current_game.round].hand_rank == 2 && //Big Pair or higher
                        player.rounds[(int)current_game.round]._expected_equity < 50 &&
                        player.ribhb == 0 &&
                        player.won_game == 0 &&
                        CountAllinPlayers(current_game) == 0)
                    {
                        // The ribhb == 0 guard lets this happen once per player; every processable
                        // player above 50 percent equity in this round then has ribha raised by
                        // one.
                        player.ribhb++;

                        foreach (KeyValuePair<string, Player> player_entity2
                            in current_game.players)
                        {
                            Player potential_suckee = player_entity2.Value;

                            if (potential_suckee.processable && 
                                potential_suckee.rounds[(int)current_game.round]._expected_equity > 50)
                            {
                                potential_suckee.ribha++;
                            }
                        }
                    }

                    if (current_game.round == GameRound.Flop &&
                        player.rounds[(int)current_game.round].hand_rank >= 4 && //Top Pair or higher
                        player.rounds[(int)current_game.round]._expected_equity < 50 &&
                        player.ribhb == 0 &&
                        player.won_game == 0 &&
                        CountAllinPlayers(current_game) == 0)
                    {
                        player.ribhb++;

                        foreach (KeyValuePair<string, Player> player_entity2
                            in current_game.players)
                        {
                            Player potential_suckee = player_entity2.Value;

                            if (potential_suckee.processable && 
                                potential_suckee.rounds[(int)current_game.round]._expected_equity > 50)
                            {
                                potential_suckee.ribha++;
                            }
                        }
                    }else if(current_game.round == GameRound.Turn &&
                        player.rounds[(int)current_game.round].hand_rank >= 6 && //2Pair or higher
                        player.rounds[(int)current_game.round]._expected_equity < 50 &&
                        player.ribhb == 0 &&
                        player.won_game == 0 &&
                        CountAllinPlayers(current_game) == 0)
                    {
                        player.ribhb++;

                        foreach (KeyValuePair<string, Player> player_entity2
                            in current_game.players)
                        {
                            Player potential_suckee = player_entity2.Value;

                            if (potential_suckee.processable && 
                                potential_suckee.rounds[(int)current_game.round]._expected_equity > 50)
                            {
                                potential_suckee.ribha++;
                            }
                        }
                    }else if(current_game.round == GameRound.River &&
                        player.rounds[(int)current_game.round].hand_rank >= 7 && //Set or higher
                        player.rounds[(int)current_game.round]._expected_equity < 50 &&
                        player.ribhb == 0 &&
                        player.won_game == 0 &&
                        CountAllinPlayers(current_game) == 0)
                    {
                        player.ribhb++;

                        foreach (KeyValuePair<string, Player> player_entity2
                            in current_game.players)
                        {
                            Player potential_suckee = player_entity2.Value;

                            if (potential_suckee.processable && 
                                potential_suckee.rounds[(int)current_game.round]._expected_equity > 50)
                            {
                                potential_suckee.ribha++;
                            }
                        }
                    }


                }
            }

            // Annotation pass, run after hand ranks and counters for all players are set, so each
            // line shows this round's final values.
            foreach (KeyValuePair<string, Player> player_entity2 in current_game.players)
            {
                Player player = player_entity2.Value;

                if (player.processable)
                {
                    string ribh_str = String.Format("### {0} ({1},{2}): BOARD: {3}, EXEQ: {4}, BB: {5}, SO: {6}, HR: {7}, RIBHA: {8}, RIBHB: {9}",
                                                                        player._player_name,
                                                                        player.hole_cards[0],
                                                                        player.hole_cards[1],
                                                                        board_cards,
                                                                        player.rounds[(int)current_game.round]._expected_equity,
                                                                        player.bad_beat_flag,
                                                                        player.suckout_flag,
                                                                        player.rounds[(int)current_game.round].hand_rank,
                                                                        player.ribha,
                                                                        player.ribhb
                                                        );

                    if (flip_hh)
                    {
                        //There are several parts of the PS/HH that just
                        //never appear in the hh so that the hh is
                        //incorrect relative to the actual action.
                        //In these situations processing doesn't complete and
                        //some part of the final portio of the hhl remains
                        //misplaced in the hand history.  this final piece is the
                        //SHOWS
                        string last_line = string.Empty;

                        // Splitting on any of the three line endings leaves a trailing empty
                        // element when the history ends with a newline, so the second-to-last
                        // element is the last text line. Example: 'a\r\nb\r\nSHOWS\r\n' splits
                        // into a, b, SHOWS and an empty string, giving a, b, the annotation, then
                        // SHOWS. With several processable players each pass re-splits the rebuilt
                        // history, so every annotation lands just above that same final line.
                        string[] str_array = Regex.Split(current_game.hand_history.ToString(), "\r\n|\r|\n");

                        // With fewer than two elements last_line stays empty and the loop copies
                        // nothing, so the history becomes the annotation followed by an empty
                        // line.
                        if (str_array.Length >= 2)
                        {
                            last_line = str_array[str_array.Length - 2];
                        }

                        StringBuilder new_sb = new StringBuilder();

                        for (int ch = 0; ch < str_array.Length - 2; ch++)
                        {
                            new_sb.AppendLine(str_array[ch]);

                        }
                        new_sb.AppendLine(ribh_str);
                        new_sb.AppendLine(last_line);

                        current_game.hand_history = new_sb;


                    }
                    else
                    {
                        // Without flip_hh the annotation simply goes at the end.
                        current_game.hand_history.AppendLine(ribh_str);
                    }
                }
            }


        }//EvaluateRIBH



        /// <summary>
        /// Groups showdowns whose exclude flag is 0 by GetCumulativeStatsKey and accumulates sums
        /// and counts per key; a second pass turns them into averages, percentages, a square root,
        /// a table lookup and the luck factors. The second pass runs over every entry of
        /// cumulative_stats, so the dictionary should start empty: an entry finished by an earlier
        /// call would have its square root taken and its averages divided again.
        /// </summary>
        public void CalculateCumulativeStats(Dictionary<string, Showdown> showdowns,
                                                Dictionary<string, CumulativeStats> cumulative_stats)
        {
            foreach (KeyValuePair<string, Showdown> showdown_entity in showdowns)
            {
                Showdown s = showdown_entity.Value;

                if (s.exclude == 0)
                {
                    CumulativeStats cs;

                    string key = s.GetCumulativeStatsKey();

                    //Added needed values to store cumulative stats
                    //just from the showdown.
                    bool found = cumulative_stats.TryGetValue(key, out cs);
                    // A key seen for the first time gets a new CumulativeStats built from the
                    // showdown's Site and named after its player.
                    if (!found)
                    {
                        cs = new CumulativeStats(s.Site);
                        cs.PlayerName = s.PlayerName;
                        cumulative_stats[key] = cs;
                    }

                    cs.NS++;

                    cs.NW += s.W;
                    cs.NAS += s.NAS;
                    // EXWP is a percentage, so dividing by 100 adds a fraction: 65 adds 0.65 to
                    // EXNW, while AEXWP sums 65 for averaging later.
                    cs.EXNW += s.EXWP / 100f;
                    cs.AEXWP += s.EXWP;
                    cs.SD += s.VAR;       //NOTE:  This is really the variance, will convert to 
                    //       StdDev after completing loop due to way          
                    //       this calculation is done.
                    cs.NRIBHA += s.RIBHA;
                    cs.NRIBHB += s.RIBHB;


                    //NOTE:  Weighted average calculations must 
                    //       occur after the loop has completed, which
                    //       is outside of this FOR loop so this needs to
                    //       be handled.

                    if (s.BBO == 1)
                    {
                        // The counters nest: NBB_O counts showdowns with BBO set, NBB only those
                        // among them with BB also set, and only these add to the sums that are
                        // divided by NBB in the second pass. The SO counters below follow the same
                        // pattern.
                        cs.NBB_O++;
                        if (s.BB == 1)
                        {
                            cs.NBB++;

                            cs.abb_cw += s.BB_CW;
                            cs.abb_ow += s.BB_OW;
                            cs.ABB_F += s.BB_F;
                        }
                    }

                    if (s.SOO == 1)
                    {
                        cs.NSO_O++;
                        if (s.SO == 1)
                        {
                            cs.NSO++;
                            cs.aso_cw += s.SO_CW;
                            cs.aso_ow += s.SO_OW;
                            cs.ASO_F += s.SO_F;
                        }
                    }


                }//exclude flag
            }//all showdowns


            foreach (KeyValuePair<string, CumulativeStats> cumulative_stat in cumulative_stats)
            {
                CumulativeStats cs = cumulative_stat.Value;

                float sqrt_val = (float)Math.Sqrt(cs.SD);
                cs.SD = sqrt_val;
                // NSD is the gap between NW and EXNW in units of SD, and stays 0 when SD is 0.
                // Example: NW 12, EXNW 9.5 and SD 2 give 2.5 / 2 = 1.25.
                float abs_val = Math.Abs(cs.NW - cs.EXNW);
                float ratio = 0;
                if (cs.SD != 0)
                {
                    ratio = abs_val / cs.SD;
                }
                cs.NSD = ratio;

                // Example: a ratio of 1.25 gives ceiling 13 and floor 12, while an exact tenth
                // such as 1.2 gives 12 for both.
                float ceiling = (float)Math.Ceiling(Math.Abs(ratio * 10));
                float floor = (float)Math.Floor (Math.Abs(ratio * 10));

                // Ratios of 3.4 or more reach index 34, the last of the 35 entries, so both
                // indices are held there.
                if (ceiling >= CONFIDENCE_TABLE_LOOKUP_SIZE - 1 || floor >= CONFIDENCE_TABLE_LOOKUP_SIZE - 1)
                {
                    ceiling = CONFIDENCE_TABLE_LOOKUP_SIZE - 1;
                    floor = CONFIDENCE_TABLE_LOOKUP_SIZE - 1;
                }

                // 2 * (a + b) / 2 * 100 evaluates to (a + b) * 100. For a ratio of 1.25, entries
                // 12 and 13 are 0.1151 and 0.0968, giving 21.19.
                cs.PC = 2 * (m_confidenceLookup[(int)floor] + m_confidenceLookup[(int)ceiling]) / 2 * 100;

                //Now finish burning cycles on average
                if (cs.NS != 0) { cs.NAS /= cs.NS; };
                // Sums gathered in the first pass become averages here, each guarded against a
                // zero divisor; BBP and SOP are percentages of the matching opportunity counts, so
                // 3 out of 12 gives 25.
                if (cs.NS != 0) { cs.AEXWP /= cs.NS; };
                if (cs.NBB_O != 0) cs.BBP = ((float)cs.NBB * 100) / cs.NBB_O;
                if (cs.NSO_O != 0) cs.SOP = ((float)cs.NSO * 100) / cs.NSO_O;
                if (cs.NBB != 0)
                {
                    cs.abb_cw /= cs.NBB;
                    cs.abb_ow /= cs.NBB;
                    cs.ABB_F /= cs.NBB;
                }
                if (cs.NSO != 0)
                {
                    cs.aso_cw /= cs.NSO;
                    cs.aso_ow /= cs.NSO;
                    cs.ASO_F /= cs.NSO;
                }

                //---Calculate Luck Factor
                float lf1 = 1;
                // Each factor starts at 1 and keeps that value when its inputs are zero, but only
                // the factors actually computed enter the weighted average below.
                float lf2 = 1;
                float lf3 = 1;
                float lf4 = 1;
                float lf1_weight = LF1_WEIGHT;
                float lf2_weight = LF2_WEIGHT;
                float lf3_weight = LF3_WEIGHT;
                float lf4_weight = LF4_WEIGHT;
                float lf_weight_factor = 0f;
                float lf_weight_total_weight = 0f;

                if (cs.EXNW != 0)
                {
                    // Example: NW 11 against EXNW 10 gives 1.1.
                    lf1 = cs.NW / cs.EXNW;
                    lf_weight_factor += (lf1 * lf1_weight);
                    lf_weight_total_weight += lf1_weight;
                }
                cs.LF1 = lf1;

                if (cs.BBP != 0 && cs.SOP != 0)
                {
                    lf2 = cs.SOP / cs.BBP;
                    lf_weight_factor += (lf2 * lf2_weight);
                    lf_weight_total_weight += lf2_weight;
                }
                cs.LF2 = lf2;

                if (cs.ABB_F != 0 && cs.ASO_F != 0)
                {
                    float avg_floats = (cs.ASO_F + cs.ABB_F) / 2;
                    float sqz_ratio = cs.ASO_F / cs.ABB_F;

                    // Example: ASO_F 500 and ABB_F 400 give an average of 450 and a ratio of 1.25,
                    // so lf3 = (450 / 2500) * 0.25 + 1 = 1.045; equal values give exactly 1.
                    lf3 = ((avg_floats / 2500f) * (sqz_ratio - 1f)) + 1f;

                    lf_weight_factor += (lf3 * lf3_weight);
                    lf_weight_total_weight += lf3_weight;
                }

                cs.LF3 = lf3;

                if (cs.NRIBHA != 0 && cs.NRIBHB != 0)
                {
                    lf4 = (float)cs.NRIBHA / (float)cs.NRIBHB;
                    lf_weight_factor += (lf4 * lf4_weight);
                    lf_weight_total_weight += lf4_weight;
                }
                cs.LF4 = lf4;

                // Weighted mean of the factors that were computed: with the three equal weights,
                // lf1 1.1, lf2 0.9 and lf3 1.045 give (1.1 + 0.9 + 1.045) / 3 = 1.015. lf4 never
                // moves it because its weight is 0.
                cs.LF = lf_weight_factor / lf_weight_total_weight;



            }//end for each

        }

        /// <summary>
        /// Combines already finished per-key stats into one ***TOTALS*** row. Counts and sums are
        /// added; averages are turned back into sums by multiplying with their own count and then
        /// divided by the combined count; PC and the luck factors are plain means over the entries;
        /// SD and NSD are not combined and are set to -1.
        /// </summary>
        public CumulativeStats CalculateCumulativeDBStats(List<CumulativeStats> cumulative_stats)
        {
            CumulativeStats result = new CumulativeStats("N/A");

            result.PlayerName = "***TOTALS***";
            result.Timestamp = "N/A";

            int entries = cumulative_stats.Count;

            foreach (CumulativeStats entry in cumulative_stats)
            {
                result.NS += entry.NS;
                result.NW += entry.NW;
                // Example: NAS 2.0 over 10 showdowns and 3.0 over 30 give (20 + 90) / 40 = 2.75,
                // not the plain mean 2.5.
                result.NAS += entry.NAS * entry.NS;
                result.AEXWP += entry.AEXWP * entry.NS;
                result.EXNW += entry.EXNW;
                result.PC += entry.PC;

                result.NBB += entry.NBB;
                result.NBB_O += entry.NBB_O;
                result.NSO += entry.NSO;
                result.NSO_O += entry.NSO_O;
                result.abb_cw += entry.abb_cw * entry.NBB;
                result.abb_ow += entry.abb_ow * entry.NBB;
                result.ABB_F += entry.ABB_F * entry.NBB;
                result.aso_cw += entry.aso_cw * entry.NSO;
                result.aso_ow += entry.aso_ow * entry.NSO;
                result.ASO_F += entry.ASO_F * entry.NSO;

                result.NRIBHA += entry.NRIBHA;
                result.NRIBHB += entry.NRIBHB;

                // The luck factors are averaged per entry without weighting, so a key with one
                // showdown counts as much as a key with a thousand.
                result.LF1 += entry.LF1;
                result.LF2 += entry.LF2;
                result.LF3 += entry.LF3;
                result.LF4 += entry.LF4;
                result.LF += entry.LF;
            }

            if (result.NBB_O != 0) result.BBP = ((float)result.NBB * 100) / result.NBB_O;
            if (result.NSO_O != 0) result.SOP = ((float)result.NSO * 100) / result.NSO_O;
            // With an empty list nothing is divided, and every field keeps its initial value apart
            // from the name, timestamp, SD and NSD set here.
            if (entries != 0) result.PC = result.PC / entries;
            if (result.NS != 0) result.AEXWP = result.AEXWP / result.NS;
            if (result.NS != 0) result.NAS = result.NAS / result.NS;
            result.SD = -1;
            result.NSD = -1;
            if (result.NBB != 0)
            {
                result.abb_cw /= result.NBB;
                result.abb_ow /= result.NBB;
                result.ABB_F /= result.NBB;
            }
            if (result.NSO != 0)
            {
                result.aso_cw /= result.NSO;
                result.aso_ow /= result.NSO;
                result.ASO_F /= result.NSO;
            }
            if (entries != 0)
            {
                result.LF1 /= entries;
                result.LF2 /= entries;
                result.LF3 /= entries;
                result.LF4 /= entries;
                result.LF /= entries;
            }

            return result;
        }


        //Passing in the game object because it will (most likely) be a 
        //member of the game class (since there is quite a bit of information
        //obtained per game.
        public void EvaluatePlayerOdds(Game current_game)
        {
            // Builds the hole-card string of all processable players, gets preflop odds for them,
            // then odds for the flop, turn and river as far as the board goes, appending one
            // PlayerRound per street to each processable player's rounds list, and finally flags
            // the favorite for current_game.round. Slot i of m_PlayerOdds is matched to the i-th
            // processable player by walking current_game.players in the same order each time,
            // which holds while the dictionary is not changed in between. Entries are appended and
            // later read by index, so rounds should be empty when this starts.
            int cards_known = 0;
            string hole_cards = String.Empty;
            List<List<string>> player_hole_cards = new List<List<string>>();
            int i = 0;

            foreach (KeyValuePair<string, Player> player_entity in current_game.players)
            {
                Player this_player = player_entity.Value;
                if (this_player.processable)
                {
                    // Each player's two cards are kept in both orders; element 0 keeps them as
                    // dealt and is the one used in the evaluator string.
                    string hand_combo = this_player.hole_cards[0] + " " + this_player.hole_cards[1];
                    string hand_combo_r = this_player.hole_cards[1] + " " + this_player.hole_cards[0];

                    List<string> hand_combos = new List<string>();

                    hand_combos.Add(hand_combo);
                    hand_combos.Add(hand_combo_r);

                    player_hole_cards.Add(hand_combos);
                }
            }
            
            // Two known cards per processable player, so 4 for a heads-up showdown.
            cards_known = player_hole_cards.Count * 2;

            // Example: Ah Kd and Qs Qc produce 'Ah Kd Qs Qc'.
            for (i = 0; i < player_hole_cards.Count; i++)
            {
                hole_cards += player_hole_cards[i][0];
                if (i != player_hole_cards.Count - 1)
                {
                    hole_cards += " ";
                }
            }

            
            if (player_hole_cards.Count == 2)
            {
                ProbabilitiesHU odds;
                ProbabilitiesHU odds2;
                ProbabilitiesHU odds3;
                ProbabilitiesHU odds4;
                ProbabilitiesHU odds5;
                ProbabilitiesHU odds6;
                ProbabilitiesHU odds7;
                ProbabilitiesHU odds8;

                // Eight spellings of the same heads-up spot: both card orders for each player,
                // with either player first. hh1 to hh4 put player 0 first; hh5 to hh8 put player 1
                // first, so a match there gives the record's first-player values to slot 1.
                string hh1 = String.Format("{0} {1}", player_hole_cards[0][0], player_hole_cards[1][0]);
                string hh2 = String.Format("{0} {1}", player_hole_cards[0][0], player_hole_cards[1][1]);
                string hh3 = String.Format("{0} {1}", player_hole_cards[0][1], player_hole_cards[1][0]);
                string hh4 = String.Format("{0} {1}", player_hole_cards[0][1], player_hole_cards[1][1]);
                string hh5 = String.Format("{0} {1}", player_hole_cards[1][0], player_hole_cards[0][0]);
                string hh6 = String.Format("{0} {1}", player_hole_cards[1][0], player_hole_cards[0][1]);
                string hh7 = String.Format("{0} {1}", player_hole_cards[1][1], player_hole_cards[0][0]);
                string hh8 = String.Format("{0} {1}", player_hole_cards[1][1], player_hole_cards[0][1]);


                // All eight lookups run up front; the chain below takes the first hit in this
                // order and counts one cache hit per game, or one miss.
                bool cst1 = prob_lookup.TryGetValue(hh1, out odds);
                bool cst2 = prob_lookup.TryGetValue(hh2, out odds2);

                bool cst3 = prob_lookup.TryGetValue(hh3, out odds3);
                bool cst4 = prob_lookup.TryGetValue(hh4, out odds4);

                bool cst5 = prob_lookup.TryGetValue(hh5, out odds5);
                bool cst6 = prob_lookup.TryGetValue(hh6, out odds6);

                bool cst7 = prob_lookup.TryGetValue(hh7, out odds7);
                bool cst8 = prob_lookup.TryGetValue(hh8, out odds8);

                if (cst1)
                {
                    cache_hits++;
                    m_PlayerOdds[0].expected_win_percentage = odds.ex_wp_p1;
                    m_PlayerOdds[0].expected_equity = odds.ex_eq_p1;
                    m_PlayerOdds[1].expected_win_percentage = odds.ex_wp_p2;
                    m_PlayerOdds[1].expected_equity = odds.ex_eq_p2;
                }
                else if (cst2)
                {
                    cache_hits++;
                    m_PlayerOdds[0].expected_win_percentage = odds2.ex_wp_p1;
                    m_PlayerOdds[0].expected_equity = odds2.ex_eq_p1;
                    m_PlayerOdds[1].expected_win_percentage = odds2.ex_wp_p2;
                    m_PlayerOdds[1].expected_equity = odds2.ex_eq_p2;
                }
                else if (cst3)
                {
                    cache_hits++;
                    m_PlayerOdds[0].expected_win_percentage = odds3.ex_wp_p1;
                    m_PlayerOdds[0].expected_equity = odds3.ex_eq_p1;
                    m_PlayerOdds[1].expected_win_percentage = odds3.ex_wp_p2;
                    m_PlayerOdds[1].expected_equity = odds3.ex_eq_p2;
                }
                else if (cst4)
                {
                    cache_hits++;
                    m_PlayerOdds[0].expected_win_percentage = odds4.ex_wp_p1;
                    m_PlayerOdds[0].expected_equity = odds4.ex_eq_p1;
                    m_PlayerOdds[1].expected_win_percentage = odds4.ex_wp_p2;
                    m_PlayerOdds[1].expected_equity = odds4.ex_eq_p2;
                }
                else if (cst5)
                {
                    cache_hits++;
                    m_PlayerOdds[1].expected_win_percentage = odds5.ex_wp_p1;
                    m_PlayerOdds[1].expected_equity = odds5.ex_eq_p1;
                    m_PlayerOdds[0].expected_win_percentage = odds5.ex_wp_p2;
                    m_PlayerOdds[0].expected_equity = odds5.ex_eq_p2;
                }
                else if (cst6)
                {
                    cache_hits++;
                    m_PlayerOdds[1].expected_win_percentage = odds6.ex_wp_p1;
                    m_PlayerOdds[1].expected_equity = odds6.ex_eq_p1;
                    m_PlayerOdds[0].expected_win_percentage = odds6.ex_wp_p2;
                    m_PlayerOdds[0].expected_equity = odds6.ex_eq_p2;
                }
                else if (cst7)
                {
                    cache_hits++;
                    m_PlayerOdds[1].expected_win_percentage = odds7.ex_wp_p1;
                    m_PlayerOdds[1].expected_equity = odds7.ex_eq_p1;
                    m_PlayerOdds[0].expected_win_percentage = odds7.ex_wp_p2;
                    m_PlayerOdds[0].expected_equity = odds7.ex_eq_p2;
                }
                else if (cst8)
                {
                    cache_hits++;
                    m_PlayerOdds[1].expected_win_percentage = odds8.ex_wp_p1;
                    m_PlayerOdds[1].expected_equity = odds8.ex_eq_p1;
                    m_PlayerOdds[0].expected_win_percentage = odds8.ex_wp_p2;
                    m_PlayerOdds[0].expected_equity = odds8.ex_eq_p2;
                }
                else
                {
                    // On a miss the evaluator gets hh1 and fills m_PlayerOdds directly; the result
                    // is not added to prob_lookup.
                    cache_misses++;

                    poker_eval.CalculatePlayerOdds(hh1, cards_known, m_PlayerOdds);
                }
            }
            else if (player_hole_cards.Count > 2)
            {
                // Three or more known hands go to the evaluator together in one space-separated
                // string.
                poker_eval.CalculatePlayerOdds(hole_cards, cards_known, m_PlayerOdds);
            }
            else
            {
                // Zero or one processable player ends here with an exception;
                // DetermineIfProcessableShowdown tests for at least two.
                throw new Exception("only 1 player with known hole cards");
            }

            //All preflop odds calculations are done now
            //---------------------------------------------------

            //Add preflop round information
            i = 0;
            // Preflop entry: each player's rounds list gets its first element from the slots just
            // filled.
            foreach (KeyValuePair<string, Player> player_entity in current_game.players)
            {
                Player this_player = player_entity.Value;

                if (this_player.processable)
                {
                    PlayerRound this_round = new PlayerRound(m_PlayerOdds[i].expected_win_percentage,
                                                                m_PlayerOdds[i].expected_equity,
                                                                m_PlayerOdds[i].boards_evaluated);

                    this_player.rounds.Add(this_round);
                    i++;
                }
            }

            //---------------------------------------------------------
            //Add flop information
            hole_cards += " -- ";
            // The ' -- ' separator counts as one known item, so with n processable players the
            // flop completes at 2n + 1 + 3, the turn at one more and the river at one more.
            // Heads-up: 4 hole cards, 5 after the separator, 8 on the flop, 9 on the turn, 10 on
            // the river.
            cards_known++;

            foreach (string card in current_game.board)
            {
                hole_cards = hole_cards + card + " ";
                cards_known++;

                // Example evaluator string here for heads-up: 'Ah Kd Qs Qc -- 2c 7d 9h ' with
                // cards_known 8. The targets use number_processable_players, so it must equal the
                // number of processable players counted above, or no street matches and no
                // post-flop rounds are added.
                if (cards_known == current_game.number_processable_players * 2 + 1 + 3)
                {
                    poker_eval.CalculatePlayerOdds(hole_cards, cards_known, m_PlayerOdds);

                    i = 0;
                    foreach (KeyValuePair<string, Player> player_entity in current_game.players)
                    {
                        Player this_player = player_entity.Value;

                        if (this_player.processable)
                        {
                            PlayerRound this_round = new PlayerRound(m_PlayerOdds[i].expected_win_percentage,
                                                                        m_PlayerOdds[i].expected_equity,
                                                                        m_PlayerOdds[i].boards_evaluated);

                            this_player.rounds.Add(this_round);
                            i++;
                        }
                    }

                }
                else if (cards_known == current_game.number_processable_players * 2 + 1 + 3 + 1)
                {
                    poker_eval.CalculatePlayerOdds(hole_cards, cards_known, m_PlayerOdds);

                    i = 0;
                    foreach (KeyValuePair<string, Player> player_entity in current_game.players)
                    {
                        Player this_player = player_entity.Value;

                        if (this_player.processable)
                        {
                            PlayerRound this_round = new PlayerRound(m_PlayerOdds[i].expected_win_percentage,
                                                                        m_PlayerOdds[i].expected_equity,
                                                                        m_PlayerOdds[i].boards_evaluated);

                            this_player.rounds.Add(this_round);
                            i++;
                        }
                    }
                }
                else if (cards_known == current_game.number_processable_players * 2 + 1 + 3 + 1 + 1)
                {

                    poker_eval.CalculatePlayerOdds(hole_cards, cards_known, m_PlayerOdds);

                    i = 0;
                    foreach (KeyValuePair<string, Player> player_entity in current_game.players)
                    {
                        Player this_player = player_entity.Value;

                        if (this_player.processable)
                        {
                            PlayerRound this_round = new PlayerRound(m_PlayerOdds[i].expected_win_percentage,
                                                                        m_PlayerOdds[i].expected_equity,
                                                                        m_PlayerOdds[i].boards_evaluated);

                            this_player.rounds.Add(this_round);
                            i++;
                        }
                    }

                }
            }

            // current_game.round is used as an index into the rounds just built, so the game's
            // round must not be past the last street this board provided.
            DetermineRoundFavorite(current_game, current_game.round);

        }//EvaluatePlayerOdds


        public Dictionary<string, Showdown> GetShowdownsFromDB(List<string> exceptions)
        {
            Dictionary<string, Showdown> showdowns = new Dictionary<string, Showdown>();
            // The out parameter replaces the empty dictionary made above, so the caller gets
            // whatever GetShowdowns produces.
            ps_database.GetShowdowns(out showdowns, exceptions);
            
            return showdowns;
        }

        public string GetHandHistory(Showdown s)
        {
            return ps_database.GetHandHistory(s);
        }
        //note:  the argument regarding game and player are arbitrary
        //       since the player chip_count is the chip count before any
        //       chips are removed from the pot
        public void EvaluateCall(Game current_game, 
                                    float call_amount, 
                                    Player current_player)
        {
            // Only processable players are graded. Pot odds are available_pot over the call, and
            // EV is the pot odds times this round's equity fraction, minus 1; the action is good
            // when equity is at least 50 or EV is positive. Example: pot 30, call 10 and equity 30
            // give odds 3 and EV -0.1, a bad bet; at equity 40 EV is 0.2, a good bet.
            if (current_player.processable)
            {
                float tpot = current_player.available_pot;
                float callamt = call_amount;
                float potoddsdbl = tpot / callamt;
                float expvaldbl = ((potoddsdbl *
                                    current_player.rounds[(int) current_game.round]._expected_equity) / 100.0f) - 1.0f;

                current_player.rounds[(int)current_game.round].pot_odds_bet = potoddsdbl;
                current_player.rounds[(int)current_game.round].expected_value_bet = expvaldbl;

                // good_bet and bad_bet are set on the round and never cleared here, so several
                // actions in one round can leave both set, which EvaluateBadBeat then reads.
                if (current_player.rounds[(int)current_game.round]._expected_equity >=
                    50.0f || expvaldbl > 0.0f)
                {
                    current_player.number_good_bets++;
                    current_player.rounds[(int)current_game.round].good_bet = 1;

                }
                else
                {
                    current_player.number_bad_bets++;
                    current_player.rounds[(int)current_game.round].bad_bet = 1;
                }

                // The ### prefix marks annotation lines, which ExtractPSHandHistories strips again
                // on export. BB and GB in the line are the player's running counts of bad and good
                // actions.
                current_game.hand_history.AppendLine(String.Format("### {0} ({1},{2}): AMT: {3}, EXEQ: {4}, APOT: {5}, PO: {6}, EV: {7}, BB: {8}, GB: {9}, FAV: {10}",
                                                 current_player._player_name,
                                                 current_player.hole_cards[0],
                                                         current_player.hole_cards[1],
                                                 callamt,
                                                 current_player.rounds[(int)current_game.round]._expected_equity,
                                                 tpot,
                                                 potoddsdbl,
                                                 expvaldbl,
                                                 current_player.number_bad_bets,
                                                 current_player.number_good_bets,
                                                 current_player.rounds[(int)current_game.round].favorite
                                            )
                                       );
            }
        }

        //NOTE:  the argument regarding game and player are arbitrary
        //       since the player chip_count is the chip count before
        //       the bet is placed (and removed from player_count)
        public void EvaluateBet(Game current_game, 
                                float bet_amount, 
                                Player current_player)
        {

            // The bet itself is added to the pot for the odds: pot 20 and bet 10 give 30 / 10 = 3,
            // and at equity 30 EV is 3 * 0.3 - 1 = -0.1, graded bad.
            if (current_player.processable)
            {

                //Adjust pot odds to account for the amount the player
                //just put in (thus invalidating the end result from the query
                //which does not consider this amount in the pot.
                float tpot = current_player.available_pot + bet_amount;
                float callamt = bet_amount;
                float potoddsdbl = tpot / callamt;
                float expvaldbl = ((potoddsdbl *
                                    current_player.rounds[(int) current_game.round]._expected_equity) / 100.0f) - 1.0f;

                current_player.rounds[(int) current_game.round].pot_odds_bet = potoddsdbl;
                current_player.rounds[(int) current_game.round].expected_value_bet = expvaldbl;

                if (current_player.rounds[(int) current_game.round]._expected_equity >=
                    50.0f || expvaldbl > 0.0f)
                {
                    current_player.number_good_bets++;
                    current_player.rounds[(int) current_game.round].good_bet = 1;

                }
                else
                {
                    current_player.number_bad_bets++;
                    current_player.rounds[(int) current_game.round].bad_bet = 1;
                }

                // APOT shows the total together with its two parts, for example 30 (20+10).
                current_game.hand_history.AppendLine(String.Format("### {0} ({1},{2}): AMT: {3}, EXEQ: {4}, APOT: {5} ({6}+{7}), PO: {8}, EV: {9}, BB: {10}, GB: {11}, FAV: {12}",
                                                     current_player._player_name,
                                                     current_player.hole_cards[0],
                                                             current_player.hole_cards[1],
                                                     callamt,
                                                     current_player.rounds[(int) current_game.round]._expected_equity,
                                                     tpot,
                                                             current_player.available_pot,
                                                             bet_amount,
                                                     potoddsdbl,
                                                     expvaldbl,
                                                     current_player.number_bad_bets,
                                                     current_player.number_good_bets,
                                                     current_player.rounds[(int) current_game.round].favorite
                                                )
                                           );



            }

        }

        //This is straight from PT ... don't know why it would be different
        //than just a bet
        public void EvaluateRaise(Game current_game,
                                    float call_amount,
                                    float bet_amount,
                                    Player current_player)
        {
            // The cost is the call part plus the raise part, while the pot adds only the raise
            // part. Example: pot 20, call 5 and raise 10 give 30 / 15 = 2; at equity 40 EV is 2 *
            // 0.4 - 1 = -0.2, graded bad, while at equity 55 it is good whatever the EV.
            if (current_player.processable)
            {

                //NOTE:  Adjust pot odds to account for the amount the player
                //just put in (thus invalidating the end result from the query
                //which does not consider this amount in the pot.
                float tpot = current_player.available_pot + bet_amount;
                float callamt = call_amount + bet_amount;
                float potoddsdbl = tpot / callamt;
                float expvaldbl = ((potoddsdbl *
                                    current_player.rounds[(int)current_game.round]._expected_equity) / 100.0f) - 1.0f;

                current_player.rounds[(int)current_game.round].pot_odds_bet = potoddsdbl;
                current_player.rounds[(int)current_game.round].expected_value_bet = expvaldbl;

                if (current_player.rounds[(int)current_game.round]._expected_equity >=
                    50.0f || expvaldbl > 0.0f)
                {
                    current_player.number_good_bets++;
                    current_player.rounds[(int)current_game.round].good_bet = 1;

                }
                else
                {
                    current_player.number_bad_bets++;
                    current_player.rounds[(int)current_game.round].bad_bet = 1;
                }

                current_game.hand_history.AppendLine(String.Format("### {0} ({1},{2}): AMT: {3}, EXEQ: {4}, APOT: {5} ({6}+{7}), PO: {8}, EV: {9}, BB: {10}, GB: {11}, FAV: {12}",
                                                     current_player._player_name,
                                                     current_player.hole_cards[0],
                                                             current_player.hole_cards[1],
                                                     callamt,
                                                     current_player.rounds[(int)current_game.round]._expected_equity,
                                                     tpot,
                                                             current_player.available_pot,
                                                             bet_amount,
                                                     potoddsdbl,
                                                     expvaldbl,
                                                     current_player.number_bad_bets,
                                                     current_player.number_good_bets,
                                                     current_player.rounds[(int)current_game.round].favorite
                                                )
                                           );
            }


        }



        /// <summary>
        /// Counts players with folded 0 and, when the game is on the river, also marks each of them
        /// as having gone to showdown, the flag that DetermineProcessablePlayers and
        /// CountNumberAtShowdown read.
        /// </summary>
        public int CountPlayersInHand(Game current_game)
        {
            int result = 0;

            foreach (KeyValuePair<string, Player> player_entity in current_game.players)
            {
                Player this_player = player_entity.Value;

                if (this_player.folded == 0)
                {
                    result++;

                    if (current_game.round == GameRound.River)
                    {
                        this_player.went_to_showdown = true;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Counts players whose processable flag is set; EvaluatePlayerOdds expects
        /// number_processable_players to agree with this count.
        /// </summary>
        public int CountProcessablePlayers(Game current_game)
        {
            int result = 0;

            foreach (KeyValuePair<string, Player> player_entity in current_game.players)
            {
                Player this_player = player_entity.Value;
                if (this_player.processable)
                {
                    result++;
                }
            }

            return result;
        }

        /// <summary>
        /// Counts every player with allin non-zero, folded or not; EvaluateRIBH only updates its
        /// counters while this is 0.
        /// </summary>
        public int CountAllinPlayers(Game current_game)
        {
            int result = 0;

            foreach (KeyValuePair<string, Player> player_entity in current_game.players)
            {
                Player this_player = player_entity.Value;

                if (this_player.allin != 0)
                {
                    result++;
                }
            }

            return result;
        }


    }

    
}
