/*
 * Turns a module's text into statements. The Lexer yields Lines, each with an indent, a number and
 * tokens; the parser keeps one line of lookahead (Peek) and one current line with a token
 * position. ParseNext reads one top-level statement, and an if, while or type header is followed
 * by ParseBlock, which gathers the lines after it that are indented more and requires them all to
 * share the first one's indent. Expressions go by recursive descent: binary levels loosest first,
 * then unary, postfix and primary. Syntax errors set the evaluator's line to the current line and
 * are returned as fatal ExecutionProblems.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using libEmal.Execution;
using libEmal.Lexing;
using libEmal.Reporting;

namespace libEmal.Ast
{
    /// <summary>
    /// Builds the syntax tree of a module, one top-level statement (with its block) at a time.
    /// A header line opens a block of the more-indented lines after it.
    /// </summary>
    public class Parser : IDisposable
    {
        /// <summary>
        /// Each keyword has two spellings that map to one canonical form. Keyword checks it against
        /// a line's first token, and ExpectName refuses every spelling as a name.
        /// </summary>
        static readonly Dictionary<string, string> keywords = new Dictionary<string, string> {
            { "if", "if" }, { "se", "if" }, { "else", "else" }, { "altrimenti", "else" },
            { "while", "while" }, { "mentre", "while" }, { "type", "type" }, { "tipo", "type" },
            { "include", "include" }, { "includi", "include" }
        };

        // binary operators, loosest first; unary operators and ** bind tighter than all of them
        static readonly string[][] levels = {
            new[] { "||" }, new[] { "&&" }, new[] { "|" }, new[] { "^" }, new[] { "&" }, new[] { "==", "!=" },
            new[] { "<", ">", "<=", ">=" }, new[] { "<<", ">>" }, new[] { "+", "-" }, new[] { "*", "/", "%" }
        };

        readonly StreamReader reader;
        readonly Lexer lexer;
        readonly Evaluator context;
        /// <summary>
        /// lookahead is the next line not yet taken, or null; current is the line whose tokens are
        /// being read, and position indexes into its tokens.
        /// </summary>
        Line lookahead, current;
        int position;

        public Parser(Module module, Evaluator context)
        {
            reader = new StreamReader(module.GetStream());
            lexer = new Lexer(reader, context);
            this.context = context;
        }

        public void Dispose()
        {
            reader.Dispose();
        }

        Line Peek()
        {
            return lookahead ?? (lookahead = lexer.Next());
        }

        void Take()
        {
            // Any unread tokens of the previous line are dropped, so callers check that line with
            // End before taking the next.
            current = Peek();
            lookahead = null;
            position = 0;
        }

        ExecutionProblem Syntax(string detail)
        {
            // The reported line is current's, which is why callers Take an offending line before
            // throwing, so the error names that line and not the one before.
            context.line = current.Number;
            return new ExecutionProblem(Severity.Fatal, Error.SyntaxError, detail);
        }

        /// <summary>
        /// Null past the last token, which is how the parser detects the end of a line.
        /// </summary>
        Token Current { get { return position < current.Tokens.Count ? current.Tokens[position] : null; } }

        bool Accept(string symbol)
        {
            // Only Symbol tokens match; a name or literal with the same text does not.
            bool isFound = Current != null && Current.kind == Token.Kind.Symbol && Current.text == symbol;
            if (isFound)
                position++;
            return isFound;
        }

        void Expect(string symbol)
        {
            if (!Accept(symbol))
                throw Syntax("'" + symbol + "' is expected");
        }

        void End()
        {
            if (Current != null)
                throw Syntax("unexpected '" + Current.text + "'");
        }

        string Keyword(Line line)
        {
            string keyword = null;
            // Only the first token counts, and only when it is a Name; any other line gets null
            // and is parsed as an expression statement.
            if (line.Tokens[0].kind == Token.Kind.Name)
                keywords.TryGetValue(line.Tokens[0].text, out keyword);
            return keyword;
        }

        string ExpectName()
        {
            Token token = Current;
            if (token == null || token.kind != Token.Kind.Name || keywords.ContainsKey(token.text))
                throw Syntax("a name is expected");
            position++;
            return token.text;
        }

        /// <summary>
        /// The next top-level statement, or null at the end of the module.
        /// </summary>
        public Statement ParseNext()
        {
            if (Peek() == null)
                return null;
            // Top-level statements start at indent 0: after x = 1, a following line indented by
            // two spaces fails here, because no block owns it.
            if (Peek().Indent != 0) {
                Take();
                throw Syntax("unexpected indentation");
            }
            return ParseStatement();
        }

        public List<Statement> ParseAll()
        {
            var statements = new List<Statement>();
            for (Statement statement; (statement = ParseNext()) != null; )
                statements.Add(statement);
            return statements;
        }

        Block ParseBlock(int indent)
        {
            Line first = Peek();
            // A header must be followed by at least one line indented deeper than itself.
            if (first == null || first.Indent <= indent)
                throw Syntax("an indented block is expected");
            var statements = new List<Statement>();
            while (Peek() != null && Peek().Indent > indent) {
                // For a header at indent 0 with its first body line at 4, a later line at 2 or 6
                // fails here. Deeper lines under a nested header never reach this check, because
                // the nested ParseStatement consumes them as its own block.
                if (Peek().Indent != first.Indent) {
                    Take();
                    throw Syntax("the indentation does not match the block's");
                }
                statements.Add(ParseStatement());
            }
            // The block takes the line number of its first body line.
            return new Block(context, first.Number, statements);
        }

        Statement ParseStatement()
        {
            Take();
            int line = current.Number, indent = current.Indent;
            string keyword = Keyword(current);
            if (keyword != null)
                position++;
            switch (keyword) {
                case "if": {
                    Expression condition = ParseExpression(0);
                    End();
                    Block body = ParseBlock(indent), otherwise = null;
                    // An else pairs with this if only when its line directly follows the body at
                    // exactly the if's indent; an else anywhere else reaches the "else without if"
                    // case.
                    if (Peek() != null && Peek().Indent == indent && Keyword(Peek()) == "else") {
                        Take();
                        // Skips the else token; End then allows nothing after it on that line.
                        position++;
                        End();
                        otherwise = ParseBlock(indent);
                    }
                    return new If(context, line, condition, body, otherwise);
                }
                case "else":
                    throw Syntax("else without if");
                case "while": {
                    Expression condition = ParseExpression(0);
                    End();
                    return new While(context, line, condition, ParseBlock(indent));
                }
                case "type": {
                    string name = ExpectName();
                    End();
                    return new TypeDeclaration(context, line, name, ParseBlock(indent));
                }
                case "include": {
                    Token file = Current;
                    // The include keyword must be followed by a text literal, whose string becomes
                    // the file name.
                    if (file == null || !(file.value is TextValue))
                        throw Syntax("a file name is expected");
                    position++;
                    End();
                    return new Include(context, line, file.value.ToString());
                }
            }
            // Any other line is parsed as a full expression first; a following = or ++/-- then
            // decides the statement kind, and Assignable rejects targets such as a + b.
            Expression target = ParseExpression(0);
            Statement statement;
            if (Accept("="))
                statement = new Assign(context, line, Assignable(target), ParseExpression(0));
            else if (Accept("++") || Accept("--"))
                statement = new Step(context, line, Assignable(target), current.Tokens[position - 1].text);
            else
                statement = new ExpressionStatement(context, line, target);
            // Leftover tokens are rejected, as in x = 1 2.
            End();
            return statement;
        }

        Assignable Assignable(Expression target)
        {
            var assignable = target as Assignable;
            if (assignable == null)
                throw Syntax("only a name, a member or a subscript can be assigned");
            return assignable;
        }

        /// <summary>
        /// Level i parses operands at level i + 1 and loops, so operators at one level associate to
        /// the left: a - b - c becomes Binary(-, Binary(-, a, b), c). Past the last level, parsing
        /// passes to ParseUnary.
        /// </summary>
        Expression ParseExpression(int level)
        {
            if (level == levels.Length)
                return ParseUnary();
            Expression left = ParseExpression(level + 1);
            while (Current != null && Current.kind == Token.Kind.Symbol && levels[level].Contains(Current.text)) {
                string operation = Current.text;
                position++;
                left = new Binary(context, current.Number, operation, left, ParseExpression(level + 1));
            }
            return left;
        }

        Expression ParseUnary()
        {
            // Prefix operators recurse, so - - x nests two Unary nodes, and they bind tighter than
            // every binary level: -a * b is (-a) * b.
            foreach (string operation in new[] { "-", "+", "!", "~" })
                if (Accept(operation))
                    return new Unary(context, current.Number, operation, ParseUnary());
            Expression left = ParsePostfix();
            // The right operand of ** goes through ParseUnary, making ** right-associative: 2 ** 3
            // ** 2 is 2 ** (3 ** 2). Because a leading - is taken first, -2 ** 2 parses as -(2 **
            // 2).
            if (Accept("**"))
                return new Binary(context, current.Number, "**", left, ParseUnary());
            return left;
        }

        Expression ParsePostfix()
        {
            Expression expression = ParsePrimary();
            while (true) {
                // Postfix operators chain left to right: a.b(c)[d] becomes
                // Subscript(Call(Member(a, b), [c]), d).
                if (Accept("(")) {
                    var arguments = new List<Expression>();
                    if (!Accept(")")) {
                        do
                            arguments.Add(ParseExpression(0));
                        while (Accept(","));
                        Expect(")");
                    }
                    expression = new Call(context, current.Number, expression, arguments);
                }
                else if (Accept("."))
                    expression = new Member(context, current.Number, expression, ExpectName());
                else if (Accept("[")) {
                    Expression index = ParseExpression(0);
                    Expect("]");
                    expression = new Subscript(context, current.Number, expression, index);
                }
                else
                    return expression;
            }
        }

        Expression ParsePrimary()
        {
            Token token = Current;
            if (token == null)
                throw Syntax("an expression is expected");
            if (token.kind == Token.Kind.Literal) {
                position++;
                return new Literal(context, current.Number, token.value);
            }
            if (Accept("(")) {
                Expression expression = ParseExpression(0);
                Expect(")");
                return expression;
            }
            // Anything else must be a non-keyword name; otherwise this throws "a name is
            // expected".
            return new Name(context, current.Number, ExpectName());
        }
    }
}
