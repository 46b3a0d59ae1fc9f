namespace Torritix.SupportAssist.Client.Logger
{
    /// <summary>
    /// Interface to write the steps of a component to its log
    /// </summary>
    public interface ILogger
    {
        /// <summary>
        /// FileLogger adds the time, the level and the logger's name to each message.
        /// </summary>
        void Debug(string message);
        void Info(string message);
        void Error(string message);
    }
}
