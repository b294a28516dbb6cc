using System;
using System.IO;

namespace PokerShowdown_WPF
{
    /// <summary>
    /// Appends timestamped messages to the log file; worker threads may log at the same time.
    /// </summary>
    public class Logger
    {
        public static string logfile_path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "PokerShowdown", "PokerShowdown_log.txt");

        private static readonly Logger instance = new Logger();

        private readonly object log_lock = new object();

        private Logger()
        {
            // The folder also holds ps_settings.txt and the database
            Directory.CreateDirectory(Path.GetDirectoryName(logfile_path));
        }

        public static Logger getInstance()
        {
            return instance;
        }

        public void Log(string message)
        {
            lock (log_lock)
            {
                File.AppendAllText(logfile_path, String.Format("{0}: {1}{2}", DateTime.Now, message, Environment.NewLine));
            }
        }
    }
}
