/*
 * Runs the self diagnosis command line tool. Main builds the pipe client and the diagnosis helper,
 * then checks whether the current Windows identity is an administrator. Only an administrator gets
 * the diagnosis run. Anyone else gets a log entry, and the process ends. Exceptions from the run
 * are logged in Main, and exceptions on other threads go to the domain handler.
 */
using Torritix.SupportAssist.Client.Logger;
using Torritix.SupportAssist.Client.PipeCommunication;
using Torritix.SupportAssist.Client.SelfDiagnosis.Interfaces;
using System.Runtime.Versioning;
using System.Security.Principal;
namespace Torritix.SupportAssist.Client.SelfDiagnosis
{
    [SupportedOSPlatform("windows")]
    public static class Program
    {
        private static readonly ILogger Logger = LogManager.GetLogger("SelfDiagnosis-Program", null);

        /// <summary>
        /// Self Diagnosis helper instance
        /// </summary>
        private static ISelfDiagnosisHelper SelfDiagnosisHelper { get; set; }

        /// <summary>
        /// Created in Main when not already set and passed to the diagnosis helper, so both use the
        /// same pipe client.
        /// </summary>
        private static ICommunicationPipeClientHelper CommunicationPipeClientHelper { get; set; }

        /// <summary>
        /// Start the Self Diagnosis
        /// </summary>
        private static void StartSelfDiagnosis()
        {
            SelfDiagnosisHelper.StartDiagnosis();
        }
        /// <summary>
        /// Method to handle unhandled exceptions and log them
        /// </summary>
        /// <param name="sender">Represents the entity that raised the event</param>
        /// <param name="e"> event data</param>
        private static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            // Convert.ToString turns a null exception object into an empty string instead of
            // throwing inside the handler.
            Logger.Error("Unhandled exception caught with exception details " + Convert.ToString(e.ExceptionObject));
        }
        [SupportedOSPlatform("windows")]
        [STAThread]
        private static void Main(string[] args)
        {
            // Use provided instance of CommunicationPipeClientHelper, or create new one
            CommunicationPipeClientHelper ??= new CommunicationPipeClientHelper();
            // Must follow the pipe client line, because the helper is built around that instance.
            SelfDiagnosisHelper ??= new SelfDiagnosisHelper(CommunicationPipeClientHelper);

            IRoleValidator roleValidator = new RoleValidator(WindowsIdentity.GetCurrent());

            // Attach CurrentDomain_UnhandledException to get unhandled exceptions of child thread as well.
            AppDomain.CurrentDomain.UnhandledException -= CurrentDomain_UnhandledException;
            AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;
            Logger.Info("SelfDiagnosis Command Line : Invocation Started");

            try
            {
                // A non-administrator only gets a log entry; no diagnosis runs, and Main still
                // logs completion.
                if (!roleValidator.CheckAdminPrivilegesForCurrentUser())
                {
                    Logger.Info("You need Administrator privilege to run SelfDiagnosis.exe");
                }
                else
                {
                    StartSelfDiagnosis();
                }
            }
            catch (Exception ex)
            {
                // The console colour is reset to white afterwards so later output is not left red.
                Console.ForegroundColor = ConsoleColor.Red;
                Logger.Error("Unexpected error occurred in Self Diagnosis Command line : " + ex.Message);                
                Console.ForegroundColor = ConsoleColor.White;
            }
            Logger.Info("SelfDiagnosis Command Line : Invocation Completed");
        }
    }
}
