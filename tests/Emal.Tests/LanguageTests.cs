/*
 * Checks the language through short scripts fed on standard input. Each case compares the exit
 * code, the output written before any failure, and the error message with its line.
 */
using Xunit;

namespace Emal.Tests
{
    /// <summary>
    /// The parser's rules, the evaluator's routes and their error paths, through scripts on
    /// standard input.
    /// </summary>
    public class LanguageTests
    {
        static (int code, string output, string error) Run(params string[] lines)
        {
            // Each argument is one script line, and a final newline ends the last one.
            return Runner.Emal(null, string.Join("\n", lines) + "\n", "-i");
        }

        [Fact]
        public void OperatorsBindFromLoosestToTightest()
        {
            // 1 + 2 * 3 is 7, -2 ** 2 is -4 and 2 ** 3 ** 2 is 512, so ** binds tighter than unary
            // minus and groups from the right. 6 & 3 | 8 ^ 1 is 2 | 9 = 11, and 1 << 2 + 1 is 8.
            var run = Run("write(0, 0, Text(1 + 2 * 3) + \" \" + Text(-2 ** 2) + \" \" + Text(2 ** 3 ** 2) + \" \" + Text((1 + 2) * 3))",
                "write(0, 0, \" \" + Text(1 < 2 == 3 > 2) + Text(6 & 3 | 8 ^ 1) + \" \" + Text(1 << 2 + 1) + Text(vero || falso && falso))",
                "write(0, 0, Text(!(2 >= 3) && 2 <= 2) + \" \" + Text(7 % 4 * 2) + Text(~0))");
            // vero || falso && falso gives 1 only if && binds tighter, and 7 % 4 * 2 is 6 because
            // it groups from the left.
            Assert.Equal((0, "7 -4 512 9 111 811 6-1", ""), run);
        }

        [Fact]
        public void BlocksFollowIndentationAndOwnAFrame()
        {
            // The blank line, the comment and the block comment ending at column 0 do not close
            // the if block. The while takes x from 2 to 4, and inner, set inside the if block, is
            // gone after it.
            var run = Run("x = 1", "if x == 1", "", "    // a comment does not count", "    /* nor does", "a block comment */",
                "    x = 2", "    inner = 5", "else", "    x = 3", "while x < 4", "    x++",
                "write(0, 0, Text(x))", "write(0, 0, inner)");
            Assert.Equal((65, "4", "error: UndefinedVariable: inner at line 14\n"), run);
        }

        [Theory]
        [InlineData("if 1 == 1\nwrite(0, 0, \"x\")", "an indented block is expected at line 1")]
        [InlineData("if 1 == 1\n    a = 1\n  b = 2", "the indentation does not match the block's at line 3")]
        [InlineData("  a = 1", "unexpected indentation at line 1")]
        [InlineData("else", "else without if at line 1")]
        [InlineData("a = 1 2", "unexpected '2' at line 1")]
        [InlineData("a = (1", "')' is expected at line 1")]
        [InlineData("1 = a", "only a name, a member or a subscript can be assigned at line 1")]
        [InlineData("a = \"open", "the text is not closed at line 1")]
        [InlineData("a = 1 $ 2", "unexpected character '$' at line 1")]
        [InlineData("include x", "a file name is expected at line 1")]
        [InlineData("type 1", "a name is expected at line 1")]
        public void SyntaxErrorsGiveTheLine(string code, string error)
        {
            // Every case fails before anything runs, with code 65 and the line in the message.
            Assert.Equal((65, "", "error: SyntaxError: " + error + "\n"), Run(code));
        }

        [Fact]
        public void TypesKeepStaticFieldsAcrossStretching()
        {
            // The second declaration of Dog adds legs and keeps name, so Dog.legs + 1 is 5; an
            // unknown static field is reported as type and field.
            var run = Run("type Dog", "    name = \"fido\"", "tipo Dog", "    legs = 4", "Dog.legs = Dog.legs + 1",
                "write(0, 0, Dog.name + Text(Dog.legs))", "write(0, 0, Dog.tail)");
            Assert.Equal((65, "fido5", "error: UndefinedVariable: Dog.tail at line 7\n"), run);
        }

        [Fact]
        public void BuiltInTypesConvertExplicitly()
        {
            // Integer("12") + 1 is 13, then 1.5, 1 for vero and b, hence "131.51b". Converting "x"
            // to an integer fails, naming both types.
            var run = Run("write(0, 0, Text(Integer(\"12\") + 1) + Testo(Decimale(\"1.5\")) + Text(Logical(vero)) + Blob(\"b\"))", "x = Intero(\"x\")");
            Assert.Equal((65, "131.51b", "error: InvalidConversion: Text to Integer at line 2\n"), run);
        }

        [Fact]
        public void WriteChoosesThePortOverloadByTheValue()
        {
            // Text is written as is, the integer 65 as the character A, and the blob raw; a
            // decimal matches none of these, so the error asks for an event.
            var run = Run("scrivi(0, 0, \"text \")", "write(0, 0, 65)", "write(0, 0, Blob(\" raw\"))", "write(0, 0, 1.5)");
            Assert.Equal((65, "text A raw", "error: InvalidOperation: an event is expected at line 4\n"), run);
        }

        [Fact]
        public void EventsCarryTheirFieldsAndOnlyEventsDo()
        {
            var run = Run("e = evento()", "e.X = 3", "e.KeyChar = \"k\"", "e.KeyShift = vero",
                "write(0, 0, Text(e.X) + e.KeyChar + Text(e.KeyShift))", "write(0, 0, Text(e.Nothing))");
            // Fields set on an event read back, and an unknown one is UndefinedVariable; member
            // access on a number is InvalidOperation.
            Assert.Equal((65, "3k1", "error: UndefinedVariable: Nothing at line 6\n"), run);
            Assert.Equal("error: InvalidOperation: no members on 5 at line 1\n", Run("x = 5.X").error);
        }

        [Fact]
        public void EmptySlotsAndPortErrorsReachTheScriptWithTheLine()
        {
            // Slot 2 has no port; address 99 on slot 0 and start on slot 4 fail with PortError,
            // still giving the script line.
            Assert.Equal((65, "", "error: EmptySlot: 2 at line 2\n"), Run("x = 1", "write(2, 0, 1)"));
            Assert.Equal((65, "", "error: PortError at line 1\n"), Run("write(0, 99, 1)"));
            Assert.Equal((65, "", "error: PortError at line 1\n"), Run("start(4, 0)"));
        }

        [Fact]
        public void MissingIncludeIsAnError()
        {
            Assert.Equal((65, "", "error: ModuleNotFound: none.emal at line 1\n"), Run("include \"none.emal\""));
        }
    }
}
