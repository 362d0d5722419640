/*
 * Turns source text into Lines of Tokens, one physical line at a time, skipping lines with no
 * tokens. Each literal token carries a ready Value, and each Line records the column of its first
 * token. A block comment can span lines because isInComment persists between Next calls. Next also
 * sets the Evaluator's current line, so errors raised while tokenizing report the right line.
 */
using System.Collections.Generic;
using System.IO;
using System.Text;
using libEmal.Execution;
using libEmal.Reporting;

namespace libEmal.Lexing
{
    public class Token
    {
        public enum Kind
        {
            Name, Literal, Symbol
        }

        public readonly Kind kind;
        public readonly string text;
        public readonly Value value;

        public Token(Kind kind, string text, Value value = null)
        {
            this.kind = kind;
            this.text = text;
            this.value = value;
        }
    }

    /// <summary>
    /// A source line with tokens; Indent is the column of its first token.
    /// </summary>
    public class Line
    {
        public readonly int Number;
        public int Indent;
        public readonly List<Token> Tokens = new List<Token>();

        public Line(int number)
        {
            Number = number;
        }
    }

    /// <summary>
    /// Splits source into lines of tokens, leaving out comments and lines with no tokens.
    /// </summary>
    public class Lexer
    {
        /// <summary>
        /// Two-character symbols come first because Array.Find takes the first match, so "**" wins
        /// over "*".
        /// </summary>
        static readonly string[] symbols = {
            "**", "==", "!=", "<=", ">=", "<<", ">>", "&&", "||", "++", "--",
            "+", "-", "*", "/", "%", "<", ">", "=", "!", "~", "&", "|", "^", "(", ")", "[", "]", ".", ","
        };

        readonly TextReader reader;
        readonly Evaluator context;
        /// <summary>
        /// Counts every line read, including lines skipped for having no tokens.
        /// </summary>
        int number;
        bool isInComment;

        public Lexer(TextReader reader, Evaluator context)
        {
            this.reader = reader;
            this.context = context;
        }

        /// <summary>
        /// The next line that has tokens, or null at the end.
        /// </summary>
        public Line Next()
        {
            string text;
            while ((text = reader.ReadLine()) != null) {
                // The line is set before tokenizing, so a syntax error reports this line.
                context.line = ++number;
                var line = new Line(number);
                Tokenize(text, line);
                if (line.Tokens.Count > 0)
                    return line;
            }
            return null;
        }

        static ExecutionProblem Syntax(string detail)
        {
            return new ExecutionProblem(Severity.Fatal, Error.SyntaxError, detail);
        }

        static void Add(Line line, int column, Token token)
        {
            // Indent is a character index, so a tab counts as one column.
            if (line.Tokens.Count == 0)
                line.Indent = column;
            line.Tokens.Add(token);
        }

        void Tokenize(string text, Line line)
        {
            int i = 0;
            while (i < text.Length) {
                if (isInComment) {
                    int end = text.IndexOf("*/", i, System.StringComparison.Ordinal);
                    // With no end marker on this line, the rest of the line is dropped and the
                    // comment carries on into the next line.
                    if (end < 0)
                        return;
                    isInComment = false;
                    i = end + 2;
                    continue;
                }
                char c = text[i];
                int start = i;
                if (char.IsWhiteSpace(c))
                    i++;
                else if (string.CompareOrdinal(text, i, "//", 0, 2) == 0)
                    return;
                else if (string.CompareOrdinal(text, i, "/*", 0, 2) == 0) {
                    isInComment = true;
                    i += 2;
                }
                else if (char.IsDigit(c)) {
                    while (i < text.Length && char.IsDigit(text[i]))
                        i++;
                    // A fraction is taken only when a digit follows the dot. "3.x" lexes as 3 and
                    // then the "." symbol. There are no signed literals, so "-5" is the "-" symbol
                    // followed by 5.
                    bool isDecimal = i + 1 < text.Length && text[i] == '.' && char.IsDigit(text[i + 1]);
                    if (isDecimal)
                        for (i++; i < text.Length && char.IsDigit(text[i]); i++) { }
                    string digits = text.Substring(start, i - start);
                    Add(line, start, new Token(Token.Kind.Literal, digits, isDecimal
                        ? new DecimalValue(decimal.Parse(digits, Value.NumberFormat))
                        : (Value)new TextValue(digits).ExplicitConvert(Registry.integerType)));
                }
                else if (char.IsLetter(c) || c == '_') {
                    // char.IsLetter accepts non-ASCII letters too.
                    while (i < text.Length && (char.IsLetterOrDigit(text[i]) || text[i] == '_'))
                        i++;
                    string word = text.Substring(start, i - start);
                    // Matching is case-sensitive, so "True" is a Name.
                    bool isTrue = word == "true" || word == "vero";
                    if (isTrue || word == "false" || word == "falso")
                        Add(line, start, new Token(Token.Kind.Literal, word, new LogicalValue(isTrue)));
                    else
                        Add(line, start, new Token(Token.Kind.Name, word));
                }
                else if (c == '"') {
                    var value = new StringBuilder();
                    for (i++; i < text.Length && text[i] != '"'; i++) {
                        if (text[i] == '\\' && i + 1 < text.Length) {
                            i++;
                            // Only \n and \t are translated; any other escaped character, such as
                            // \" or \\, is taken as is.
                            value.Append(text[i] == 'n' ? '\n' : text[i] == 't' ? '\t' : text[i]);
                        }
                        else
                            value.Append(text[i]);
                    }
                    // A text literal must close on its own line.
                    if (i == text.Length)
                        throw Syntax("the text is not closed");
                    i++;
                    // The token text keeps the quotes and the raw escapes, while the value holds
                    // the decoded text.
                    Add(line, start, new Token(Token.Kind.Literal, text.Substring(start, i - start), new TextValue(value.ToString())));
                }
                else {
                    string symbol = System.Array.Find(symbols, s => string.CompareOrdinal(text, i, s, 0, s.Length) == 0);
                    if (symbol == null)
                        throw Syntax("unexpected character '" + c + "'");
                    i += symbol.Length;
                    Add(line, start, new Token(Token.Kind.Symbol, symbol));
                }
            }
        }
    }
}
