using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace PokerShowdown_WPF
{
    /// <summary>
    /// Reads the hands of a hand-history file into Games. A subclass sets its site and the
    /// regexes of its format, and overrides the per-line hooks its lines need. Each hand is read
    /// twice: pass 1 (Backwards_Compatible_Mode 0) gathers the players, cards and results; when
    /// the hand is a processable showdown, pass 2 (mode 1) replays the money with the odds known,
    /// so that bets are evaluated and the hand history gets its annotations.
    /// </summary>
    public class HandHistoryProcessor
    {
        protected Model _model;

        public string site;

        public int Backwards_Compatible_Mode;

        // A header line starts a hand. Group 2 is the hand number and group 4 the big blind when
        // present; the last group holds the hand's date and time.
        public List<Regex> RegExHeaders = new List<Regex>();

        // For formats that give the hand's id and times on lines of their own
        public Regex RegExGameID;
        public Regex RegExGameTimestampEnd;

        public Regex RegExButtonPosition;
        // Groups: 1 seat, 2 name, 3 chips, 4 set when the seat is not in the hand
        public Regex RegExPlayerSeats;
        // Groups: 1 name, 2 and 3 the hole cards
        public Regex RegExDealtTo;
        // Groups: 1 name, 2 action, 3 amount, 6 a dealt card
        public Regex RegExPlayerActions;
        // Groups: 1 FLOP, TURN or RIVER, 2 to 4 the flop, 5 the turn on the river line, 6 the new card
        public Regex RegExBoard;
        // Groups: 1 name, 2 and 3 the hole cards
        public Regex RegExPlayerShows;
        public Regex RegExPlayerMucks;
        // Groups: 1 name, 2 amount
        public Regex RegExPlayerCollects;
        public Regex RegExPot;

        public HandHistoryProcessor(Model model)
        {
            _model = model;
        }

        protected virtual void ProcessGameID(Game current_game, MatchCollection Matches_RegExGameID)
        {
            ReadGameID(current_game, Matches_RegExGameID);
        }

        protected virtual void ProcessTimestampEnd(Game current_game, MatchCollection Matches_RegExGameTimestampEnd, ProcessingResults results)
        {
            ReadTimestampEnd(current_game, Matches_RegExGameTimestampEnd);
        }

        // Groups: 1 the hand number, 3 the big blind
        protected void ReadGameID(Game current_game, MatchCollection matches)
        {
            current_game.game_id = Convert.ToInt64(matches[0].Groups[1].Value);
            current_game.amt_bb = Convert.ToSingle(matches[0].Groups[3].Value, CultureInfo.InvariantCulture);
        }

        // The hand is dated when it ended
        protected void ReadTimestampEnd(Game current_game, MatchCollection matches)
        {
            current_game.timestamp = ParseTimestamp(matches[0].Groups[1].Value);
        }

        protected virtual void ProcessPlayerActions(Game current_game, MatchCollection Matches_RegExPlayerActions)
        {
        }

        protected static Player FindPlayer(Game current_game, string player)
        {
            Player p;
            if (!current_game.players.TryGetValue(player, out p))
            {
                throw new Exception(String.Format("Error finding player {0}", player));
            }
            return p;
        }

        // A posted blind or ante is a call of what is owed; group 1 names the player, group 3 the amount
        protected void ProcessPost(Game current_game, GroupCollection gc)
        {
            if (Backwards_Compatible_Mode == 1)
            {
                _model.ProcessCall(current_game, Convert.ToSingle(gc[3].Value, CultureInfo.InvariantCulture), FindPlayer(current_game, gc[1].Value));
            }
        }

        // A raise is the call of what is owed, then the bet of the rest
        protected void ProcessRaise(Game current_game, Player p, float call_amt, float raise_amt)
        {
            _model.ProcessCall(current_game, call_amt, p);
            _model.ProcessBet(current_game, raise_amt, p);

            if (p.processable && call_amt + raise_amt != 0)
            {
                _model.EvaluateRaise(current_game, call_amt, raise_amt, p);
            }
        }

        // What the player has put in this round so far, antes aside
        protected static float PutInThisRound(Game current_game, Player p)
        {
            return p.available_chips - p._chip_count - (current_game.round == GameRound.Preflop ? current_game.amt_ante : 0);
        }

        // The first date (year first, "/" or "-") and time in the text
        protected static DateTime ParseTimestamp(string text)
        {
            Match date = Regex.Match(text, @"([0-9]{4})[/-]([0-9]{1,2})[/-]([0-9]{1,2})");
            Match time = Regex.Match(text, @"([0-9]{1,2}):([0-9]{1,2}):([0-9]{1,2})");
            if (!date.Success || !time.Success)
            {
                throw new Exception(String.Format("Error reading the date and time: {0}", text));
            }

            return new DateTime(Convert.ToInt32(date.Groups[1].Value), Convert.ToInt32(date.Groups[2].Value), Convert.ToInt32(date.Groups[3].Value),
                                Convert.ToInt32(time.Groups[1].Value), Convert.ToInt32(time.Groups[2].Value), Convert.ToInt32(time.Groups[3].Value));
        }

        private Match MatchHeader(string line)
        {
            return RegExHeaders.Select(r => r.Match(line)).FirstOrDefault(m => m.Success);
        }

        private static MatchCollection Matches(Regex regex, string line)
        {
            MatchCollection matches = regex == null ? null : regex.Matches(line);
            return matches != null && matches.Count > 0 ? matches : null;
        }

        public bool isHandHistory(string file)
        {
            return File.ReadLines(file).Any(line => MatchHeader(line) != null);
        }

        public void processFile(string file, List<Game> games, ProcessingResults results)
        {
            // The file is cut into hands at the header lines
            List<List<string>> hands = new List<List<string>>();
            foreach (string line in File.ReadLines(file))
            {
                if (MatchHeader(line) != null)
                {
                    hands.Add(new List<string>());
                }
                if (hands.Count > 0)
                {
                    hands[hands.Count - 1].Add(line);
                }
            }

            foreach (List<string> hand in hands)
            {
                Game current_game = new Game(site);
                results.total_number_games++;

                try
                {
                    ReadHand(current_game, hand, results);

                    if (current_game.isshowdown)
                    {
                        results.number_showdowns_found++;
                    }

                    if (_model.DetermineIfProcessableShowdown(current_game))
                    {
                        _model.EvaluatePlayerOdds(current_game);
                        foreach (Player p in current_game.players.Values.Where(x => x.processable))
                        {
                            p.expected_win_percentage = p.rounds[(int)GameRound.Preflop]._expected_win_percentage;
                        }

                        ReplayHand(current_game, hand);
                        games.Add(current_game);
                    }
                }
                catch (Exception e)
                {
                    string message = String.Format("Exception caught in HandHistoryProcessor::processFile\nFile {0}\nGame {1}\nException: {2}\nStack trace {3}\n\n",
                                                    file, current_game.game_id, e.Message, e.StackTrace);
                    Logger.getInstance().Log(message);
                    results.exceptions.Add(message);
                }
            }
        }

        // Pass 1: the header, seats, cards, folds, board and what each player collected
        private void ReadHand(Game current_game, List<string> hand, ProcessingResults results)
        {
            Backwards_Compatible_Mode = 0;

            Match header = MatchHeader(hand[0]);
            GroupCollection groups = header.Groups;
            if (groups.Count > 5)
            {
                current_game.game_id = Convert.ToInt64(groups[2].Value);
                current_game.amt_bb = Convert.ToSingle(groups[4].Value, CultureInfo.InvariantCulture);
            }
            current_game.timestamp = ParseTimestamp(groups[groups.Count - 1].Value);
            if (groups[1].Value.StartsWith("Full Tilt", StringComparison.OrdinalIgnoreCase))
            {
                current_game.site = "FTP";
            }

            foreach (string line in hand)
            {
                MatchCollection m;

                if ((m = Matches(RegExGameID, line)) != null)
                {
                    ProcessGameID(current_game, m);
                }
                else if ((m = Matches(RegExGameTimestampEnd, line)) != null)
                {
                    ProcessTimestampEnd(current_game, m, results);
                }
                else if ((m = Matches(RegExPlayerSeats, line)) != null)
                {
                    GroupCollection gc = m[0].Groups;
                    if (!gc[4].Success || gc[4].Value.Length == 0)
                    {
                        Player p = new Player(gc[2].Value, current_game.site, Convert.ToSingle(gc[3].Value, CultureInfo.InvariantCulture), Convert.ToInt32(gc[1].Value));
                        p.amt_before = p._chip_count;
                        current_game.players[p._player_name] = p;
                    }
                }
                else if ((m = Matches(RegExDealtTo, line)) != null)
                {
                    AddHoleCards(current_game, m[0].Groups);
                }
                else if ((m = Matches(RegExBoard, line)) != null)
                {
                    GameRound next_round = NextRound(current_game, m);
                    if (next_round == GameRound.Flop)
                    {
                        current_game.board.AddRange(new string[] { m[0].Groups[2].Value, m[0].Groups[3].Value, m[0].Groups[4].Value });
                        current_game.number_saw_flop = current_game.players.Values.Count(x => x.folded == 0);
                        current_game.round = GameRound.Flop;
                    }
                    else if (next_round != current_game.round)
                    {
                        current_game.board.Add(m[0].Groups[6].Value);
                        current_game.round = next_round;
                    }
                }
                else if ((m = Matches(RegExPlayerActions, line)) != null)
                {
                    ProcessPlayerActions(current_game, m);
                }

                // A summary line may show cards and tell what was collected at once
                if ((m = Matches(RegExPlayerShows, line)) != null)
                {
                    AddHoleCards(current_game, m[0].Groups);
                }
                if ((m = Matches(RegExPlayerMucks, line)) != null && current_game.players.ContainsKey(m[0].Groups[1].Value))
                {
                    current_game.players[m[0].Groups[1].Value].mucked_cards = true;
                    AddHoleCards(current_game, m[0].Groups);
                }
                if ((m = Matches(RegExPlayerCollects, line)) != null && current_game.players.ContainsKey(m[0].Groups[1].Value))
                {
                    Player p = current_game.players[m[0].Groups[1].Value];
                    p.amount_collected += Convert.ToSingle(m[0].Groups[2].Value, CultureInfo.InvariantCulture);
                    p.won_game = 1;
                }
            }

            // Only on the river do the players still in the hand go to showdown
            int in_hand = _model.CountPlayersInHand(current_game);
            current_game.isshowdown = current_game.round == GameRound.River && in_hand >= 2;
            _model.DetermineProcessablePlayers(current_game);
            current_game.number_processable_players = _model.CountProcessablePlayers(current_game);
            current_game.number_at_showdown = _model.CountNumberAtShowdown(current_game);
            current_game.number_mucked = _model.CountNumberMucked(current_game);
            current_game.number_winners = _model.CountNumberWinners(current_game);
        }

        // Pass 2: the money from the start with the odds known, each line into the hand history,
        // and at the end of each round its bad beats and rounds in which bets happened
        private void ReplayHand(Game current_game, List<string> hand)
        {
            Backwards_Compatible_Mode = 1;
            current_game.round = GameRound.Preflop;
            current_game.hand_history = new StringBuilder();

            // Everyone owes the big blind and the ante, so that the posts go through ProcessCall
            foreach (Player p in current_game.players.Values)
            {
                p._chip_count = p.amt_before;
                p.available_chips = p.amt_before;
                p.folded = 0;
                p.allin = 0;
                p.available_pot = 0;
                p.bet_to_be_called = current_game.amt_bb + current_game.amt_ante;
            }

            foreach (string line in hand)
            {
                MatchCollection m;
                current_game.hand_history.AppendLine(line);

                if ((m = Matches(RegExBoard, line)) != null)
                {
                    GameRound next_round = NextRound(current_game, m);
                    if (next_round != current_game.round)
                    {
                        _model.EvaluateBadBeat(current_game);
                        _model.EvaluateRIBH(current_game, true);
                        current_game.round = next_round;

                        foreach (Player p in current_game.players.Values)
                        {
                            p.bet_to_be_called = 0;
                            p.available_chips = p._chip_count;
                        }
                    }
                }
                else if ((m = Matches(RegExPlayerActions, line)) != null)
                {
                    ProcessPlayerActions(current_game, m);

                    // Float sums drift off whole cents (0.01 + 0.04 is 0.049999997), so what is
                    // owed is rounded to cents for a call of the amount shown to match it
                    foreach (Player p in current_game.players.Values)
                    {
                        p.bet_to_be_called = (float)Math.Round(p.bet_to_be_called, 2);
                    }
                }
            }

            _model.EvaluateBadBeat(current_game);
            _model.EvaluateRIBH(current_game, false);
        }

        // The round a board line opens when it is the next one; otherwise (a second board of a
        // hand run twice) the current round
        private static GameRound NextRound(Game current_game, MatchCollection m)
        {
            GameRound round = (GameRound)Array.IndexOf(new string[] { "", "FLOP", "TURN", "RIVER" }, m[0].Groups[1].Value.ToUpperInvariant());
            return round == current_game.round + 1 ? round : current_game.round;
        }

        // "10" is written "T"; cards already known are kept
        private static void AddHoleCards(Game current_game, GroupCollection gc)
        {
            Player p;
            if (current_game.players.TryGetValue(gc[1].Value, out p) && p.hole_cards.Count == 0 && gc[3].Success && gc[3].Value.Length > 0)
            {
                p.hole_cards.Add(gc[2].Value.Replace("10", "T"));
                p.hole_cards.Add(gc[3].Value.Replace("10", "T"));
            }
        }
    }
}
