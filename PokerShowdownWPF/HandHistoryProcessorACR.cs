using System;
using System.Globalization;
using System.Text.RegularExpressions;

namespace PokerShowdown_WPF
{
    /// <summary>
    /// Parser for the Winning Poker Network text format ("Game started at: ...", "Game ID: ...",
    /// "Player Alice calls (1)"). The hand's id and end time come on lines of their own, which the
    /// base hooks read; the actions it words as the PS format does go to the PS hook.
    /// </summary>
    class HandHistoryProcessorACR : HandHistoryProcessorPS
    {
        public HandHistoryProcessorACR(Model model)
            : base(model)
        {
            site = "ACR/BCP";

            RegExHeaders.Clear();
            RegExHeaders.Add(new Regex(@"^Game started at: (.*)$", RegexOptions.IgnoreCase));
            // Groups: 1 hand number, 2 small blind, 3 big blind
            RegExGameID = new Regex(@"^Game ID: ([0-9]+) \$?([0-9\.]+)/\$?([0-9\.]+).*$", RegexOptions.IgnoreCase);
            RegExPlayerSeats = new Regex(@"^Seat ([0-9]+): (.*?) \(\$?([0-9\.]+)\)\.?$", RegexOptions.IgnoreCase);
            RegExDealtTo = null;

            // Amounts come in parentheses as group 3 and dealt cards in brackets as group 6, the
            // groups that the PS hook reads
            RegExPlayerActions = new Regex(@"^Player (.*?) (has small blind|has big blind|posts|folds|bets|raises|calls|checks|allin|received a card\.|received card:) ?(?:\(\$?([0-9\.]+)\)|\[(?<6>[0-9a-zA-Z]+)\])?$", RegexOptions.IgnoreCase);

            RegExPlayerShows = new Regex(@"^Player (.*?) shows: .*\[([0-9a-zA-Z]*) ([0-9a-zA-Z]*)\].*$", RegexOptions.IgnoreCase);
            RegExPlayerMucks = new Regex(@"^Player (.*?) mucks.*$", RegexOptions.IgnoreCase);
            RegExPlayerCollects = new Regex(@"^Player (.*?) (?:shows|mucks|does not show).*Collects: \$?([0-9]+(?:\.[0-9]+)?).*$", RegexOptions.IgnoreCase);
        }

        protected override void ProcessGameID(Game current_game, MatchCollection Matches_RegExGameID)
        {
            ReadGameID(current_game, Matches_RegExGameID);
        }

        protected override void ProcessTimestampEnd(Game current_game, MatchCollection Matches_RegExGameTimestampEnd, ProcessingResults results)
        {
            ReadTimestampEnd(current_game, Matches_RegExGameTimestampEnd);
        }

        /// <summary>
        /// Blinds and posts are calls of what is owed. A raise's amount is all that it puts in,
        /// as for "allin": owed 3, raise 10 gives a call of 3 and a raise of 7.
        /// </summary>
        protected override void ProcessPlayerActions(Game current_game, MatchCollection Matches_RegExPlayerActions)
        {
            GroupCollection gc = Matches_RegExPlayerActions[0].Groups;
            switch (gc[2].Value)
            {
                case "has small blind":
                case "has big blind":
                case "posts":
                    ProcessPost(current_game, gc);
                    break;
                case "raises":
                    if (Backwards_Compatible_Mode == 1)
                    {
                        Player p = FindPlayer(current_game, gc[1].Value);
                        float call_amt = p.bet_to_be_called;
                        ProcessRaise(current_game, p, call_amt, Convert.ToSingle(gc[3].Value, CultureInfo.InvariantCulture) - call_amt);
                    }
                    break;
                default:
                    base.ProcessPlayerActions(current_game, Matches_RegExPlayerActions);
                    break;
            }
        }
    }
}
