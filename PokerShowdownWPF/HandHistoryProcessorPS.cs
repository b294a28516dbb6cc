/*
 * Parses hand-history lines for site "PS" in the formats these regexes describe. The constructor
 * registers header patterns with the base class and assigns the per-line patterns, and the
 * overrides receive the resulting matches. ProcessPlayerActions turns one matched action line into
 * updates on the game's Player. When Backwards_Compatible_Mode is 1 it also calls the shared
 * _model, moving chips first (ProcessCall, ProcessBet) and then evaluating (EvaluateBet,
 * EvaluateCall, EvaluateRaise). Game ID and end-timestamp matches change nothing here.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using System.Security.Cryptography;

namespace PokerShowdown_WPF
{
    class HandHistoryProcessorPS : HandHistoryProcessor
    {
        /// <summary>
        /// Every pattern is case-insensitive and anchored to a whole line; the headers are added to
        /// a base list, while each other pattern is assigned to a single base property.
        /// </summary>
        public HandHistoryProcessorPS(Model model)
            : base(model)
        {
            site = "PS";

            // "PokerStars Game*", Stage Changer
            Regex stHeaderRE = new Regex(@"^.*?(PokerStars) (?:Game|Stage|Hand) #([0-9]*):?.*?\(\$?([0-9\.]+)/\$?([0-9\.]+)(?: USD)?\)?.*? - (.*)$", RegexOptions.IgnoreCase);
            // Groups: 1 the site word, 2 the hand number, 3 and 4 the two stake amounts with an
            // optional dollar sign, 5 everything after the first " - " that follows the stakes.
            base.RegExHeaders.Add(stHeaderRE);

            // Poker Academy Stage Changer
            Regex paStHeaderRE = new Regex(@"^.*?(Stage) #([0-9]*):?(.*?)\$([0-9\.]+) - (.*)$", RegexOptions.IgnoreCase);
            // Here group 3 is the text before the single dollar amount in group 4, so this pattern
            // has no second stake and its groups do not line up with the other two headers.
            base.RegExHeaders.Add(paStHeaderRE);

            // "Full Tilt Game*" 
            Regex ftHeaderRE = new Regex(@"^.*?(Full Tilt) (?:Game|Stage|Hand) #([0-9]*):?.*?\(\$?([0-9\.]+)/\$?([0-9\.]+)(?: USD)?\)?.*? - (.*)$", RegexOptions.IgnoreCase);
            // Same groups as the first header, with "Full Tilt" in group 1.
            base.RegExHeaders.Add(ftHeaderRE);

            // Group 1 is the raw end-time text, which ProcessTimestampEnd below does not use.
            RegExGameTimestampEnd = new Regex(@"^Game ended at: (.*)$", RegexOptions.IgnoreCase);
            // Group 1 is the button's seat number, e.g. 4 from a line ending "Seat #4 is the
            // button".
            RegExButtonPosition = new Regex(@"^.*Seat #([0-9]+) is the button$", RegexOptions.IgnoreCase);
            // Groups: seat number, name up to the " (... in chips)" part, chip count, and "out of
            // hand" when present; both "Seat 3: " and "Seat 3 - " match.
            RegExPlayerSeats = new Regex(@"^Seat ([0-9]+)(?:\:| -) (.*?) \(\$?([0-9\.]+) in chips\) ?(out of hand)?.*$", RegexOptions.IgnoreCase);
            // Groups 2 and 3 are the two hole cards; group 1 is the player name.
            RegExDealtTo = new Regex(@"^Dealt to (.*?) \[([0-9a-zA-Z]*) ([0-9a-zA-Z]*)\].*$", RegexOptions.IgnoreCase);

            // Either over $0.25 or 0.25, and the same for chips
            RegExPlayerActions = new Regex(@"^(.*?): (posts the ante|posts small blind|posts big blind|folds|bets|raises|calls|checks|allin|received a card\.|received card:) ?(?:\$?([0-9\.]*))?(?:\$?([0-9\.]*) to \$?([0-9\.]*))?(?:[\(|\[]([0-9a-zA-Z]*)[\)|\]])?( and is all-in)?$", RegexOptions.IgnoreCase);

            // There can be another board that's run it twice
            RegExBoard = new Regex(@"^.*(FLOP|TURN|RIVER).*\[([0-9a-zA-Z]*) ([0-9a-zA-Z]*) ([0-9a-zA-Z]*)(?: ([0-9a-zA-Z]*))?\](?: \[([0-9a-zA-Z]*)\])?$", RegexOptions.IgnoreCase);
            // Groups: name with any button or blind tags skipped, the two shown cards, and the
            // amount won if present, which may contain commas unlike the other amounts here.
            RegExPlayerShows = new Regex(@"^Seat [0-9]+: (.*?) (?:\((?:button|big blind|small blind)\) )*?showed.*\[([0-9a-zA-Z]*) ([0-9a-zA-Z]*)\](?: and won )?(?:\(\$?([0-9,\.]*)\))?.*$", RegexOptions.IgnoreCase);
            // Same as the show pattern, without the winnings group.
            RegExPlayerMucks = new Regex(@"^Seat [0-9]+: (.*?) (?:\((?:button|big blind|small blind)\) )*?mucked.*\[([0-9a-zA-Z]*) ([0-9a-zA-Z]*)\].*$", RegexOptions.IgnoreCase);

            // Group 1 is everything before " collected ", group 2 the amount with any dollar sign
            // dropped.
            RegExPlayerCollects = new Regex(@"^(.*?) collected \$?([0-9\.]*).*$", RegexOptions.IgnoreCase);
            // Group 1 is the first amount after "Total pot"; the rest of the line is not captured.
            RegExPot = new Regex(@"^Total pot \$?([0-9\.]*).*$", RegexOptions.IgnoreCase);
        }

        /// <summary>
        /// Empty override: game-ID matches leave the game unchanged for this site.
        /// </summary>
        protected override void ProcessGameID(Game current_game, MatchCollection Matches_RegExGameID)
        {
        }

        /// <summary>
        /// Also empty, so end-time lines add nothing to the game or to the results.
        /// </summary>
        protected override void ProcessTimestampEnd(Game current_game, MatchCollection Matches_RegExGameTimestampEnd, ProcessingResults results)
        {
        }

        protected override void ProcessPlayerActions(Game current_game, MatchCollection Matches_RegExPlayerActions)
        {
            // Match should always be, because otherwise we wouldn't have called this
            // so don't need to do if(Matches_RegExPlayerActions[0].Success);
            GroupCollection gc = Matches_RegExPlayerActions[0].Groups;
            // Action pattern groups: 1 name, 2 action, 3 the first amount, 4 and 5 the two sides
            // of "X to Y", 6 a card in brackets or parentheses, 7 the "and is all-in" suffix.
            // Groups 3 to 5 use [0-9.]* and can succeed with an empty value, which is why the
            // raise case also checks Length.
            if (gc[1].Success && gc[2].Success)
            {
                // Find player in collection
                string player = gc[1].Value;
                string action = gc[2].Value;
                Player p;
                float amt = 0.0f;
                // The name must match a key in current_game.players exactly, so the player has to
                // be in the dictionary before this line; otherwise parsing stops with an
                // exception.
                if (!current_game.players.TryGetValue(player, out p))
                {
                    throw new Exception("Error finding player, current line: ");
                }
                switch (action)
                {
                    case "posts the ante":
                        if (gc[3].Success)
                        {
                            // InvariantCulture keeps "." as the decimal separator whatever the
                            // machine's locale, so "0.25" parses as 0.25.
                            amt = Convert.ToSingle(gc[3].Value, CultureInfo.InvariantCulture);
                        }
                        else
                        {
                            throw new Exception("Error getting ante amount");
                        }

                        // An all-in ante doesn't set the table's ante
                        if (!gc[7].Success)
                        {
                            current_game.amt_ante = amt;
                        }

                        // With Backwards_Compatible_Mode not 1, antes and blinds are parsed and
                        // checked for an amount but not passed to the model; the ante still sets
                        // amt_ante.
                        if (Backwards_Compatible_Mode == 1)
                        {
                            _model.ProcessCall(current_game, amt, p);
                        }

                        break;
                    case "posts small blind":
                        if (gc[3].Success)
                        {
                            amt = Convert.ToSingle(gc[3].Value, CultureInfo.InvariantCulture);
                        }
                        else
                        {
                            throw new Exception("Error getting small blind amount");
                        }

                        if (Backwards_Compatible_Mode == 1)
                        {
                            _model.ProcessCall(current_game, amt, p);
                        }

                        break;
                    case "posts big blind":
                        if (gc[3].Success)
                        {
                            amt = Convert.ToSingle(gc[3].Value, CultureInfo.InvariantCulture);
                        }
                        else
                        {
                            throw new Exception("Error getting big blind amount");
                        }

                        if (Backwards_Compatible_Mode == 1)
                        {
                            _model.ProcessCall(current_game, amt, p);
                        }

                        break;
                    case "folds":
                        // The fold is recorded in every mode, unlike the money actions below,
                        // which break out at once unless Backwards_Compatible_Mode is 1.
                        p.folded = 1;
                        break;
                    case "bets":
                        if (Backwards_Compatible_Mode != 1)
                        {
                            break;
                        }

                        if (gc[3].Success)
                        {
                            amt = Convert.ToSingle(gc[3].Value, CultureInfo.InvariantCulture);
                        }
                        else
                        {
                            throw new Exception("Error getting bet amount");
                        }

                        // ProcessBet moves the chips before EvaluateBet runs, and evaluation is
                        // skipped for a zero amount or a player not marked processable.
                        _model.ProcessBet(current_game, amt, p);

                        // Ignore all in bets
                        if (p.processable && amt != 0)
                        {
                            _model.EvaluateBet(current_game, amt, p);
                        }
                        break;
                    case "raises":
                        if (Backwards_Compatible_Mode != 1)
                        {
                            break;
                        }

                        // Tried first because "raises $4 to $6" puts the increment 4 in group 3;
                        // "raises to $6" leaves group 3 empty and falls through to group 5.
                        if (gc[3].Success && gc[3].Value.Length > 0)
                        {
                            amt = Convert.ToSingle(gc[3].Value, CultureInfo.InvariantCulture);
                        }
                        else if (gc[5].Success && gc[5].Value.Length > 0)
                        {
                            // "raises to Y" gives only the player's total in the round, antes
                            // aside: what was already put in this round and what is owed are
                            // taken off. Example: facing $2, "raises to $6" gives a raise of 4.
                            amt = Convert.ToSingle(gc[5].Value, CultureInfo.InvariantCulture) - PutInThisRound(current_game, p) - p.bet_to_be_called;
                        }
                        else
                        {
                            throw new Exception("Error getting raise amount");
                        }
                        // The owed amount is captured before the model calls and is passed as the
                        // call part: facing $2, "raises $4 to $6" gives call_amt 2 and raise_amt
                        // 4.
                        float call_amt = p.bet_to_be_called;
                        // call_amt and raise_amt are in scope for the whole switch block and are
                        // reused by the allin case, so moving these declarations into a nested
                        // block breaks that case.
                        float raise_amt = amt;

                        _model.ProcessCall(current_game, call_amt, p);
                        _model.ProcessBet(current_game, raise_amt, p);

                        // Ignore all in bets
                        if (p.processable && amt != 0)
                        {
                            _model.EvaluateRaise(current_game, call_amt, raise_amt, p);
                        }
                        break;
                    case "calls":
                        if (Backwards_Compatible_Mode != 1)
                        {
                            break;
                        }

                        if (gc[3].Success)
                        {
                            amt = Convert.ToSingle(gc[3].Value, CultureInfo.InvariantCulture);
                        }
                        else
                        {
                            throw new Exception("Error getting call amount");
                        }

                        _model.ProcessCall(current_game, amt, p);

                        // Ignore sb calls
                        // Shortstacked calls when the amount to be called is the big blind
                        // Ignore if in the first round and the bet size equals the big blind because of a possible shortstacked player
                        if (current_game.round > GameRound.Preflop || (current_game.round == GameRound.Preflop && amt > current_game.amt_bb))
                        {
                            // Ignore all in calls
                            if (p.processable && amt != 0)
                            {
                                // Only calls after preflop, or preflop calls larger than amt_bb,
                                // reach this point: with a big blind of 2, a preflop call of 2 is
                                // never evaluated, one of 6 is, and so is any nonzero call on a
                                // later street.
                                _model.EvaluateCall(current_game, amt, p);
                            }
                        }
                        break;
                    case "checks":
                        // do nothing 
                        break;
                    case "allin":
                        if (Backwards_Compatible_Mode != 1)
                        {
                            break;
                        }

                        if (gc[3].Success)
                        {
                            amt = Convert.ToSingle(gc[3].Value, CultureInfo.InvariantCulture);
                        }
                        else
                        {
                            throw new Exception("Error getting allin amount");
                        }

                        // An all-in is read three ways: nothing owed makes it a bet, an amount up
                        // to the owed sum makes it a call, and anything more is split. Owing 3 and
                        // going all-in for 10 gives a call of 3 and a raise of 7.
                        if (p.bet_to_be_called == 0)
                        {
                            _model.ProcessBet(current_game, amt, p);

                            if (p.processable && amt != 0)
                            {
                                _model.EvaluateBet(current_game, amt, p);
                            }
                        }
                        else if (amt <= p.bet_to_be_called)
                        {
                            _model.ProcessCall(current_game, amt, p);

                            if (p.processable && amt != 0)
                            {
                                _model.EvaluateCall(current_game, amt, p);
                            }
                        }
                        else
                        {
                            call_amt = p.bet_to_be_called;
                            raise_amt = amt - p.bet_to_be_called;
                            _model.ProcessCall(current_game, call_amt, p);
                            _model.ProcessBet(current_game, raise_amt, p);

                            if (p.processable && amt != 0)
                            {
                                _model.EvaluateRaise(current_game, call_amt, raise_amt, p);
                            }
                        }
                        p.allin = 1;

                        // Sanity check
                        if (p._chip_count != 0)
                        {
                            // This is an exact float comparison, so the model calls above have to
                            // leave _chip_count at exactly 0, or the whole line fails.
                            throw new Exception("Chip count != 0 after allin");
                        }
                        break;
                    case "received a card.":
                    case "receives card:":
                        break;
                    case "received card:":
                        // Dealt to processing does not give us the player_id, so we have to put it here
                        // Only add it if we haven't already added it
                        if(gc[6].Success && !String.IsNullOrEmpty(gc[6].Value))
                        {
                            // "10" is rewritten as "T" both for the check and for the add, so
                            // "10h" is stored as "Th" and a card already held is not added twice.
                            if(!(current_game.players[player].hole_cards.Contains(gc[6].Value.Replace("10", "T"))))
                            {
                                current_game.players[player].hole_cards.Add(gc[6].Value.Replace("10", "T"));
                            }
                        }

                        break;
                }
            }
            else
            {
                // Reached when the name or action group is missing, and it stops processing of
                // this line with an exception.
                throw new Exception("Error reading player actions");
            }
        }
    }
}
