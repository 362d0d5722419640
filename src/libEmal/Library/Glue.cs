/*
 * Turns a small description file into C# source for a library class. Create parses every line into
 * a Declaration and stops at the first bad one, printing to standard error and returning a nonzero
 * code. Only when all lines parse does it emit the source through Write into one buffer, then save
 * it beside the input. Each member gets a name constant, an optional alias constant, a field or
 * stub on the nested Instance class, and a case in the matching override or a symbol in the class
 * frame.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace libEmal.Library
{
    /// <summary>
    /// The glue creator: reads the .mela description of a library class, one declaration a line,
    /// and writes Lib(Class).cs beside it, a BaseKlass of the same shape as LibExample whose members
    /// return a VoidValue for the library writer to fill.
    /// </summary>
    public class Glue
    {
        /// <summary>
        /// The member kinds a line may start with; "class" is checked apart, because it may appear
        /// only once and must come first.
        /// </summary>
        static readonly string[] kinds = { "static property", "static method", "property", "method" };
        /// <summary>
        /// A name must start with a letter or underscore and go on with letters, decimal digits and
        /// underscores, because each name is pasted unquoted into generated identifiers and inside
        /// string literals.
        /// </summary>
        static readonly Regex name = new Regex(@"^[\p{L}_][\p{L}\p{Nd}_]*$");

        class Declaration
        {
            public string kind, name, alias;
        }

        readonly StringBuilder code = new StringBuilder();

        void Write(string line)
        {
            code.AppendLine(line);
        }

        /// <summary>
        /// Builds the switch labels for a member, so a script may use either name: legs with alias
        /// zampe gives "case legsName: case legsAlias:", and without an alias only the first label
        /// is written.
        /// </summary>
        static string Cases(Declaration member)
        {
            return "case " + member.name + "Name:" + (member.alias == null ? "" : " case " + member.name + "Alias:");
        }

        /// <summary>
        /// Returns 0 after writing the source, 66 when the file is null or missing, and 65 when a
        /// line is not a declaration or no class is declared; in the error cases nothing is
        /// written.
        /// </summary>
        public int Create(FileInfo file)
        {
            if (file == null || !file.Exists) {
                Console.Error.WriteLine("error: file not found: " + (file == null ? "" : file.FullName));
                return 66;
            }
            Declaration klass = null;
            var members = new List<Declaration>();
            string[] lines = File.ReadAllLines(file.FullName);
            // Counts lines from 1, so the error message gives the line number as the file is read.
            for (int number = 1; number <= lines.Length; number++) {
                // A // comment is cut off before splitting on spaces and tabs, so blank and
                // comment-only lines give no words and are skipped.
                string[] words = Regex.Replace(lines[number - 1], "//.*", "").Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                if (words.Length == 0)
                    continue;
                // The kind is two words when the first is static: "static method create crea"
                // gives kind "static method". A lone "static" stays a one-word kind and fails the
                // check below.
                string kind = words[0] == "static" && words.Length > 1 ? "static " + words[1] : words[0];
                // The names are the words after the kind's one or two words, which for the line
                // above are create and crea.
                string[] names = words.Skip(kind.Split(' ').Length).ToArray();
                // A class line is accepted only while no class has been seen, and a member line
                // only after one and only with a known kind.
                bool isKnown = kind == "class" ? klass == null : klass != null && kinds.Contains(kind);
                // A nameless line such as "property" ends here with code 65, as do a third name
                // and a name that breaks the naming rule.
                if (!isKnown || names.Length < 1 || names.Length > 2 || !names.All(name.IsMatch)) {
                    Console.Error.WriteLine("error: " + file.Name + " line " + number + " is not a declaration: " + lines[number - 1]);
                    return 65;
                }
                var declaration = new Declaration { kind = kind, name = names[0], alias = names.ElementAtOrDefault(1) };
                if (kind == "class")
                    klass = declaration;
                else
                    members.Add(declaration);
            }
            if (klass == null) {
                Console.Error.WriteLine("error: " + file.Name + " declares no class");
                return 65;
            }

            // Picks the members of one kind in declaration order, which is the order their fields
            // and cases are written.
            Func<string, IEnumerable<Declaration>> of = kind => members.Where(member => member.kind == kind);
            // Written into every route the generated class does not answer, so a script using one
            // of them gets UndefinedBuiltinMethod.
            const string undefined = "throw new ExecutionProblem(Severity.Fatal, Error.UndefinedBuiltinMethod);";
            const string instance = "((Instance)handle.AsReference().LibraryInstance).";

            Write("// Made by the glue creator from " + file.Name + ": fill the members that return a VoidValue.");
            Write("using System.Collections.Generic;\nusing libEmal.Ast;\nusing libEmal.Execution;\nusing libEmal.Reporting;\n");
            Write("namespace libEmal.Library\n{");
            Write("    public class Lib" + klass.name + " : BaseKlass\n    {");
            Write("        public const string KlassName = \"" + klass.name + "\";");
            Write("        const string KlassAlias = " + (klass.alias == null ? "null" : "\"" + klass.alias + "\"") + ";");
            Write("        const int instance = -1;");
            // Pre-decremented for each static method, so the first gets -2 and the next -3, and
            // none equals the instance id of -1.
            int methodId = -1;
            foreach (Declaration member in members) {
                Write("        public const string " + member.name + "Name = \"" + member.name + "\";");
                if (member.alias != null)
                    Write("        const string " + member.name + "Alias = \"" + member.alias + "\";");
                if (member.kind == "static method")
                    Write("        const int " + member.name + " = " + --methodId + ";");
            }

            Write("\n        class Instance {\n            public readonly Registry registry;\n");
            foreach (Declaration member in of("static property"))
                Write("            public static Value " + member.name + " = new VoidValue();");
            foreach (Declaration member in of("property"))
                Write("            public Value " + member.name + " = new VoidValue();");
            Write("\n            public Instance(Registry registry, List<Expression> arguments) {\n                this.registry = registry;\n            }");
            foreach (Declaration member in of("static method"))
                Write("\n            public static Value " + member.name + "(Registry registry, List<Expression> arguments) {\n                return new VoidValue();\n            }");
            foreach (Declaration member in of("method"))
                Write("\n            public Value " + member.name + "(Value handle, List<Expression> arguments) {\n                return new VoidValue();\n            }");
            Write("        }\n");

            Write("        public Lib" + klass.name + "(Registry registry) : base(registry, KlassName, KlassAlias)\n        {\n        }\n");
            Write("        public override Value InvokeConstructor(object value) {\n            " + undefined + "\n        }\n");
            // A script's call of the class creates a new Instance and wraps it in a reference
            // tagged with this class's typeId.
            Write("        public override Value InvokeConstructor(List<Expression> arguments) {\n            return new ReferenceValue(typeId, new Reference(new Instance(registry, arguments)));\n        }\n");
            Write("        override public void CreateStaticProperties(Frame frame) {\n            base.CreateStaticProperties(frame, KlassName);");
            Write("            this.frame.Symbols.Add(\"@instance\", null, new ReferenceValue(this.typeId, new Reference(instance)));");
            // Static methods are added before static properties, each with its alias constant or
            // null. A static method's symbol holds the negative id that InvokeStaticMethod
            // switches on.
            foreach (Declaration member in of("static method").Concat(of("static property")))
                Write("            this.frame.Symbols.Add(" + member.name + "Name, " + (member.alias == null ? "null" : member.name + "Alias") + ", "
                    + (member.kind == "static method" ? "new ReferenceValue(this.typeId, new Reference(" + member.name + "))" : "Instance." + member.name) + ");");
            Write("        }\n");

            Write("        public override Value InvokeStaticMethod(int methodId, List<Expression> arguments) {\n            switch (methodId) {");
            foreach (Declaration member in of("static method"))
                Write("                case " + member.name + ": return Instance." + member.name + "(registry, arguments);");
            Write("                default: " + undefined + "\n            }\n        }\n");
            Write("        public override Value ReadSubscriptProperty(Value handle, Value idx) {\n            " + undefined + "\n        }\n");
            Write("        public override void UpdateSubscriptProperty(Value handle, Value idx, Value value) {\n            " + undefined + "\n        }\n");

            Write("        public override Value ReadInstanceProperty(Value handle, string propertyName) {\n            switch (propertyName) {");
            foreach (Declaration member in of("property"))
                Write("                " + Cases(member) + " return " + instance + member.name + ";");
            // Reading a method's name as a property gives the handle itself; the call is answered
            // by InvokeInstanceMethod.
            foreach (Declaration member in of("method"))
                Write("                " + Cases(member) + " return handle;");
            Write("                default: " + undefined + "\n            }\n        }\n");

            Write("        public override void UpdateInstanceProperty(Value handle, string propertyName, Value value) {\n            switch (propertyName) {");
            // Only properties can be assigned; a method name or anything else falls to the default
            // and fails.
            foreach (Declaration member in of("property"))
                Write("                " + Cases(member) + " " + instance + member.name + " = value; break;");
            Write("                default: " + undefined + "\n            }\n        }\n");

            Write("        public override Value InvokeInstanceMethod(Value handle, string methodName, List<Expression> arguments) {\n            switch (methodName) {");
            foreach (Declaration member in of("method"))
                Write("                " + Cases(member) + " return " + instance + member.name + "(handle, arguments);");
            Write("                default: " + undefined + "\n            }\n        }\n    }\n}");

            // The output is named Lib plus the class name, so class Dog in Dog.mela gives
            // LibDog.cs. An existing file of that name is replaced, and the path is printed on
            // success.
            string path = Path.Combine(file.DirectoryName, "Lib" + klass.name + ".cs");
            File.WriteAllText(path, code.ToString());
            Console.WriteLine(path);
            return 0;
        }
    }
}
