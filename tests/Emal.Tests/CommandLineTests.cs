/*
 * Runs the program as a separate mono process for each case and compares its exit code, standard
 * output and standard error, mostly as one tuple. Scripts are written into fresh temporary folders
 * by Runner.Folder. Keyboard and screen cases run inside a terminal through Runner.InTerminal,
 * with input typed after a pause. The glue creator case also compiles the generated class in
 * memory, registers it with an in-process Interpreter and runs a script against it.
 */
using System.CodeDom.Compiler;
using System.IO;
using System.Linq;
using libEmal;
using libEmal.Lexing.Buffer;
using libEmal.Messaging;
using Xunit;

namespace Emal.Tests
{
    /// <summary>
    /// Each use of the program, run from the command line as a user runs it.
    /// </summary>
    public class CommandLineTests
    {
        [Fact]
        public void HelpPrintsTheOptionsAndExits64()
        {
            var run = Runner.Emal(null, null, "--help");
            Assert.Equal(64, run.code);
            // Help exits with 64, not 0, and lists the glue creator's -R option.
            Assert.Contains("-R      use the glue creator tool", run.output);
        }

        [Fact]
        public void ScriptGreetsItsArgumentsLoopsAndReportsErrors()
        {
            string folder = Runner.Folder(
                ("hello.emal", "write(0, 0, \"Ciao \" + argument(0) + \"!\\n\")\ni = 0\nwhile i < Integer(argument(1))\n    i++\n    write(0, 0, Text(i))\n"),
                ("bad.emal", "a = 1\nwrite(0, 0, a + nome)\n"));
            // The words after the file name are argument(0) and argument(1). The loop writes 1, 2
            // and 3 with no separator, hence "123".
            var run = Runner.Emal(folder, null, "hello.emal", "Ada", "3");
            Assert.Equal((0, "Ciao Ada!\n123", ""), run);
            // The script stops with code 65, naming the variable and its line; a missing script
            // gives 66.
            run = Runner.Emal(folder, null, "bad.emal");
            Assert.Equal((65, "error: UndefinedVariable: nome at line 2\n"), (run.code, run.error));
            Assert.Equal(66, Runner.Emal(folder, null, "missing.emal").code);
        }

        [Fact]
        public void StandardInputIsTheScript()
        {
            // With -i the script comes from standard input and "x" is its only argument, so
            // argomenti() gives 1.
            var run = Runner.Emal(null, "write(0, 0, argomento(0) + Text(argomenti()))\n", "-i", "x");
            Assert.Equal((0, "x1"), (run.code, run.output));
        }

        [Fact]
        public void BufferModesParseBlocksModulesOrEverythingBeforeRunning()
        {
            string folder = Runner.Folder(
                ("main.emal", "write(0, 0, \"first \")\ninclude \"faulty.emal\"\n"),
                ("faulty.emal", "write(0, 0, \"faulty \")\nx = (\n"));
            foreach (var (mode, output) in new[] { ("-b", "first faulty "), ("-m", "first "), ("-f", "") }) {
                var run = Runner.Emal(folder, null, mode, "main.emal");
                Assert.Equal((65, output, "error: SyntaxError: an expression is expected at line 2\n"), run);
            }
        }

        [Fact]
        public void VerbosePrintsTheTreeOfEachUnitWithItsModule()
        {
            string folder = Runner.Folder(("main.emal", "x = 1 + 2\n"));
            var run = Runner.Emal(folder, null, "-v", "main.emal");
            // Each level of the tree is indented two spaces under its module line.
            Assert.Equal("module main.emal\n  Assign\n    Name x\n    Binary +\n      Literal 1\n      Literal 2\n", run.output);
        }

        [Fact]
        public void ExampleClassAnswersEveryRouteFromAScript()
        {
            string folder = Runner.Folder(("main.emal", string.Join("\n",
                "write(0, 0, Example.staticProperty + \" \" + Esempio.metodoStatico() + \"\\n\")",
                "e = Example()",
                "write(0, 0, e.instanceProperty + \"\\n\")",
                "e.proprietaIstanza = 5",
                "write(0, 0, e.metodoIstanza(7) + \" \" + Text(e.instanceProperty + e[0]) + \"\\n\")",
                "e[0] = 9",
                "write(0, 0, Text(e[0]) + \"\\n\")",
                "e.missing", "")));
            var run = Runner.Emal(folder, null, "main.emal");
            Assert.Equal("initalValue StaticMethodReturnValue\nHello World\nInstanceMethodReturnValue 12\n9\n", run.output);
            Assert.Equal((65, "error: UndefinedBuiltinMethod at line 8\n"), (run.code, run.error));
        }

