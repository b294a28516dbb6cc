/*
 * Collects counters and timings for one processing run and formats them as a multi-line report.
 * Nothing here computes rates or percentages, so whoever fills the object sets games_per_second
 * and cache_hit_percentage along with the counts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media.Animation;

namespace PokerShowdown_WPF
{
    public class ProcessingResults
    {
        /// <summary>
        /// Only its Count reaches the report; ToString does not print the messages themselves.
        /// </summary>
        public List<string> exceptions;
        public TimeSpan processing_time;
        public int number_showdowns_to_be_added;
        public int number_inserts;
        public int number_updates;
        public int number_showdowns_found;
        public int duplicate_games;
        public int cache_hits;
        public int cache_misses;
        /// <summary>
        /// The report prints this as the caller computes it, so 85 hits out of 100 stored as 85
        /// prints as "85.000000%".
        /// </summary>
        public float cache_hit_percentage;
        public int number_games_processed;
        /// <summary>
        /// This, not number_games_processed, is the game count in the report's first line, beside
        /// games_per_second.
        /// </summary>
        public int total_number_games;
        public float games_per_second;
        public int number_files_processed;
        public int number_files_moved;

        /// <summary>
        /// Every count starts at zero and the exception list starts empty, so ToString works on a
        /// fresh object; processing_time defaults to zero.
        /// </summary>
        public ProcessingResults()
        {
            exceptions = new List<string>();
            number_showdowns_found = 0;
            number_showdowns_to_be_added = 0;
            number_inserts = 0;
            number_updates = 0;
            duplicate_games = 0;
            cache_hits = 0;
            cache_misses = 0;
            cache_hit_percentage = 0.0f;
            number_games_processed = 0;
            total_number_games = 0;
            games_per_second = 0.0f;
            number_files_processed = 0;
            number_files_moved = 0;
        }

        /// <summary>
        /// Lines are joined with a bare newline character, and number_games_processed is not
        /// printed.
        /// </summary>
        public override string ToString()
        {
            // The minutes are the whole run's, hours included: 1:05:03 prints as "65 minutes, 03
            // seconds". The hit percentage is printed as stored, with six decimals and no scaling.
            return string.Format("Processing Time: {0:00} minutes, {1:00} seconds, for {2} games ({3} games/sec)\n", (int)processing_time.TotalMinutes, processing_time.Seconds, total_number_games, games_per_second) +
                string.Format("Cache Hits: {0}, Cache Misses: {1} ({2:F6}% hit percentage)\n", cache_hits, cache_misses, cache_hit_percentage) +
                string.Format("Number Files Processed: {0}\n", number_files_processed) + string.Format("Number Files Moved: {0}\n", number_files_moved) +
                string.Format("Number Games (that went to showdown) Found: {0}\n", number_showdowns_found) + string.Format("Number Showdowns To Be Added: {0}\n", number_showdowns_to_be_added) +
                string.Format("Number Showdowns Added: {0}\n", number_inserts) + string.Format("Number Showdowns Updated: {0}\n", number_updates) +
                string.Format("Number Duplicates Detected: {0}\n", duplicate_games) + string.Format("Number Exceptions: {0}\n", exceptions.Count);
        }
    }
}
