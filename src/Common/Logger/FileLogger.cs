namespace Torritix.SupportAssist.Client.Logger
{
    /// <summary>
    /// Logger that appends one line a call to a log file
    /// </summary>
    internal class FileLogger : ILogger
    {
        /// <summary>
        /// Shared by all loggers, so that lines from several threads don't mix
        /// </summary>
        private static readonly object _writeLock = new();
        private readonly string _name;
        private readonly string _logFilePath;

        public FileLogger(string name, string logFilePath)
        {
            _name = name;
            _logFilePath = logFilePath;
        }

        public void Debug(string message) => Write("DEBUG", message);

        public void Info(string message) => Write("INFO", message);

        public void Error(string message) => Write("ERROR", message);

        private void Write(string level, string message)
        {
            // A missing folder throws DirectoryNotFoundException, an IOException, so that line is
            // dropped too.
            try
            {
                lock (_writeLock)
                {
                    // Each call opens, appends and closes the file, so it is never held open
                    // between lines. The time is local, to the millisecond.
                    File.AppendAllText(_logFilePath, $"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} {level} {_name} - {message}{Environment.NewLine}");
                }
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
            {
                // A line that can't be written is dropped: logging never stops the program
            }
        }
    }
}