        [Fact]
        public void IncludedModuleRunsOnceAndSharesItsVariables()
        {
            // lib.emal is included three times, once inside an if, but runs once: "lib " appears
            // once, and counter, set in lib.emal, is 1 in main.
            string folder = Runner.Folder(
                ("main.emal", "include \"lib.emal\"\nincludi \"lib.emal\"\nif vero\n    include \"lib.emal\"\nwrite(0, 0, Text(counter))\n"),
                ("lib.emal", "counter = 0\ncounter++\nwrite(0, 0, \"lib \")\n"));
            Assert.Equal((0, "lib 1", ""), Runner.Emal(folder, null, "main.emal"));
        }

        [Fact]
        public void TimerTicksThroughWaitUntilStopped()
        {
            string folder = Runner.Folder(("main.emal", string.Join("\n",
                "write(3, 0, 50)", "id = start(3, 0)", "n = 0", "while n < 3", "    if wait().Id == id", "        n++",
                "stop(3, 0, id)", "write(0, 0, Text(read(3, 0)) + Text(n) + Text(read(3, 4) > 0))", "stop(3, 0, id)", "")));
            Assert.Equal((65, "5031", "error: PortError at line 9\n"), Runner.Emal(folder, null, "main.emal"));
        }

        [Fact]
        public void SpeechWritesTheSoundFileAndQueuesItsEvent()
        {
            string folder = Runner.Folder(("main.emal", "write(4, 0, \"ciao\")\nwrite(0, 0, Text(wait().Id) + \" \" + Text(read(4, 0)))\n"));
            // Lists the sound files already present, so exactly one new file can be asserted after
            // the run.
            var files = Directory.GetFiles(Path.GetTempPath(), "emalspeak-*.wav");
            var run = Runner.Emal(folder, null, "main.emal");
            // The queued event's id is Pack(4, 0, 666), and read(4, 0) gives 0.
            Assert.Equal((0, Event.Pack(4, 0, 666) + " 0", ""), run);
            Assert.Single(Directory.GetFiles(Path.GetTempPath(), "emalspeak-*.wav").Except(files));

            // an async speech whose voice program is missing is reported, and the script goes on
            File.WriteAllText(Path.Combine(folder, "main.emal"), "write(4, 1, \"ciao\")\nwrite(0, 0, Text(read(4, 0)))\n");
            // The voice program is moved back in finally, so a failing run does not leave it
            // renamed for later tests.
            File.Move("/opt/emal/bin/emalspeak", "/opt/emal/bin/emalspeak.moved");
            try {
                run = Runner.Emal(folder, null, "main.emal");
            } finally {
                File.Move("/opt/emal/bin/emalspeak.moved", "/opt/emal/bin/emalspeak");
            }
            // The failure goes to standard error while the exit code stays 0 and the script's own
            // output still appears.
            Assert.Equal((0, "0"), (run.code, run.output));
            Assert.StartsWith("error: ", run.error);
        }

        [Fact]
        public void KeyTypedInATerminalComesBackFromWaitAndIsEchoed()
        {
            // the keys are typed while the script is busy, so both wait in the queue
            string folder = Runner.Folder(("main.emal", "k = start(1, 0)\ni = 0\nwhile i < 6000000\n    i++\n"
                + "first = wait()\nev = wait()\nwrite(0, 3, ev)\nwrite(0, 0, \"=\" + first.KeyChar + ev.KeyChar + Text(ev.KeyControl))\n"));
            // The typed "pq" arrives while the loop runs. The echo write(0, 3, ev) prints q, and
            // the last write gives "=pq0" with KeyControl false as 0, so the output holds "q=pq0".
            var run = Runner.InTerminal(folder, "pq", "main.emal");
            Assert.Contains("q=pq0", run.output);
        }

