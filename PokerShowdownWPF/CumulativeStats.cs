/*
 * Holds one player's running statistics for one site as plain settable values. The constructors
 * zero the counters, GetKey joins Site and PlayerName into a lookup key, and CompareTo orders
 * records newest first by Timestamp_sort, then by larger NS. No property computes anything from
 * another, so whatever fills a record must keep related values consistent itself.
 */
using System;
using System.Runtime.CompilerServices;

namespace PokerShowdown_WPF
{
    /// <summary>
    /// Cumulative statistics of one player on one site, as held in the statistics cache.
    /// </summary>
    public class CumulativeStats : IComparable<CumulativeStats>
    {
        /// <summary>
        /// Neither constructor touches these four public fields, so they start at the float default
        /// of 0.
        /// </summary>
        public float abb_cw;
        public float abb_ow;
        public float aso_cw;
        public float aso_ow;

        /// <summary>
        /// Runs the parameterless constructor first, so every counter is zeroed before Site is set;
        /// PlayerName stays null until assigned.
        /// </summary>
        public CumulativeStats(string site) : this()
        {
            Site = site;
        }

        /// <summary>
        /// PlayerName, Site and Timestamp are left null here; NRIBHA, NRIBHB, ABB_F and ASO_F are
        /// not set but still default to zero.
        /// </summary>
        public CumulativeStats()
        {
            NS = 0;
            NW = 0;

            NAS = 0;

            AEXWP = 0.0f;
            EXNW = 0.0f;

            SD = 0.0f;
            NSD = 0.0f;
            PC = 0.0f;

            NBB = 0;
            NBB_O = 0;
            BBP = 0.0f;

            NSO = 0;
            NSO_O = 0;
            SOP = 0.0f;

            LF1 = 0.0f;
            LF2 = 0.0f;
            LF3 = 0.0f;
            LF4 = 0.0f;
            LF = 0.0f;
        }

        // These next two are functionally speaking the unique key of this record
        public string PlayerName
        {
            get;
            set;
        }
        public string Site
        {
            get;
            set;
        }

        public int NS
        {
            get;
            set;
        }

        // NW/NS
        public float AEXWP
        {
            get;
            set;
        }

        public int NW
        {
            get;
            set;
        }

        // NAS
        public int NAS
        {
            get;
            set;
        }

        // EXNW/NS
        public float EXNW
        {
            get;
            set;
        }

        public float LF1
        {
            get;
            set;
        }

        public float SD
        {
            get;
            set;
        }

        public float NSD
        {
            get;
            set;
        }

        public float PC
        {
            get;
            set;
        }

        public int NBB
        {
            get;
            set;
        }

        public int NBB_O
        {
            get;
            set;
        }

        public float BBP
        {
            get;
            set;
        }

        public int NSO
        {
            get;
            set;
        }

        public int NSO_O
        {
            get;
            set;
        }

        public float SOP
        {
            get;
            set;
        }

        public float LF2
        {
            get;
            set;
        }

        public float ABB_F
        {
            get;
            set;
        }

        public float ASO_F
        {
            get;
            set;
        }

        public float LF3
        {
            get;
            set;
        }

        // Final LF
        public float LF
        {
            get;
            set;
        }

        public int NRIBHA
        {
            get;
            set;
        }

        public int NRIBHB
        {
            get;
            set;
        }

        public float LF4
        {
            get;
            set;
        }

        public string Timestamp
        {
            get;
            set;
        }
        /// <summary>
        /// CompareTo uses only this value, not the Timestamp string; left unset it is
        /// DateTime.MinValue, so such records sort after all dated ones.
        /// </summary>
        public DateTime Timestamp_sort
        {
            get;
            set;
        }

        // Unique key for sites and players
        public string GetKey()
        {
            // Joins the two values with no separator, so Site "PS" and PlayerName "Bob" give
            // "PSBob"; a null part formats as an empty string.
            return String.Format("{0}{1}", Site, PlayerName);
        }

        /// <summary>
        /// Sorting a list ascending with this puts the newest record first. For equal timestamps,
        /// NS 10 sorts before NS 4, and equal NS returns 0; a null argument throws on the first
        /// comparison.
        /// </summary>
        public int CompareTo(CumulativeStats cs)
        {
            // Newer timestamps come first, then the higher NS
            if (Timestamp_sort > cs.Timestamp_sort)
                return -1;
            else if (Timestamp_sort < cs.Timestamp_sort)
                return 1;
            else if (NS > cs.NS)
                return -1;
            else if (NS < cs.NS)
                return 1;
            else
                return 0;
        }

    }
}
