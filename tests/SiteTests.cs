namespace HealthMonitoring.Tests
{
    using System.Diagnostics;
    using System.IO;
    using System.Net;
    using System.Runtime.CompilerServices;
    using System.Threading;

    using Xunit;

    /// <summary>
    /// Serves the sample site with start.sh, as a user does, and reads the log that its page writes.
    /// </summary>
    public class SiteTests
    {
        [Fact]
        public void DefaultPage_LogsItsEventWithTheRequestsContext() {
            string root = Path.GetDirectoryName(Path.GetDirectoryName(SourcePath()));
            string log = Path.Combine(root, "src", "App_Data", "log.txt");
            if (File.Exists(log)) {
                File.Delete(log);
            }

            var site = Process.Start(new ProcessStartInfo("bash", "start.sh") { WorkingDirectory = root, UseShellExecute = false });
            try {
                HttpStatusCode status = 0;
                // The first request waits for the build and for ASP.NET to start and compile the page.
                for (int i = 0; i < 120 && status == 0; i++) {
                    try {
                        using (var response = (HttpWebResponse)WebRequest.Create("http://127.0.0.1:8080/Default.aspx").GetResponse()) {
                            status = response.StatusCode;
                        }
                    } catch (WebException) {
                        Thread.Sleep(1000);
                    }
                }

                Assert.Equal(HttpStatusCode.OK, status);
                Assert.Matches(@"ERROR HealthMonitoring \[none\] \[(?!none\])[^\]]+\] - .*i cannot be less than zero and is currently -1", File.ReadAllText(log));
            } finally {
                // start.sh stops both servers by their ids when it is told to stop.
                Process.Start("kill", site.Id.ToString()).WaitForExit();
                site.WaitForExit();
            }
        }

        /// <summary>
        /// Gives this file's path, which the compiler fills in, to find the repository from.
        /// </summary>
        private static string SourcePath([CallerFilePath] string path = null) {
            return path;
        }
    }
}