        [Fact]
        public void ScreenSelfTestDrawsItsPatternInATerminal()
        {
            // Runs the screen self-test in a terminal with nothing typed and checks fragments of
            // what it draws with Contains.
            var run = Runner.InTerminal(null, "", "--tscreen");
            Assert.Contains("ciao", run.output);
            Assert.Contains("\u001b[45m\u001b[37m \u001b", run.output);
            Assert.Contains("\u001b[41m\u001b[37m \u001b", run.output);
            Assert.Contains("x", run.output);
        }

        [Fact]
        public void GlueCreatorWritesAClassThatCompilesAndAnswersAScript()
        {
            // Dog.mela has a comment line, a class with an alias and one member of each kind.
            // bad.mela fails at its nameless property line, and a good run prints only the path of
            // the written file.
            string folder = Runner.Folder(("Dog.mela", "// a dog\nclass Dog Cane\nstatic property count\nstatic method create crea\nproperty legs zampe\nmethod bark\n"),
                ("bad.mela", "class Dog\nproperty\n"));
            var run = Runner.Emal(folder, null, "-R", "Dog.mela");
            string source = Path.Combine(folder, "LibDog.cs");
            Assert.Equal((0, source + "\n"), (run.code, run.output));
            run = Runner.Emal(folder, null, "-R", "bad.mela");
            Assert.Equal((65, "error: bad.mela line 2 is not a declaration: property\n"), (run.code, run.error));

            // Compiles the written source in memory against Emal.exe, so the base class and the
            // types it uses resolve; warnings are allowed, but errors fail the test.
            var options = new CompilerParameters { GenerateInMemory = true };
            options.ReferencedAssemblies.AddRange(new[] { "System.dll", "System.Core.dll", Runner.Exe });
            var result = new Microsoft.CSharp.CSharpCodeProvider().CompileAssemblyFromFile(options, source);
            Assert.DoesNotContain(result.Errors.Cast<CompilerError>(), error => !error.IsWarning);

            var interpreter = new Interpreter(Mode.Block);
            // The class is built before Boot, because its constructor registers it and Boot then
            // hands it its frame.
            System.Activator.CreateInstance(result.CompiledAssembly.GetType("libEmal.Library.LibDog"), interpreter.registry);
            interpreter.Boot();
            var output = new StringWriter();
            // Standard output is swapped for a StringWriter to capture what the script writes
            // through the screen port in slot 0, then put back.
            System.Console.SetOut(output);
            Bus.Plug(0, new Ports.ScreenPort());
            // Cane and zampe are the other names of Dog and legs, so Text(d.legs) is 4. count,
            // crea() and bark() still give the generated VoidValue and add nothing inside the
            // brackets.
            int code = interpreter.Run("d = Cane()\nd.zampe = 4\nwrite(0, 0, Text(d.legs) + \"[\" + Dog.count + Dog.crea() + d.bark() + \"]\")\n");
            System.Console.SetOut(new StreamWriter(System.Console.OpenStandardOutput()) { AutoFlush = true });
            Assert.Equal((0, "4[]"), (code, output.ToString()));
        }

        [Fact]
        public void PlayerGetsTheCommandLine()
        {
            // The expected output is the command line itself, with the argument that holds a space
            // back in quotes.
            Assert.Equal((0, "-p game.emal x \"y z\"\n", ""), Runner.Emal(null, null, "-p", "game.emal", "x", "y z"));
        }

        [Theory]
        [InlineData("--tvalue", 97)]
        [InlineData("--tstack", 23)]
        [InlineData("--tpreprocessor", 6)]
        public void SelfTestsPass(string test, int count)
        {
            var run = Runner.Emal(Runner.Folder(), null, test);
            Assert.Equal(1, run.code);
            Assert.DoesNotContain("FAIL", run.output);
            Assert.Equal(count, run.output.Split('\n').Count(line => line.Contains(":PASS")));
        }

        [Fact]
        public void MultikeySelfTestListsTheKeptEntries()
        {
            var run = Runner.Emal(null, null, "--tmultikey");
            // Only the start of the output is compared, up to the line that begins adding a
            // million elements.
            Assert.StartsWith("test0 => #replaced example 0 by primary key\ntest1 => #replaced example 1 by sub key\ntest2 => @ This is the Example 2 @\n"
                + "prova0 => #replaced example 0 by primary key\nprova1 => #replaced example 1 by sub key\nadding 1000000 elements", run.output);
        }
    }
}
