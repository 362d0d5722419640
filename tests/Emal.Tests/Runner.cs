using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Emal.Tests
{
    /// <summary>
    /// Runs Emal.exe under Mono as a user does, in a folder of its own.
    /// </summary>
    static class Runner
    {
        // the build output, not the test runner's shadow copy, so that emalplayer.exe stands beside it
        public static readonly string Exe = new System.Uri(typeof(global::Emal.Emal).Assembly.CodeBase).LocalPath;

        public static string Folder(params (string name, string text)[] files)
        {
            string folder = Path.Combine(Path.GetTempPath(), "emal-tests-" + Path.GetRandomFileName());
            Directory.CreateDirectory(folder);
            foreach (var file in files)
                File.WriteAllText(Path.Combine(folder, file.name), file.text);
            return folder;
        }

        static string Quote(string argument)
        {
            return argument.Contains(" ") ? "\"" + argument + "\"" : argument;
        }

        /// <summary>
        /// The exit code, standard output and standard error of mono Emal.exe with these arguments.
        /// </summary>
        public static (int code, string output, string error) Emal(string folder, string input, params string[] arguments)
        {
            return Start("mono", folder, input, 0, new[] { Exe }.Concat(arguments).Select(Quote).ToArray());
        }

        /// <summary>
        /// The same, in a terminal of 80x24 (through script), with input typed after a pause.
        /// </summary>
        public static (int code, string output, string error) InTerminal(string folder, string typed, params string[] arguments)
        {
            string command = "stty rows 24 cols 80; mono " + string.Join(" ", new[] { Exe }.Concat(arguments).Select(Quote));
            return Start("script", folder, typed, 1500, "-qec", "'" + command + "'", "/dev/null");
        }

        static (int code, string output, string error) Start(string program, string folder, string input, int pause, params string[] arguments)
        {
            var info = new ProcessStartInfo(program, string.Join(" ", arguments)) {
                WorkingDirectory = folder ?? Path.GetTempPath(),
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            };
            using (var process = Process.Start(info)) {
                var error = process.StandardError.ReadToEndAsync();
                var output = process.StandardOutput.ReadToEndAsync();
                Thread.Sleep(pause);
                process.StandardInput.Write(input ?? "");
                // a terminal keeps its input open while the program runs
                if (pause == 0)
                    process.StandardInput.Close();
                else
                    process.StandardInput.Flush();
                Assert.True(process.WaitForExit(120000), "Emal did not end");
                return (process.ExitCode, output.Result, error.Result);
            }
        }
    }
}
