namespace Torritix.SupportAssist.Client.Logger
{
    /// <summary>
    /// Hands out the loggers of the client's components
    /// </summary>
    public static class LogManager
    {
        /// <summary>
        /// Get a logger that appends to a log file
        /// </summary>
        /// <param name="name">Name of the logger, written on each line</param>
        /// <param name="logFilePath">Log file; when null, the application's name with .log in its base folder</param>
        public static ILogger GetLogger(string name, string logFilePath)
        {
            // Each call makes a new FileLogger. For SelfDiagnosis.exe the default is
            // SelfDiagnosis.log in its folder, the file the tests read.
            logFilePath ??= Path.Combine(AppDomain.CurrentDomain.BaseDirectory,
                Path.GetFileNameWithoutExtension(AppDomain.CurrentDomain.FriendlyName) + ".log");
            return new FileLogger(name, logFilePath);
        }
    }
}
