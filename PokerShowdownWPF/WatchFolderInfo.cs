using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace PokerShowdown_WPF
{
    /// <summary>
    /// A folder the hand histories are imported from; processed files move to its "processed"
    /// subfolder.
    /// </summary>
    public class WatchFolderInfo
    {
        public string Path { get; set; }
        public bool Enable { get; set; }
        public bool Rescan { get; set; }

        /// <summary>
        /// The hand-history files in the folder itself, not in its processed subfolder, which is
        /// created here when missing.
        /// </summary>
        public List<string> GetFiles()
        {
            Directory.CreateDirectory(System.IO.Path.Combine(Path, "processed"));
            return Directory.GetFiles(Path, "*.txt", SearchOption.TopDirectoryOnly).ToList();
        }
    }
}
