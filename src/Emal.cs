/*
 * Parses the emal command line into a run mode and options, then prints usage, hands the raw
 * command tail to a separate player executable, runs the glue creator on one file, runs a unit
 * test, or boots an interpreter and executes a script from a file or standard input. Run depends
 * on ParseCommandLine having set runMode, inputFile, testMode, bufferMode, the two flags and the
 * pass-through list. Option matching stops at the first argument that is not a known option, and
 * every argument from there on is positional. Run's return value becomes the process exit code.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;
using libEmal;
using libEmal.Library;
using libEmal.Lexing.Buffer;
using libEmal.Messaging;


namespace Emal
{
    public class Emal
    {
        RunMode    runMode       = RunMode.Interactive;

        /// <summary>
        /// Set from a positional argument: in the default mode only the first one, in GlueCreator
        /// mode each one, so the last wins.
        /// </summary>
        FileInfo   inputFile     = null;
        UnitTest.TestMode testMode      = UnitTest.TestMode.Nothing;

        /// <summary>
        /// Chosen by -b, -m or -f, with the last one winning; Run forces Block when neither a file
        /// nor -i was given.
        /// </summary>
        Mode       bufferMode    = Mode.Block;
        
        bool       isVerbose     = false;
        /// <summary>
        /// Set by -p; Run checks it right after the usage check, so it takes precedence over -R,
        /// the test options and script execution.
        /// </summary>
        bool       isEmalPlayer  = false;

        enum RunMode
        {
            GlueCreator, Usage, Interactive, StandardInput, File
        }

        /// <summary>
        /// Positional arguments that were not taken as an input file; Run hands them to the
        /// interpreter as the script's command-line arguments.
        /// </summary>
        readonly List<string> arguments = new List<string>();

        public Emal()
        {
        }

        /// <summary>
        /// The 64 returned here is passed on unchanged by Run as the exit code.
        /// </summary>
        int PrintHelp()
        {
            Console.WriteLine("emal programming language");
            Console.WriteLine("options:");
            Console.WriteLine("  --help  print the help");
            Console.WriteLine("  -h      print the help");
            Console.WriteLine("  -i      load code from standard input");
            Console.WriteLine("  -b      use block buffer");
            Console.WriteLine("  -m      use module buffer");
            Console.WriteLine("  -f      use full buffer");
            Console.WriteLine("  -p      use EmalPlayer");            
            Console.WriteLine("  -R      use the glue creator tool to process the .mela files");
            Console.WriteLine("  -v      verbose mode: show the abstract syntax tree and other debug info");
            Console.WriteLine("");
            Console.WriteLine("  --tscreen      test the screen port");
            Console.WriteLine("  --tvalue       test the tagged value");
            Console.WriteLine("  --tmultikey    test the multikey dictionary");
            Console.WriteLine("  --tstack       test the runtime stack");
            Console.WriteLine("  --tpreprocessor test the preprocessor classes");
            return 64;
        }

        /// <summary>
        /// Recognised options set a field and continue to the next argument. The first unrecognised
        /// one sets hasFailed, which stops option matching for every later argument. Example:
        /// 'prog.e -v x' makes prog.e the input file and passes '-v' and 'x' through as script
        /// arguments, without turning on verbose mode.
        /// </summary>
        bool ParseCommandLine(string[] args)
        {
            bool hasFailed = false;
            foreach (string cmdArg in args) 
            {
                if (!hasFailed){
                    switch (cmdArg)
                    {
                        case "-h":
                        case "--help":
                            // Uses break, not continue, so this argument also reaches the
                            // positional handling below and, with runMode no longer Interactive,
                            // lands in arguments.
                            runMode = RunMode.Usage;
                            break;

                        case "-i":
                            runMode = RunMode.StandardInput;
                            continue;
                    
                        case "-p":
                            isEmalPlayer = true;
                            continue;                            

                        case "-R":
                            runMode = RunMode.GlueCreator;
                            continue;
                            
                        case "-v":
                            isVerbose = true;
                            continue;

                        case "-b":
                            bufferMode = Mode.Block;
                            continue;

                        case "-m":
                            bufferMode = Mode.Module;
                            continue;

                        case "-f":
                            bufferMode = Mode.Full;
                            continue;

                        case "--tvalue":
                            testMode = UnitTest.TestMode.Value;
                            continue;

                        case "--tstack":
                            testMode = UnitTest.TestMode.Stack;
                            continue;

                        case "--tmultikey":
                            testMode = UnitTest.TestMode.Multikey;
                            continue;

                        case "--tscreen":
                            testMode = UnitTest.TestMode.Screen;
                            continue;

                        case "--tpreprocessor":
                            testMode = UnitTest.TestMode.Preprocessor;
                            continue;

                        default:
                            // in case of errors all the commandline arguments are collected and we compile a nice help message
                            hasFailed = true;
                            break;
                    }
                }

                // Only the first positional argument in the default mode names the script; it
                // switches to File, so later ones fail this test and go to arguments.
                if (runMode == RunMode.Interactive && inputFile == null) {
                    runMode = RunMode.File;
                    inputFile = new FileInfo(cmdArg);
                }
                else if (runMode == RunMode.GlueCreator) {
                    inputFile = new FileInfo(cmdArg);
                }
                else {
                    arguments.Add(cmdArg);
                }
            }
            return true;
        }

        // main loop: read and process input until an error occure and the program breaks
        public int Run(String[] args)
        {
            // the command line is invalid or the print option is in effect
            if (ParseCommandLine(args) == false || runMode == RunMode.Usage) {
                return PrintHelp();
            } else if (isEmalPlayer) {
                // Passes the raw process command line minus its first token, not the parsed args,
                // so the player receives every argument including -p itself.
                return RunEmalPlayer(ExtractArguments(Environment.CommandLine));
            }
                            
            // glue creator mode does not have to bootstrap the machine
            if (runMode == RunMode.GlueCreator) {
                // Returns without plugging ports or booting an interpreter; inputFile is still
                // null if no argument followed -R.
                var glue = new libEmal.Library.Glue();
                return glue.Create(inputFile);
            }
            else if (testMode != UnitTest.TestMode.Nothing) {
			    UnitTest.Test(testMode);
                return 1;
            } else {

                // Here Interactive means no file and no -i were given; -m or -f are overridden.
                if (runMode == RunMode.Interactive) {
                    bufferMode = Mode.Block;
                }

                Bus.Plug(0, new Ports.ScreenPort());
                Bus.Plug(1, new Ports.KeyboardPort());
                Bus.Plug(3, new Ports.TimerPort());
                Bus.Plug(4, new Ports.SpeechPort());

                var interpreter = new Interpreter(bufferMode);
                new LibExample(interpreter.registry);

                // boot is called once, library class registration must precede the call to boot
                interpreter.Boot();
                interpreter.SetVerbose(isVerbose);
                interpreter.SetCommandLineArguments(arguments);
            
                if (Path.DirectorySeparatorChar == '/'){
                    interpreter.AddInclude(new DirectoryInfo("/usr/lib/emal"));
                }
                else {
                    interpreter.AddInclude(new DirectoryInfo("c:\\opt\\emal\\lib"));
                }

                interpreter.AddInclude(new DirectoryInfo("."));
            
                switch (runMode) {
                    case RunMode.StandardInput:            	
                        // Collects standard input up to end of input, where ReadLine returns null;
                        // AppendLine ends each line with Environment.NewLine.
                        StringBuilder text = new StringBuilder();
                        string line;
                        while ((line = Console.ReadLine()) != null) {
                            text.AppendLine(line);
                        }
                        return interpreter.Run(text.ToString());
                    case RunMode.Interactive:
                        // With no script file and no -i, the run ends with this exception instead
                        // of a return value.
                        throw new Exception("Work in Progress in REPL");
                    default:
                        return interpreter.Run(inputFile);
                }
            }
        }

        /// <summary>
        /// Returns what follows the first token of a raw command line. A quoted token ends at the
        /// first closing quote not preceded by a backslash; an unquoted one ends at the first
        /// space. One character after the token is skipped as the separator. Examples: '"a b.exe"
        /// -p f' finds the quote at 8 and returns from 10, giving '-p f'; 'emal -p f' also gives
        /// '-p f'. An empty line, a single unquoted token or a missing closing quote gives an empty
        /// string.
        /// </summary>
        static string ExtractArguments(string commandLine){
            string arguments = "";

            if (commandLine.Length > 0) { // safety
                int firstSpaceIdx = -1;
                if (commandLine[0] == '"'){
                    bool isPreceedingSlash = false;
                    int closingQuotes = -1;
                    for (int t = 1; t < commandLine.Length; t++) {
                        if (isPreceedingSlash){
                            isPreceedingSlash = false;
                        }
                        else if (commandLine[t] == '\\') {
                            isPreceedingSlash = true;
                        }
                        else if (commandLine[t] == '"') {
                            closingQuotes = t + 1;
                            break;
                        }
                    }
                    firstSpaceIdx = closingQuotes;
                }
                else {
                    firstSpaceIdx = commandLine.IndexOf(" ", StringComparison.Ordinal);
                }
                if (firstSpaceIdx != -1){
                    arguments = commandLine.Substring(firstSpaceIdx+1);
                }
            }
                    
            return arguments;
        }

        int RunEmalPlayer(string commandLine){
            string executableDir = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);
            var info = new System.Diagnostics.ProcessStartInfo(
                executableDir + Path.DirectorySeparatorChar + "emalplayer.exe");
            info.Arguments = commandLine;
            // The player is started without waiting for it, so this process returns 0 whatever the
            // player does.
            System.Diagnostics.Process.Start(info);
            return 0;
        }
    }
}
