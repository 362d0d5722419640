/*
 * Holds what running code needs: the Stack and its Registry, the include callback, the script's
 * arguments, and the current line, which Lexer.Next keeps up to date. The built-ins are dispatched
 * by English or Italian name. Each built-in reads its argument expressions in order and works
 * through Bus slots and queues. Event fields are reached by reflection, and Events travel inside
 * GenericValue. Failures are fatal ExecutionProblems.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using libEmal.Ast;
using libEmal.Library;
using libEmal.Messaging;
using libEmal.Reporting;

namespace libEmal.Execution
{
    /// <summary>
    /// What the syntax tree runs against: the stack, the script's arguments, the line being run,
    /// the built-ins and the way to library classes.
    /// </summary>
    public class Evaluator
    {
        public readonly Stack stack;
        public readonly Action<string> include;
        public List<string> arguments = new List<string>();
        public int line;

        public Evaluator(Stack stack, Action<string> include)
        {
            this.stack = stack;
            this.include = include;
        }

        /// <summary>
        /// The value stored as the given type, by implicit conversion.
        /// </summary>
        public static Value Assign(Registry registry, int typeId, Value value)
        {
            // Fetch throws UndefinedType for an unknown id, and a narrowing conversion throws
            // InvalidConversion.
            return value.ImplicitConvert(registry.Fetch(typeId).TypeId);
        }

        /// <summary>
        /// The frame of the type a name stands for, where no variable hides it; otherwise null.
        /// </summary>
        public Frame TypeFrame(Expression target)
        {
            var name = target as Name;
            // A visible variable of the same name hides the type, so the name is then read as the
            // variable.
            return name == null || stack.HasVariable(name.name) ? null : stack.GetTypeFrame(name.name);
        }

        public BaseKlass Klass(Value value)
        {
            // Built-in types register with no class, so a value such as Integer 5 fails with "no
            // members on 5".
            BaseKlass klass = value is ReferenceValue ? stack.registry.Fetch(value.typeId).Klass : null;
            if (klass == null)
                throw new ExecutionProblem(Severity.Fatal, Error.InvalidOperation, "no members on " + value);
            return klass;
        }

        static Event EventOf(Value value)
        {
            var generic = value as GenericValue;
            if (generic == null || !(generic.content is Event))
                throw new ExecutionProblem(Severity.Fatal, Error.InvalidOperation, "an event is expected");
            return (Event)generic.content;
        }

        public static Value ReadField(Value target, string name)
        {
            // Only a public field of Event with exactly this name is found. An unknown name and a
            // null field value both give UndefinedVariable.
            object value = typeof(Event).GetField(name)?.GetValue(EventOf(target));
            if (value == null)
                throw new ExecutionProblem(Severity.Fatal, Error.UndefinedVariable, name);
            if (value is bool)
                return new LogicalValue((bool)value);
            if (value is char)
                return new TextValue(value.ToString());
            // Any other field type goes through Convert.ToInt64 and becomes Integer.
            return new IntegerValue(Convert.ToInt64(value, Value.NumberFormat));
        }

        public static void WriteField(Value target, string name, Value value)
        {
            var field = typeof(Event).GetField(name);
            if (field == null)
                throw new ExecutionProblem(Severity.Fatal, Error.UndefinedVariable, name);
            Type type = field.FieldType;
            // A char field takes the first character of the text form, so an empty text throws. A
            // numeric field is converted by Convert.ChangeType, which throws OverflowException for
            // a value such as 300 going into a byte.
            field.SetValue(EventOf(target), type == typeof(bool) ? value.AsBool()
                : type == typeof(char) ? value.ToString()[0]
                : Convert.ChangeType(value.AsLong(), type, Value.NumberFormat));
        }

        /// <summary>
        /// Runs the built-in of this name (or alias); null when there is none.
        /// </summary>
        public Value Builtin(string name, List<Expression> args)
        {
            switch (name) {
                case "write":
                case "scrivi": {
                    // The arguments are slot, address and value, read in that order.
                    Bus port = Port(args);
                    byte address = Address(args);
                    Value value = args[2].Read();
                    if (value is IntegerValue)
                        port.Write(address, value.AsLong());
                    else if (value is TextValue)
                        port.Write(address, value.ToString());
                    else if (value is BlobValue)
                        port.Write(address, value.AsByteArray());
                    else
                        port.Write(address, EventOf(value));
                    return new VoidValue();
                }
                case "read":
                case "leggi": {
                    // With a third argument, the given Event is filled and the same GenericValue
                    // is returned. Otherwise a long is read.
                    if (args.Count == 3) {
                        Value value = args[2].Read();
                        Port(args).Read(Address(args), EventOf(value));
                        return value;
                    }
                    long result;
                    Port(args).Read(Address(args), out result);
                    return new IntegerValue(result);
                }
                case "readtext":
                case "leggitesto": {
                    string result;
                    Port(args).Read(Address(args), out result);
                    return new TextValue(result);
                }
                case "start":
                case "avvia":
                    return new IntegerValue(Port(args).Start(Address(args)));
                case "stop":
                case "ferma":
                    Port(args).Stop(Address(args), args[2].Read().AsLong());
                    return new VoidValue();
                case "wait":
                case "attendi": {
                    Event next;
                    // This blocks until either queue holds an event, then wraps that event as a
                    // Generic.
                    BlockingCollection<Event>.TakeFromAny(new[] { Bus.IoQueue, Bus.TimerQueue }, out next);
                    return new GenericValue(next);
                }
                case "event":
                case "evento":
                    // Gives a fresh Event, as read with three arguments and write need.
                    return new GenericValue(new Event());
                case "argument":
                case "argomento":
                    // An index outside the argument list throws ArgumentOutOfRangeException.
                    return new TextValue(arguments[args[0].Read().ToInt32()]);
                case "arguments":
                case "argomenti":
                    return new IntegerValue(arguments.Count);
            }
            // Null tells the caller the name is not a built-in.
            return null;
        }

        static Bus Port(List<Expression> args)
        {
            // The checked cast limits slots to 0..255, and anything else throws OverflowException.
            // Address applies the same limit.
            return Bus.Slot(checked((byte)args[0].Read().AsLong()));
        }

        static byte Address(List<Expression> args)
        {
            return checked((byte)args[1].Read().AsLong());
        }
    }
}
