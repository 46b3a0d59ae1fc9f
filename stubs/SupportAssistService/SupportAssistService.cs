// Stand-in for the SupportAssist service (SAC), a Windows host program that this repository doesn't hold.
// It answers RunSelfDiagnosisTests requests on the pipe SACCommunicationPipe with the results file named by its first argument.
using System.IO.Pipes;
using System.Text.Json;
using Torritix.SupportAssist.Client.DomainModel;
namespace Torritix.SupportAssist.Client.Stubs
{
    /// <summary>
    /// Stand-in SupportAssist service, serving one client at a time
    /// </summary>
    public static class SupportAssistService
    {
        private const string RunSelfDiagnosisTestsString = "RunSelfDiagnosisTests";

        /// <summary>
        /// Serve clients until stopped, reading the results file anew for each
        /// </summary>
        /// <param name="args">The results file: a JSON object, test name to true/false</param>
        private static void Main(string[] args)
        {
            while (true)
            {
                ServeClient(File.ReadAllText(args[0]));
            }
        }

        /// <summary>
        /// Wait for one client, read its request line and answer it with one line
        /// </summary>
        /// <param name="selfDiagnosisResults">The answer to a RunSelfDiagnosisTests request</param>
        public static void ServeClient(string selfDiagnosisResults)
        {
            using var pipeServer = new NamedPipeServerStream("SACCommunicationPipe", PipeDirection.InOut, 1);
            pipeServer.WaitForConnection();
            ClientRequest clientRequest = JsonSerializer.Deserialize<ClientRequest>(new StreamReader(pipeServer).ReadLine());
            string answer = clientRequest.RequestType == RunSelfDiagnosisTestsString ? selfDiagnosisResults.Replace('\r', ' ').Replace('\n', ' ') : string.Empty;
            new StreamWriter(pipeServer) { AutoFlush = true }.WriteLine(answer);
        }
    }
}
