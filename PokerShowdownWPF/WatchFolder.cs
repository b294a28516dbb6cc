namespace PokerShowdown_WPF
{
    /// <summary>
    /// One entry of the watch folder list; info is what Model reads.
    /// </summary>
    public class WatchFolder
    {
        public WatchFolder(string path, bool enable)
        {
            info = new WatchFolderInfo();
            info.Path = path;
            info.Enable = enable;
        }

        public WatchFolderInfo info { get; private set; }
    }
}
