/*
 * Sends one request line to a named pipe server on this machine and, when asked, reads one answer
 * line back; the connection stays open after SendRequest until ClosePipe disposes it.
 */
using System.IO.Pipes;
using Torritix.SupportAssist.Client.Logger;
namespace Torritix.SupportAssist.Client.PipeCommunication
{
    /// <summary>
    /// Class to send requests to a service on this machine over a named pipe
    /// </summary>
    public class CommunicationPipeClientHelper : ICommunicationPipeClientHelper
    {
        private readonly ILogger Logger = LogManager.GetLogger("CommunicationPipeClientHelper", null);
        private const int ConnectTimeoutMilliseconds = 5000;
        private NamedPipeClientStream _pipeClient;

        public string SendRequest(string request, string pipeName, bool isResponseRequired)
        {
            Logger.Debug(">> SendRequest");
            _pipeClient = new NamedPipeClientStream(".", pipeName, PipeDirection.InOut);
            // Throws TimeoutException when no server accepts within five seconds.
            _pipeClient.Connect(ConnectTimeoutMilliseconds);
            // AutoFlush pushes the line to the server before the read below, which could otherwise
            // wait on a request still buffered.
            new StreamWriter(_pipeClient) { AutoFlush = true }.WriteLine(request);
            return isResponseRequired ? new StreamReader(_pipeClient).ReadLine() : string.Empty;
        }

        public void ClosePipe()
        {
            Logger.Debug(">> ClosePipe");
            _pipeClient?.Dispose();
        }
    }
}
