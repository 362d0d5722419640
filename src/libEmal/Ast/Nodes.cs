/*
 * The syntax tree that the parser builds and that the interpreter runs directly. Each node holds
 * the Evaluator it was parsed for, its source line and its non-null children; the children are
 * used only for printing and for walking with Descendants. Expressions produce Values through
 * Read, and Assignable ones also take Write, so assignments and ++/-- use one target node for both
 * steps. Statements run through Run, which records their line in the evaluator before Execute.
 * Names and members first ask context.TypeFrame whether they denote a type, and if so resolve
 * through that type's frame instead of as variables or values.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using libEmal.Execution;
using libEmal.Reporting;

namespace libEmal.Ast
{
    /// <summary>
    /// A node of the syntax tree; it runs against the context it was parsed for.
    /// </summary>
    public abstract class Node
    {
        /// <summary>
        /// Statement.Run copies this into context.line, and the interpreter reports that line when
        /// an error escapes.
        /// </summary>
        public readonly int Line;
        readonly string detail;
        /// <summary>
        /// Kept only for Print and Descendants; each subclass also keeps its own typed fields for
        /// evaluation.
        /// </summary>
        readonly Node[] children;
        protected readonly Evaluator context;

        protected Node(Evaluator context, int line, string detail, params Node[] children)
        {
            this.context = context;
            Line = line;
            this.detail = detail;
            // Null children are dropped, so an If with no else block has two children (condition
            // and body) rather than three.
            this.children = children.Where(child => child != null).ToArray();
        }

        /// <summary>
        /// One line a node, indented by depth.
        /// </summary>
        public void Print(TextWriter writer, int depth)
        {
            // With depth 1, a Binary "+" prints as two spaces then "Binary +"; a node with null
            // detail prints its type name alone.
            writer.WriteLine(new string(' ', 2 * depth) + GetType().Name + (detail == null ? "" : " " + detail));
            foreach (Node child in children)
                child.Print(writer, depth + 1);
        }

        public IEnumerable<Node> Descendants()
        {
            // Pre-order walk: the node itself, then each child's subtree in order.
            // Interpreter.Parse uses it to find Include statements nested inside blocks.
            return new[] { this }.Concat(children.SelectMany(child => child.Descendants()));
        }
    }

    public abstract class Expression : Node
    {
        protected Expression(Evaluator context, int line, string detail, params Node[] children)
            : base(context, line, detail, children) { }

        public abstract Value Read();
    }

    /// <summary>
    /// An expression that can stand on the left of an assignment.
    /// </summary>
    public abstract class Assignable : Expression
    {
        protected Assignable(Evaluator context, int line, string detail, params Node[] children)
            : base(context, line, detail, children) { }

        public abstract void Write(Value value);
    }

    public class Literal : Expression
    {
        /// <summary>
        /// Fixed at parse time and returned unchanged by every Read.
        /// </summary>
        readonly Value value;

        /// <summary>
        /// For printing, text values are quoted and newlines escaped, so the text a, newline, b
        /// prints as "a\nb" and the tree stays one line per node.
        /// </summary>
        public Literal(Evaluator context, int line, Value value)
            : base(context, line, value is TextValue ? "\"" + value.ToString().Replace("\n", "\\n") + "\"" : value.ToString())
        {
            this.value = value;
        }

        public override Value Read() { return value; }
    }

    /// <summary>
    /// A variable, else a library class, which stands for its @instance symbol.
    /// </summary>
    public class Name : Assignable
    {
        public readonly string name;

        public Name(Evaluator context, int line, string name) : base(context, line, name) { this.name = name; }

        public override Value Read()
        {
            Frame type = context.TypeFrame(this);
            Value instance;
            if (type != null && type.Symbols.TryGetValue("@instance", out instance))
                return instance;
            return context.stack.ReadVariable(name);
        }

        /// <summary>
        /// Writing always goes to a stack variable, even when the name also denotes a type.
        /// </summary>
        public override void Write(Value value) { context.stack.WriteVariable(name, value); }
    }

    public class Unary : Expression
    {
        readonly string operation;
        readonly Expression operand;

        public Unary(Evaluator context, int line, string operation, Expression operand)
            : base(context, line, operation, operand)
        {
            this.operation = operation;
            this.operand = operand;
        }

        /// <summary>
        /// The operand is evaluated once. Any operation other than -, + and ! falls to BitwiseNot;
        /// the parser produces only ~ there.
        /// </summary>
        public override Value Read()
        {
            Value value = operand.Read();
            switch (operation) {
                case "-": return value.Minus();
                case "+": return value.Plus();
                case "!": return value.Not();
                default: return value.BitwiseNot();
            }
        }
    }

    public class Binary : Expression
    {
        readonly string operation;
        readonly Expression left, right;

        public Binary(Evaluator context, int line, string operation, Expression left, Expression right)
            : base(context, line, operation, left, right)
        {
            this.operation = operation;
            this.left = left;
            this.right = right;
        }

        public override Value Read()
        {
            // Both operands are evaluated, left then right, before the operation is chosen, so the
            // right side's effects happen even for || and && when the left side alone would
            // decide.
            Value a = left.Read(), b = right.Read();
            switch (operation) {
                case "||": return a.Or(b);
                case "&&": return a.And(b);
                case "|": return a.BitwiseOr(b);
                case "^": return a.BitwiseXor(b);
                case "&": return a.BitwiseAnd(b);
                case "==": return a.Equal(b);
                case "!=": return a.NotEqual(b);
                // Only Less is used for ordering: a > b is b < a, a <= b is not (b < a), a >= b is
                // not (a < b). For a = 2, b = 3, <= computes 3 < 2, which is false, then Not gives
                // true.
                case "<": return a.Less(b);
                case ">": return b.Less(a);
                case "<=": return b.Less(a).Not();
                case ">=": return a.Less(b).Not();
                case "<<": return a.LeftShift(b);
                case ">>": return a.RightShift(b);
                case "+": return a.Plus(b);
                case "-": return a.Minus(b);
                case "*": return a.Star(b);
                case "/": return a.Slash(b);
                case "%": return a.Percent(b);
                // The default case covers **, the only other operator the parser creates.
                default: return a.Exponent(b);
            }
        }
    }

    /// <summary>
    /// A type's static field, an event's field or a library instance's property.
    /// </summary>
    public class Member : Assignable
    {
        /// <summary>
        /// Public so that Call can inspect the target to tell a static method call from an instance
        /// method call.
        /// </summary>
        public readonly Expression target;
        public readonly string name;

        public Member(Evaluator context, int line, Expression target, string name)
            : base(context, line, name, target)
        {
            this.target = target;
            this.name = name;
        }

        /// <summary>
        /// Three cases, in this order: the target denotes a type, so the static field is read
        /// through the stack by the type's name; the target's value is a GenericValue, read by
        /// Evaluator.ReadField; otherwise the value's library class reads the instance property.
        /// </summary>
        public override Value Read()
        {
            Frame type = context.TypeFrame(target);
            if (type != null)
                return context.stack.ReadStaticField(type.Name, name);
            Value value = target.Read();
            if (value is GenericValue)
                return Evaluator.ReadField(value, name);
            return context.Klass(value).ReadInstanceProperty(value, name);
        }

        public override void Write(Value value)
        {
            Frame type = context.TypeFrame(target);
            if (type != null) {
                // A static field is written straight into the type frame's Symbols, while Read
                // goes through stack.ReadStaticField.
                type.Symbols[name] = value;
                return;
            }
            // The target expression is evaluated here, once per Write, to get the handle whose
            // field or property changes.
            Value handle = target.Read();
            if (handle is GenericValue)
                Evaluator.WriteField(handle, name, value);
            else
                context.Klass(handle).UpdateInstanceProperty(handle, name, value);
        }
    }

    public class Subscript : Assignable
    {
        readonly Expression target, index;

        public Subscript(Evaluator context, int line, Expression target, Expression index)
            : base(context, line, null, target, index)
        {
            this.target = target;
            this.index = index;
        }

        /// <summary>
        /// The target is evaluated first, then the index, on every Read and every Write, and the
        /// target's library class does the lookup.
        /// </summary>
        public override Value Read()
        {
            Value handle = target.Read();
            return context.Klass(handle).ReadSubscriptProperty(handle, index.Read());
        }

        public override void Write(Value value)
        {
            Value handle = target.Read();
            context.Klass(handle).UpdateSubscriptProperty(handle, index.Read(), value);
        }
    }

    /// <summary>
    /// A built-in, a library class's constructor, a built-in type's explicit conversion, a static
    /// method or an instance method. The arguments go unevaluated to library classes.
    /// </summary>
    public class Call : Expression
    {
        readonly Expression target;
        readonly List<Expression> arguments;

        public Call(Evaluator context, int line, Expression target, List<Expression> arguments)
            : base(context, line, null, new Node[] { target }.Concat(arguments).ToArray())
        {
            this.target = target;
            this.arguments = arguments;
        }

        /// <summary>
        /// Resolution order for a bare name: a built-in (a non-null result means it handled the
        /// call), then a registered type with a library class (its constructor), then a registered
        /// type given exactly one argument (an explicit conversion to its TypeId). A name matching
        /// none of these, or a target that is neither a name nor a member, such as a call result or
        /// a subscript, ends in the not-callable error.
        /// </summary>
        public override Value Read()
        {
            var name = target as Name;
            if (name != null) {
                Value result = context.Builtin(name.name, arguments);
                if (result != null)
                    return result;
                TypeInfo type = context.stack.registry.Find(name.name);
                if (type != null && type.Klass != null)
                    return type.Klass.InvokeConstructor(arguments);
                if (type != null && arguments.Count == 1)
                    return arguments[0].Read().ExplicitConvert(type.TypeId);
            }
            var member = target as Member;
            if (member != null) {
                // When the member's target is a type, the member's value is the static method. Its
                // Reference Id selects the method in the library class that owns the value.
                if (context.TypeFrame(member.target) != null) {
                    Value method = member.Read();
                    return context.Klass(method).InvokeStaticMethod(method.AsReference().Id, arguments);
                }
                // Otherwise the target value's library class runs the named instance method on it,
                // with the argument expressions unevaluated.
                Value handle = member.target.Read();
                return context.Klass(handle).InvokeInstanceMethod(handle, member.name, arguments);
            }
            throw new ExecutionProblem(Severity.Fatal, Error.InvalidOperation, "not callable");
        }
    }

    public abstract class Statement : Node
    {
        protected Statement(Evaluator context, int line, string detail, params Node[] children)
            : base(context, line, detail, children) { }

        /// <summary>
        /// Statements should be started through Run rather than Execute, so that context.line names
        /// the statement in progress when an error is reported.
        /// </summary>
        public void Run()
        {
            context.line = Line;
            Execute();
        }

        protected abstract void Execute();
    }

    public class Block : Statement
    {
        readonly List<Statement> statements;

        public Block(Evaluator context, int line, List<Statement> statements)
            : base(context, line, null, statements.ToArray())
        {
            this.statements = statements;
        }

        /// <summary>
        /// Runs in the current frame; RunInFrame is the variant that opens a frame of its own.
        /// </summary>
        protected override void Execute()
        {
            foreach (Statement statement in statements)
                statement.Run();
        }

        /// <summary>
        /// Runs the block in a Primary frame of its own.
        /// </summary>
        public void RunInFrame()
        {
            // The Indent and Outdent are paired so that names created inside the block live in the
            // frame that Outdent(Frame.Type.Primary) closes.
            context.stack.Indent();
            Run();
            context.stack.Outdent(Frame.Type.Primary);
        }
    }

    public class ExpressionStatement : Statement
    {
        readonly Expression expression;

        public ExpressionStatement(Evaluator context, int line, Expression expression)
            : base(context, line, null, expression)
        {
            this.expression = expression;
        }

        /// <summary>
        /// The value is discarded; the statement runs for its effects.
        /// </summary>
        protected override void Execute() { expression.Read(); }
    }

    public class Assign : Statement
    {
        readonly Assignable target;
        readonly Expression value;

        public Assign(Evaluator context, int line, Assignable target, Expression value)
            : base(context, line, null, target, value)
        {
            this.target = target;
            this.value = value;
        }

        /// <summary>
        /// The right-hand side is read before the target is written, so for a[i] = x, x is
        /// evaluated before a and i.
        /// </summary>
        protected override void Execute() { target.Write(value.Read()); }
    }

    /// <summary>
    /// name++ and name--.
    /// </summary>
    public class Step : Statement
    {
        readonly Assignable target;
        readonly string operation;

        public Step(Evaluator context, int line, Assignable target, string operation)
            : base(context, line, operation, target)
        {
            this.target = target;
            this.operation = operation;
        }

        protected override void Execute()
        {
            // The target is read, then written, so a member or subscript target evaluates its
            // expressions twice. With x = 4, x++ writes Increment of 4.
            Value value = target.Read();
            target.Write(operation == "++" ? value.Increment() : value.Decrement());
        }
    }

    public class If : Statement
    {
        readonly Expression condition;
        readonly Block body, otherwise;

        public If(Evaluator context, int line, Expression condition, Block body, Block otherwise)
            : base(context, line, null, condition, body, otherwise)
        {
            this.condition = condition;
            this.body = body;
            this.otherwise = otherwise;
        }

        protected override void Execute()
        {
            // Only the chosen branch runs, each in a frame of its own; a false condition with no
            // else block does nothing.
            if (condition.Read().AsBool())
                body.RunInFrame();
            else if (otherwise != null)
                otherwise.RunInFrame();
        }
    }

    public class While : Statement
    {
        readonly Expression condition;
        readonly Block body;

        public While(Evaluator context, int line, Expression condition, Block body)
            : base(context, line, null, condition, body)
        {
            this.condition = condition;
            this.body = body;
        }

        protected override void Execute()
        {
            // The condition is evaluated again before each pass.
            while (condition.Read().AsBool()) {
                body.RunInFrame();
                // The body's statements moved context.line, so it is set back, and an error in the
                // next condition check reports the while's own line.
                context.line = Line;
            }
        }
    }

    /// <summary>
    /// Opens, or stretches, a type's Data frame; the block's assignments are its static fields.
    /// </summary>
    public class TypeDeclaration : Statement
    {
        readonly string name;
        readonly Block body;

        public TypeDeclaration(Evaluator context, int line, string name, Block body)
            : base(context, line, name, body)
        {
            this.name = name;
            this.body = body;
        }

        protected override void Execute()
        {
            // The body runs with Run, not RunInFrame, so its statements execute inside the type
            // frame that CreateType opened until Outdent(Frame.Type.Data) closes it.
            context.stack.CreateType(name, true);
            body.Run();
            context.stack.Outdent(Frame.Type.Data);
        }
    }

    public class Include : Statement
    {
        public readonly string file;

        /// <summary>
        /// The file name is quoted in detail only for printing.
        /// </summary>
        public Include(Evaluator context, int line, string file) : base(context, line, "\"" + file + "\"") { this.file = file; }

        /// <summary>
        /// Loading happens when this statement runs, not when it is parsed; context.include decides
        /// how the file is found and run.
        /// </summary>
        protected override void Execute() { context.include(file); }
    }
}
