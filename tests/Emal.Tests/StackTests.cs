/*
 * Checks that the interpreter stack and module loading fail in the expected way. The stack tests
 * open frames with Indent, close them with Outdent, and then read or write names. Misuse surfaces
 * as an ExecutionProblem, and Fails reduces that to its Error code so it can be compared.
 */
using System;
using System.IO;
using libEmal;
using libEmal.Execution;
using libEmal.Reporting;
using Xunit;

namespace Emal.Tests
{
    /// <summary>
    /// The error paths of the stack and the modules.
    /// </summary>
    public class StackTests
    {
        /// <summary>
        /// Assert.Throws matches the exact exception type, so a different exception or none at all
        /// fails the test before the error code is read.
        /// </summary>
        static Error Fails(Action action)
        {
            return Assert.Throws<ExecutionProblem>(action).error;
        }

        [Fact]
        public void UnknownNamesAndDuplicateTypesAreErrors()
        {
            var stack = new Stack(new Registry());
            stack.Indent();
            Assert.Equal(Error.UndefinedVariable, Fails(() => stack.ReadVariable("x")));
            Assert.Equal(Error.UndefinedType, Fails(() => stack.ReadStaticField("Dog", "x")));
            // The type gets a second name, "Cane", and the checks below show that this name is
            // registered too.
            stack.CreateType("Dog", false, "Cane");
            stack.Outdent(Frame.Type.Data);
            // Creating a type under the second name counts as a duplicate.
            Assert.Equal(Error.DuplicateType, Fails(() => stack.CreateType("Cane", false)));
            // Reading through "Cane" finds the type, so the error is an unknown field rather than
            // UndefinedType.
            Assert.Equal(Error.UndefinedVariable, Fails(() => stack.ReadStaticField("Cane", "x")));
        }

        [Fact]
        public void AssignmentUpdatesTheInnermostFrameHoldingTheNameElseTheCurrentOne()
        {
            var stack = new Stack(new Registry());
            stack.Indent();
            stack.WriteVariable("outer", new IntegerValue(1));
            stack.Indent();
            // "outer" already exists in the enclosing frame, so this write updates it there, and
            // the value 2 survives the Outdent.
            stack.WriteVariable("outer", new IntegerValue(2));
            // "inner" exists nowhere yet, so it lands in the current frame and disappears with it.
            stack.WriteVariable("inner", new IntegerValue(3));
            stack.Outdent(Frame.Type.Primary);
            Assert.Equal(2L, stack.ReadVariable("outer").AsLong());
            Assert.False(stack.HasVariable("inner"));
        }

        [Fact]
        public void ModulesNeedAnExistingFileOrCode()
        {
            // A missing file is rejected when the Module is constructed, not later when it is
            // used.
            Assert.Throws<FileNotFoundException>(() => new Module(new FileInfo("missing.emal")));
            Assert.Throws<ArgumentNullException>(() => new Module((string)null));
            // GetTempFileName creates an empty file, so the file-based module below passes the
            // existence check.
            string path = Path.GetTempFileName();
            var chain = new LoadChain();
            chain.Add(new Module("x = 1"));
            chain.Add(new Module(new FileInfo(path)));
            // The file module was the second one added, after the inline code module, so lookup by
            // its path returns Index 1.
            Assert.Equal(1, chain.Get(new FileInfo(path)).Index);
            // Looking up a path that was never added returns null rather than throwing.
            Assert.Null(chain.Get(new FileInfo(path + ".other")));
        }
    }
}
