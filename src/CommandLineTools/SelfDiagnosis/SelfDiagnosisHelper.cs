/*
 * Fetches self diagnosis results over the communication pipe and prints them to the console.
 * StartDiagnosis calls GetSelfDiagnosisResults, which sends a serialized request, closes the pipe
 * in the background and retries on a blank reply. StartDiagnosis then reads the JSON reply as test
 * names mapped to pass or fail and prints each name in green or red. Both methods retry after a
 * ten second wait and share one static counter, so their retries draw on a common limit of three.
 */
using Torritix.SupportAssist.Client.DomainModel;
using Torritix.SupportAssist.Client.Logger;
using Torritix.SupportAssist.Client.PipeCommunication;
using Torritix.SupportAssist.Client.SelfDiagnosis.Interfaces;
using System.Runtime.Versioning;
using System.Text.Json;
namespace Torritix.SupportAssist.Client.SelfDiagnosis
{
    /// <summary>
    /// Class to Self Diagnosis Helper
    /// </summary>
    [SupportedOSPlatform("windows")]
    public class SelfDiagnosisHelper : ISelfDiagnosisHelper
    {
        /// <summary>
        /// The ILog instance of this class
        /// </summary>
        private readonly Logger.ILogger Logger = LogManager.GetLogger("SelfDiagnosisHelper", null);
        private readonly ICommunicationPipeClientHelper _communicationPipeClientHelper;
        /// <summary>
        /// Keeps its previous contents when a reply is blank; it starts empty, so a first blank
        /// reply prints nothing.
        /// </summary>
        private Dictionary<string, bool> selfDiagnosisResultValues = new();
        /// <summary>
        /// Static, so the count is shared by both methods and every instance; Interlocked keeps
        /// each update atomic.
        /// </summary>
        private static volatile int retryCount = 0;
        private const string RunSelfDiagnosisTestsString = "RunSelfDiagnosisTests";

        public SelfDiagnosisHelper(ICommunicationPipeClientHelper communicationPipeClientHelper)
        {
            _communicationPipeClientHelper = communicationPipeClientHelper;
        }
        public void StartDiagnosis()
        {
            Logger.Debug(">> StartDiagnosis");
            try
            {
                Logger.Debug($"Retry counter: {retryCount}");

                string selfDiagnosisResults = GetSelfDiagnosisResults();
                if (!string.IsNullOrWhiteSpace(selfDiagnosisResults))
                {
                    // Malformed JSON throws here and is handled by the retry branch below.
                    selfDiagnosisResultValues = JsonSerializer.Deserialize<Dictionary<string, bool>>(selfDiagnosisResults);
                }

                foreach (KeyValuePair<string, bool> result in selfDiagnosisResultValues)
                {
                    Console.ForegroundColor = result.Value ? ConsoleColor.Green : ConsoleColor.Red;
                    Console.WriteLine(result.Key);
                    Console.ForegroundColor = ConsoleColor.White;
                }
            }
            catch (Exception ex)
            {
                // The counter is shared, so retries already used in GetSelfDiagnosisResults count
                // against this limit. For example, a reply that arrived with the count at 2 leaves
                // only one retry for a parse failure.
                Interlocked.Increment(ref retryCount);
                if (retryCount <= 3)
                {
                    Console.WriteLine("Error occurred while running Self diagnosis!! Retry invoked...");
                    Thread.Sleep(TimeSpan.FromSeconds(10)); //Wait for 10 seconds
                    Console.ForegroundColor = ConsoleColor.White; // There is a scenario where exception re-throws from getSelfDiagnosisResults
                    // The recursive call repeats the whole diagnosis, including a fresh pipe
                    // request.
                    StartDiagnosis();
                }
                else
                {
                    Console.ForegroundColor = ConsoleColor.Red;
                    Logger.Error("Error occured in StartDiagnosis: " + ex.Message);
                    Console.WriteLine("Unexpected error while running this task.");
                    Console.ForegroundColor = ConsoleColor.White;
                }
            }
            // Reset on every exit path so the next run starts with a full retry budget; nested
            // recursive calls each reset it as they return.
            Interlocked.Exchange(ref retryCount, 0);
            Logger.Debug("<< StartDiagnosis");
        }

        /// <summary>
        /// Get the Self Diagnosis test results
        /// </summary>
        /// <returns>List of Diagnosis test results</returns>
        public string GetSelfDiagnosisResults()
        {
            Logger.Debug(">> GetSelfDiagnosisResults");

            string diagnosisResult = string.Empty;
            try
            {

                // The request carries only its type name and is serialized to JSON before sending.
                ClientRequest clientRequest = new()
                {
                    RequestType = RunSelfDiagnosisTestsString
                };

                //Get the REsult from SAC
                diagnosisResult = _communicationPipeClientHelper.SendRequest(JsonSerializer.Serialize(clientRequest), "SACCommunicationPipe", true);

                this.Logger.Debug($"diagnosisResult - {diagnosisResult}");
            }
            catch
            {
                // Any failure in building or sending the request becomes an empty result, which
                // the check below treats like a blank reply.
                diagnosisResult = string.Empty;
            }
            finally
            {
                // Runs for success and failure alike; the close is queued on the thread pool and
                // not awaited.
                Task.Run(() => { _communicationPipeClientHelper.ClosePipe(); });
            }

            if (string.IsNullOrWhiteSpace(diagnosisResult)) //To Retry when SC is running and Self diagnosis task is in progress
            {
                // Each blank reply raises the counter to 1, 2 and then 3, with a retry each time,
                // so up to four requests are made. At 4 the method gives up, resets the counter
                // and returns the empty string.
                Interlocked.Increment(ref retryCount);
                if (retryCount <= 3)
                {
                    Console.WriteLine("Error occurred while running Self diagnosis!! Retry invoked...");
                    Thread.Sleep(TimeSpan.FromSeconds(10)); //Wait for 10 seconds
                    Console.ForegroundColor = ConsoleColor.White; // There is a scenario where exception re-throws from getSelfDiagnosisResults
                    diagnosisResult = GetSelfDiagnosisResults();
                }
                else
                {
                    Console.ForegroundColor = ConsoleColor.Red;
                    Console.WriteLine("No response returned by GetSelfDiagnosisResults.");
                    Interlocked.Exchange(ref retryCount, 0);
                    Console.ForegroundColor = ConsoleColor.White;
                }
            }
            // Logged even when empty; StartDiagnosis then skips parsing.
            Logger.Info("Received self diagnosis response as : " + diagnosisResult);
            return diagnosisResult;
        }
    }
}
