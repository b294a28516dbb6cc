namespace PokerShowdown_WPF
{
    /// <summary>
    /// Name and login of the PokerTracker database to extract hand histories from.
    /// </summary>
    public class DBInfo
    {
        public DBInfo(string name, string user, string password)
        {
            DBName = name;
            DBUserName = user;
            DBPassword = password;
        }

        public string DBName { get; private set; }
        public string DBUserName { get; private set; }
        public string DBPassword { get; private set; }
    }
}
