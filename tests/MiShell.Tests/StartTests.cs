using System.Diagnostics;
using System.IO;
using Xunit;

namespace MiShell.Tests
{
    public class StartTests
    {
        /// <summary>
        /// MiShell.exe started as the README says, with a script and /autostart: Program builds the
        /// window, which loads the script, runs it, saves the journal and ends with $exit's code.
        /// </summary>
        [Fact]
        public void Program_runs_the_script_given_on_the_command_line_and_exits_with_its_code()
        {
            string folder = Path.Combine(Path.GetTempPath(), "mishell-start");
            Directory.CreateDirectory(folder);
            File.Delete(Path.Combine(folder, "MishellJournal.txt"));
            File.WriteAllText(Path.Combine(folder, "start.MiShell"),
                "$call sous\r\n$count 3\r\nboucle:\r\n$journal tour [@MISH_Count]\r\n$djnz boucle\r\n$goto +2\r\n$journal jamais\r\n$savejournal\r\n$exit 3\r\nsous:\r\n$journal sous\r\n$return\r\n");
            var info = new ProcessStartInfo("mono", $"\"{typeof(DaldeTia.MiShell_2020.MiShell).Assembly.Location}\" start.MiShell /autostart")
            {
                WorkingDirectory = folder,
                UseShellExecute = false,
            };
            info.EnvironmentVariables["MONO_IOMAP"] = "all";
            using (var process = Process.Start(info))
            {
                Assert.True(process.WaitForExit(60000));
                Assert.Equal(3, process.ExitCode);
            }
            string journal = File.ReadAllText(Path.Combine(folder, "MishellJournal.txt"));
            Assert.Matches("sous(.|\\s)*tour 3(.|\\s)*tour 2(.|\\s)*tour 1", journal);
            Assert.DoesNotContain("jamais", journal);
        }
    }
}
