namespace Torritix.SupportAssist.Client.PipeCommunication
{
    /// <summary>
    /// Interface to send requests to a service over a named pipe
    /// </summary>
    public interface ICommunicationPipeClientHelper
    {
        /// <summary>
        /// Send a request as one line and, when asked, read one line of answer
        /// </summary>
        string SendRequest(string request, string pipeName, bool isResponseRequired);

        /// <summary>
        /// Close the pipe of the last request
        /// </summary>
        void ClosePipe();
    }
}
