using System;
using System.Globalization;
using System.Text.RegularExpressions;

namespace PokerShowdown_WPF
{
    /// <summary>
    /// Parser for Full Tilt Poker's own text format ("Full Tilt Poker Game #...", "Alice raises to
    /// $3"). Its board, dealt, shown and mucked lines are worded as in the PS format, and so are
    /// folds, checks, calls and bets.
    /// </summary>
    class HandHistoryProcessorFTP : HandHistoryProcessorPS
    {
        public HandHistoryProcessorFTP(Model model)
            : base(model)
        {
            site = "FTP";

            RegExHeaders.Clear();
            RegExHeaders.Add(new Regex(@"^(Full Tilt Poker) Game #([0-9]+): .*? - \$?([0-9\.,]+)/\$?([0-9\.,]+) - (.*)$", RegexOptions.IgnoreCase));
            RegExGameTimestampEnd = null;
            RegExPlayerSeats = new Regex(@"^Seat ([0-9]+): (.*?) \(\$?([0-9\.,]+)\)(, is sitting out)?$", RegexOptions.IgnoreCase);
            RegExPlayerActions = new Regex(@"^(.*?) (posts the small blind of|posts the big blind of|posts a dead small blind of|posts an ante of|antes|folds|checks|calls|bets|raises to) ?(?:\$?([0-9]+(?:[,\.][0-9]+)*))?(,? and is all in)?$", RegexOptions.IgnoreCase);
            RegExPlayerCollects = new Regex(@"^(.*?) (?:wins|ties for) the (?:main |side )?pot(?: #[0-9]+)? \(\$?([0-9\.,]+)\).*$", RegexOptions.IgnoreCase);
        }

        /// <summary>
        /// Blinds and antes are calls of what is owed. "raises to" gives the player's whole bet in
        /// the round, antes aside: what the player already put in this round and what is owed
        /// are taken off to give the raise.
        /// </summary>
        protected override void ProcessPlayerActions(Game current_game, MatchCollection Matches_RegExPlayerActions)
        {
            GroupCollection gc = Matches_RegExPlayerActions[0].Groups;
            switch (gc[2].Value)
            {
                case "posts an ante of":
                case "antes":
                    // An all-in ante doesn't set the table's ante
                    if (!gc[4].Success)
                    {
                        current_game.amt_ante = Convert.ToSingle(gc[3].Value, CultureInfo.InvariantCulture);
                    }
                    goto case "posts the small blind of";
                case "posts the small blind of":
                case "posts the big blind of":
                case "posts a dead small blind of":
                    ProcessPost(current_game, gc);
                    break;
                case "raises to":
                    if (Backwards_Compatible_Mode == 1)
                    {
                        Player p = FindPlayer(current_game, gc[1].Value);
                        float call_amt = p.bet_to_be_called;
                        float put_in = PutInThisRound(current_game, p);
                        ProcessRaise(current_game, p, call_amt, Convert.ToSingle(gc[3].Value, CultureInfo.InvariantCulture) - put_in - call_amt);
                    }
                    break;
                default:
                    base.ProcessPlayerActions(current_game, Matches_RegExPlayerActions);
                    break;
            }
        }
    }
}
