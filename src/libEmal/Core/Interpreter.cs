/*
 * Parses and runs a script in one of several modes. Full parses the input module and, recursively,
 * every module its Include statements name before anything runs. Block parses and runs one
 * top-level statement at a time, and any other mode parses a whole module before running it. An
 * included module is found in the include directories in the order they were added, runs only on
 * its first Include, and reuses a Full-mode tree kept in parsed. Run returns 0 on success, 65 when
 * an exception escapes (after printing its message with the current line) and 66 when the input
 * file is missing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using libEmal.Ast;
using libEmal.Execution;
using libEmal.Lexing.Buffer;
using libEmal.Reporting;

namespace libEmal
{
    /// <summary>
    /// Parses and runs a script with its included modules, as the buffer mode says.
    /// </summary>
    public class Interpreter
    {
        public readonly Registry registry = new Registry();
        readonly Mode mode;
        readonly Stack stack;
        readonly Evaluator context;
        readonly LoadChain chain = new LoadChain();
        readonly List<DirectoryInfo> includes = new List<DirectoryInfo>();
        // Full mode: every included module's statements, parsed before anything runs
        readonly Dictionary<string, List<Statement>> parsed = new Dictionary<string, List<Statement>>();
        bool isVerbose;

        public Interpreter(Mode mode)
        {
            this.mode = mode;
            registry.Load();
            stack = new Stack(registry);
            // The Evaluator is given this class's Include method along with the stack.
            context = new Evaluator(stack, Include);
        }

        /// <summary>
        /// Gives each registered library class its type frame, by name and alias.
        /// </summary>
        public void Boot()
        {
            // Only types with a library class get a frame. Each frame, under the type's name and
            // alias, is current while CreateStaticProperties fills it, and is then closed.
            foreach (TypeInfo type in registry.Types.Where(type => type.Klass != null)) {
                stack.CreateType(type.Name, false, type.Alias);
                type.Klass.CreateStaticProperties(stack.GetCurrentFrame());
                stack.Outdent(Frame.Type.Data);
            }
        }

        public void SetVerbose(bool isVerbose)
        {
            this.isVerbose = isVerbose;
        }

        public void SetCommandLineArguments(List<string> arguments)
        {
            context.arguments = arguments;
        }

        public void AddInclude(DirectoryInfo directory)
        {
            includes.Add(directory);
        }

        public int Run(string code)
        {
            return Run(new Module(code));
        }

        public int Run(FileInfo file)
        {
            if (!file.Exists) {
                Console.Error.WriteLine("error: file not found: " + file.FullName);
                return 66;
            }
            return Run(new Module(file));
        }

        int Run(Module module)
        {
            try {
                chain.InputModule = module;
                // Opens the outermost frame the input module runs in.
                stack.Indent();
                Load(module, mode == Mode.Full ? Parse(module) : null);
                return 0;
            }
            catch (Exception e) {
                // Program output written so far is flushed before the error text.
                Console.Out.Flush();
                Console.Error.WriteLine("error: " + e.Message + " at line " + context.line);
                return 65;
            }
        }

        /// <summary>
        /// Runs a module's statements, parsing them first unless they are given.
        /// </summary>
        void Load(Module module, List<Statement> statements)
        {
            if (statements != null) {
                Execute(module, statements);
                return;
            }
            using (var parser = new Parser(module, context)) {
                // In any mode but Block, a syntax error anywhere in a module stops it before its
                // first statement runs; in Block mode, earlier statements have already run.
                if (mode != Mode.Block)
                    Execute(module, parser.ParseAll());
                else
                    for (Statement statement; (statement = parser.ParseNext()) != null; )
                        Execute(module, new List<Statement> { statement });
            }
        }

        void Execute(Module module, List<Statement> statements)
        {
            if (isVerbose) {
                Console.WriteLine("module " + module.Name);
                foreach (Statement statement in statements)
                    statement.Print(Console.Out, 1);
            }
            foreach (Statement statement in statements)
                statement.Run();
        }

        /// <summary>
        /// Parses the module, and every module it includes that is not parsed yet.
        /// </summary>
        List<Statement> Parse(Module module)
        {
            List<Statement> statements;
            using (var parser = new Parser(module, context))
                statements = parser.ParseAll();
            // Descendants also finds Include statements nested inside blocks. Each file is parsed
            // once; the null placeholder marks a file before it is parsed, so includes that form a
            // cycle do not recurse forever.
            foreach (Include include in statements.SelectMany(statement => statement.Descendants()).OfType<Include>()) {
                // Set so that a ModuleNotFound error from Find reports the include's line.
                context.line = include.Line;
                FileInfo file = Find(include.file);
                if (!parsed.ContainsKey(file.FullName)) {
                    parsed[file.FullName] = null;
                    parsed[file.FullName] = Parse(new Module(file));
                }
            }
            return statements;
        }

        /// <summary>
        /// Runs an included module the first time only.
        /// </summary>
        void Include(string name)
        {
            FileInfo file = Find(name);
            // A module already in the chain is skipped, so a second Include of the same file does
            // nothing.
            if (chain.Get(file) != null)
                return;
            var module = new Module(file);
            chain.Add(module);
            List<Statement> statements;
            // In Full mode this yields the tree parsed ahead; otherwise statements stays null and
            // Load parses the file now.
            parsed.TryGetValue(file.FullName, out statements);
            Load(module, statements);
        }

        FileInfo Find(string name)
        {
            // The first directory, in the order added, that holds the file wins; with none, or no
            // directories at all, ModuleNotFound is thrown.
            foreach (DirectoryInfo directory in includes) {
                var file = new FileInfo(Path.Combine(directory.FullName, name));
                if (file.Exists)
                    return file;
            }
            throw new ExecutionProblem(Severity.Fatal, Error.ModuleNotFound, name);
        }
    }
}
