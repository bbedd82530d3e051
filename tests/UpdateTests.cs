using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Xunit;

namespace Escort.UpdateTool
{
    public class UpdateTests
    {
        private string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());

        private string Tool(string file)
        {
            return Path.Combine(dir, "tool", file);
        }

        private string Server(string file)
        {
            return Path.Combine(dir, "server", "7", file);
        }

        private static void Save(string path, string text)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, text);
        }

        // Runs the built Update.exe as users do, from its own folder, against a file:// update server.
        private Process RunTool(string args)
        {
            // The local script only creates an empty marker, while the server copy writes
            // "updated". A marker reading "updated" therefore proves the downloaded script was the
            // one restarted.
            Save(Tool("App.sh"), "#!/bin/sh\ntouch \"$(dirname \"$0\")/marker\"\n");
            Process.Start("chmod", "+x " + Tool("App.sh")).WaitForExit();
            File.Copy(typeof(CustomTraceListener).Assembly.Location, Tool("Update.exe"));
            // The UpdateUrl value is the server folder's file URI with a trailing slash, so the id
            // and file names append directly.
            Save(Tool("Update.exe.config"), String.Format("<configuration><appSettings><add key=\"UpdateUrl\" value=\"{0}/\" /></appSettings></configuration>", new Uri(Path.Combine(dir, "server")).AbsoluteUri));

            ProcessStartInfo info = new ProcessStartInfo("mono", "Update.exe " + args);
            info.WorkingDirectory = Tool(String.Empty);
            info.UseShellExecute = false;
            // Moves the per-user config folder under dir, which is where Log expects the tool's
            // log file.
            info.EnvironmentVariables["XDG_CONFIG_HOME"] = dir;
            Process process = Process.Start(info);
            process.WaitForExit();
            return process;
        }

        private string Log()
        {
            return File.ReadAllText(Path.Combine(dir, "Escort", "AutoUpdateTool", "AutoUpdateTool.txt"));
        }

        private bool MarkerWritten()
        {
            // The restarted script runs after the tool has exited, so this polls up to 50 times at
            // 100 ms, about five seconds.
            for (int i = 0; i < 50 && !File.Exists(Tool("marker")); i++)
            {
                Thread.Sleep(100);
            }
            return File.Exists(Tool("marker"));
        }

        [Fact]
        public void UpdatesTheFilesAndRestartsTheProgram()
        {
            // The blank line checks that empty entries are skipped, and "sub/data.txt" checks that
            // a missing subfolder is created.
            Save(Server("files.txt"), "App.sh\n\nsub/data.txt\n");
            Save(Server("App.sh"), "#!/bin/sh\necho updated > \"$(dirname \"$0\")/marker\"\n");
            Save(Server("sub/data.txt"), "data v2");

            Assert.Equal(0, RunTool("7 App.sh 1").ExitCode);

            Assert.Equal("data v2", File.ReadAllText(Tool("sub/data.txt")));
            Assert.Contains("AutoUpdateTool", Log());
            Assert.Contains("strProgram: App.sh", Log());
            Assert.True(MarkerWritten());
            Assert.Equal("updated\n", File.ReadAllText(Tool("marker")));
        }

        [Fact]
        public void BadRestartFlagFallsBackToProgramZeroAndLogsTheMissingList()
        {
            Save(Server("files.txt"), "App.sh\n");

            Assert.Equal(0, RunTool("7 App.sh x").ExitCode);

            Assert.Contains("strProgram: App.sh", Log());
            // The log records a URL for program 0, where no files.txt exists. The run therefore
            // fails before any restart, yet still exits with code 0.
            Assert.Contains("0/files.txt", Log());
            Assert.False(MarkerWritten());
        }
    }
}
