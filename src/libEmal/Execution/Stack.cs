using System.Collections.Generic;
using System.Linq;
using libEmal.Reporting;

namespace libEmal.Execution
{
    /// <summary>
    /// A scope of symbols: a Primary frame for a block, a Data frame for a type's static fields.
    /// </summary>
    public class Frame
    {
        public enum Type
        {
            Primary, Data
        }

        public readonly Type Kind;
        public string Name;
        public readonly MultiKeyDictionary<string, Value> Symbols = new MultiKeyDictionary<string, Value>();

        public Frame(Type kind, string name)
        {
            Kind = kind;
            Name = name;
        }
    }

    /// <summary>
    /// The open frames, innermost last, and the type frames by name and alias. A type frame outlives
    /// its block: closing it only takes it off the open frames.
    /// </summary>
    public class Stack
    {
        public readonly Registry registry;
        readonly List<Frame> frames = new List<Frame>();
        readonly MultiKeyDictionary<string, Frame> types = new MultiKeyDictionary<string, Frame>();

        public Stack(Registry registry)
        {
            this.registry = registry;
        }

        public void Indent()
        {
            frames.Add(new Frame(Frame.Type.Primary, null));
        }

        public void Outdent(Frame.Type type)
        {
            frames.RemoveAt(frames.Count - 1);
        }

        /// <summary>
        /// Opens the type's frame; an existing type is reopened only when stretching.
        /// </summary>
        public void CreateType(string name, bool isStretching, string alias = null)
        {
            Frame frame = GetTypeFrame(name);
            if (frame == null) {
                frame = new Frame(Frame.Type.Data, name);
                types.Add(name, alias, frame);
            }
            else if (!isStretching)
                throw new ExecutionProblem(Severity.Fatal, Error.DuplicateType, name);
            frames.Add(frame);
        }

        public void DeleteType(string name)
        {
            types.Remove(name);
        }

        public void CreateVariable(string name, string alias, Value value)
        {
            GetCurrentFrame().Symbols.Add(name, alias, value);
        }

        Frame Holding(string name)
        {
            return frames.LastOrDefault(frame => frame.Symbols.ContainsKey(name));
        }

        public bool HasVariable(string name)
        {
            return Holding(name) != null;
        }

        public Value ReadVariable(string name)
        {
            Frame frame = Holding(name);
            if (frame == null)
                throw new ExecutionProblem(Severity.Fatal, Error.UndefinedVariable, name);
            return frame.Symbols[name];
        }

        /// <summary>
        /// Updates the innermost frame holding the name, else creates it in the current frame.
        /// </summary>
        public void WriteVariable(string name, Value value)
        {
            (Holding(name) ?? GetCurrentFrame()).Symbols[name] = value;
        }

        public Value ReadStaticField(string type, string name)
        {
            Frame frame = GetTypeFrame(type);
            if (frame == null)
                throw new ExecutionProblem(Severity.Fatal, Error.UndefinedType, type);
            Value value;
            if (!frame.Symbols.TryGetValue(name, out value))
                throw new ExecutionProblem(Severity.Fatal, Error.UndefinedVariable, type + "." + name);
            return value;
        }

        public Frame GetTypeFrame(string name)
        {
            Frame frame;
            return types.TryGetValue(name, out frame) ? frame : null;
        }

        public IEnumerable<Frame> GetTypeFrames()
        {
            return types.Values;
        }

        public IEnumerable<Frame> GetFrames()
        {
            return frames;
        }

        public Frame GetCurrentFrame()
        {
            return frames.LastOrDefault();
        }
    }
}
