/*
 * Checks the self-diagnosis client against SupportAssistService on the pipe, both through
 * SelfDiagnosisHelper in this process and by starting SelfDiagnosis.exe under mono. Serve answers
 * a set number of pipe connections on a background thread, RunDiagnosis captures the console while
 * the helper runs, and RunProgram returns a process's standard output after requiring exit code
 * zero.
 */
using System.Diagnostics;
using System.Security.Principal;
using Torritix.SupportAssist.Client.Logger;
using Torritix.SupportAssist.Client.PipeCommunication;
using Torritix.SupportAssist.Client.Stubs;
using Xunit;
namespace Torritix.SupportAssist.Client.SelfDiagnosis.Tests
{
    /// <summary>
    /// One class, since the retry counter, the pipe name and the console are shared
    /// </summary>
    public class SelfDiagnosisTests
    {
        private const string RetryLine = "Error occurred while running Self diagnosis!! Retry invoked...";

        private static Thread Serve(string answer, int clients)
        {
            // ServeClient blocks until a client connects, so the loop serves exactly that many
            // connections one after another; IsBackground keeps a still-waiting thread from
            // holding the test process open.
            var service = new Thread(() => { for (int i = 0; i < clients; i++) SupportAssistService.ServeClient(answer); }) { IsBackground = true };
            service.Start();
            return service;
        }

        private static string RunDiagnosis(string answer)
        {
            // The Join below succeeds only if four connections arrive, matching a first attempt
            // plus the three retry lines the tests expect.
            Thread service = Serve(answer, 4);
            var output = new StringWriter();
            Console.SetOut(output);
            new SelfDiagnosisHelper(new CommunicationPipeClientHelper()).StartDiagnosis();
            // Fails the test when fewer connections come within ten seconds, since the thread
            // stays blocked waiting.
            Assert.True(service.Join(TimeSpan.FromSeconds(10)));
            return output.ToString();
        }

        [Fact]
        public void ProgramListsEachServedTestAndLogsTheResponse()
        {
            const string results = "{\"Disk check\":true,\"Network check\":false}";
            string logPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SelfDiagnosis.log");
            // FileLogger appends, so the old log is removed and Contains below sees only this run.
            File.Delete(logPath);
            Thread service = Serve(results, 1);
            string output = RunProgram(AppDomain.CurrentDomain.BaseDirectory, "mono", "SelfDiagnosis.exe");
            Assert.True(service.Join(TimeSpan.FromSeconds(10)));
            Assert.Equal("Disk check\nNetwork check\n", output);
            // results holds no line breaks, so ServeClient sends it unchanged.
            Assert.Contains("Received self diagnosis response as : " + results, File.ReadAllText(logPath));
        }

        [Fact]
        public void ProgramRunsNoDiagnosisForUserWithoutAdministratorRights()
        {
            // A copy that the user nobody can run and log in
            string directory = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "SelfDiagnosis-nobody")).FullName;
            foreach (string file in Directory.GetFiles(AppDomain.CurrentDomain.BaseDirectory))
            {
                File.Copy(file, Path.Combine(directory, Path.GetFileName(file)), true);
            }
            string logPath = Path.Combine(directory, "SelfDiagnosis.log");
            File.Delete(logPath);
            // a+rwX lets any user read and write the copies and enter the folder, so the other
            // user can run the program and create the log.
            RunProgram(directory, "chmod", "-R a+rwX .");
            // Only root can switch to nobody; other users run as themselves and are likewise
            // expected to lack administrator rights.
            string output = Environment.UserName == "root"
                ? RunProgram(directory, "setpriv", "--reuid=nobody --regid=nogroup --clear-groups mono SelfDiagnosis.exe")
                : RunProgram(directory, "mono", "SelfDiagnosis.exe");
            Assert.Equal(string.Empty, output);
            Assert.Contains("You need Administrator privilege to run SelfDiagnosis.exe", File.ReadAllText(logPath));
        }

        private static string RunProgram(string directory, string fileName, string arguments)
        {
            var program = Process.Start(new ProcessStartInfo(fileName, arguments)
            {
                WorkingDirectory = directory,
                RedirectStandardOutput = true,
                UseShellExecute = false
            });
            // Output is read to the end before WaitForExit, so a full output buffer can't leave
            // the child blocked.
            string output = program.StandardOutput.ReadToEnd();
            program.WaitForExit();
            Assert.Equal(0, program.ExitCode);
            return output;
        }

        [Fact]
        public void EmptyAnswerIsRetriedThreeTimes()
        {
            string output = RunDiagnosis(string.Empty);
            Assert.Equal(string.Concat(Enumerable.Repeat(RetryLine + "\n", 3)) + "No response returned by GetSelfDiagnosisResults.\n", output);
        }

        [Fact]
        public void AnswerThatIsNotResultsIsRetriedThreeTimes()
        {
            string output = RunDiagnosis("not json");
            Assert.Equal(string.Concat(Enumerable.Repeat(RetryLine + "\n", 3)) + "Unexpected error while running this task.\n", output);
        }

        [Fact]
        public void AdminCheckIsTrueOnlyForRoot()
        {
            bool isAdmin = new RoleValidator(WindowsIdentity.GetCurrent()).CheckAdminPrivilegesForCurrentUser();
            Assert.Equal(Environment.UserName == "root", isAdmin);
        }

        [Fact]
        public void LineThatCannotBeWrittenIsDropped()
        {
            // The folder missing isn't created here, so the append throws
            // DirectoryNotFoundException, an IOException that FileLogger drops; the test passes
            // when nothing escapes.
            LogManager.GetLogger("Test", Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "missing", "test.log")).Error("dropped");
        }
    }
}
