/*
 * Turns script text into a tree of nodes in one forward pass. Parse calls ParseScript, which picks
 * the script kind from its first keyword and descends through declaration, statement and
 * expression parsers. Expressions climb the precedence table in ParseBinary, then go through
 * ParseUnary and ParsePrimary. Each node parser records a Position with Start before its first
 * token and passes it to End, which reads the consumed-token count and the end of the last token
 * that Next recorded. Every failure goes through Fail, which logs one error and yields a
 * ParseAbort that Parse catches to return null.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using GoldParser;
using Telbezo.Palplus.Base.Units;
using Telbezo.Palplus.SampleLibrary.AbstractSyntaxTree.Helper;

namespace Telbezo.Palplus.SampleLibrary.AbstractSyntaxTree
{
    /// <summary>
    /// Parses a script into its syntax tree: a recursive descent over the tokens of the GoldParser
    /// scanner. Keywords ignore case; every node gets the bounds of its text. The first mistake is
    /// reported to the error logger (lexical error, syntax error with the expected tokens, or a
    /// block comment without its end) and ends the parse.
    /// </summary>
    public sealed class SyntaxAnalyzer
    {
        /// <summary>
        /// Handed to the scanner together with Punctuation; each text that the parsers below pass
        /// to Is, Accept or Expect appears in one of these two arrays.
        /// </summary>
        private static readonly string[] Keywords =
        {
            "program", "module", "cycle", "method", "sample", "procedure", "function", "const", "type", "var",
            "scheduler", "mandatory", "range", "set", "begin", "end", "critical", "except", "on", "do", "if",
            "then", "else", "for", "to", "step", "return", "raise", "and", "or", "not", "is", "true", "false", "none"
        };

        /// <summary>
        /// Besides operators and delimiters, ParsePrimary uses #, @ and $ as prefixes of
        /// enumeration, object and scheduler directive literals, and ParseNumber accepts % as a
        /// unit.
        /// </summary>
        private static readonly string[] Punctuation =
        {
            ":=", "<=", ">=", "<>", "..", "+", "-", "*", "/", "=", "<", ">", "(", ")", "[", "]", ",", ";", ":", ".",
            "#", "@", "$", "%"
        };

        /// <summary>
        /// The binary operators from the loosest to the tightest binding; comparisons do not chain.
        /// </summary>
        private static readonly string[][] BinaryOperators =
        {
            new[] { "or" }, new[] { "and" }, new[] { "=", "<>", "<", "<=", ">", ">=", "is" }, new[] { "+", "-" }, new[] { "*", "/" }
        };

        /// <summary>
        /// ParseBinary looks up the literal that AcceptOperator returned, so each text in
        /// BinaryOperators needs a key here; a missing one would throw KeyNotFoundException in the
        /// middle of a parse.
        /// </summary>
        private static readonly Dictionary<string, Operation> Operations = new Dictionary<string, Operation>
        {
            { "or", Operation.LogicalOr }, { "and", Operation.LogicalAnd }, { "=", Operation.Equal },
            { "<>", Operation.NotEqual }, { "<", Operation.Less }, { "<=", Operation.LessOrEqual },
            { ">", Operation.Greater }, { ">=", Operation.GreaterOrEqual }, { "is", Operation.Is },
            { "+", Operation.Addition }, { "-", Operation.Subtraction }, { "*", Operation.Multiplication },
            { "/", Operation.Division }
        };

        /// <summary>
        /// The token source: Check, TokenSymbol and TokenText read the current token, and only Next
        /// advances it.
        /// </summary>
        private readonly Parser parser;
        private readonly ErrorLogger errorLogger;
        /// <summary>
        /// Tokens consumed so far. Start copies it into Position.Count; End compares against it to
        /// tell whether a node took any token, and ParseDeclarations returns null when it did not
        /// change.
        /// </summary>
        private int consumed;
        /// <summary>
        /// Line and exclusive end column of the last consumed token, both set by Next; End uses
        /// them as a node's end, and ParseNumber uses them to tell whether a / touches the unit
        /// before it.
        /// </summary>
        private int lastLine;
        private int lastEndColumn;

        public SyntaxAnalyzer(TextReader reader, ErrorLogger errorLogger)
        {
            this.parser = new Parser(reader, Keywords, Punctuation);
            this.errorLogger = errorLogger;
            // AddParserError receives only an error code, so the logger is given the scanner
            // before parsing starts.
            errorLogger.Parser = this.parser;
        }

        /// <summary>
        /// Returns the root node (Program, Module, ScriptCycle, ScriptMethod or ScriptSample), or
        /// null when an error was reported.
        /// </summary>
        public Node Parse()
        {
            // Only ParseAbort is caught; any other exception from the scanner or from building
            // nodes reaches the caller.
            try
            {
                Node root = this.ParseScript();
                // The script must be followed by the end of input; trailing text, such as a second
                // script or a stray end, fails here as a syntax error.
                if (!this.parser.Check(Symbol.End))
                {
                    throw this.Fail();
                }
                return root;
            }
            catch (ParseAbort)
            {
                return null;
            }
        }

        /// <summary>
        /// Chooses the script kind by its first keyword, trying program, module, cycle, method and
        /// sample in that order; any other first token is reported by Fail.
        /// </summary>
        private Node ParseScript()
        {
            Position start = this.Start();
            if (this.Accept("program"))
            {
                var program = new Program { Name = this.ParseIdentifier() };
                // A colon after the name gives the program a return type, and IsFunctionProcedure
                // reads that from the TypeDenoter set here.
                if (this.Accept(":"))
                {
                    program.TypeDenoter = this.ParseTypeDenoter();
                }
                this.Expect(";");
                // ParseDeclarations returns null when no section keyword or procedure follows, so
                // DeclarationSection can be null while StatementBody never is.
                program.DeclarationSection = this.ParseDeclarations();
                program.StatementBody = this.ParseStatementBody();
                return this.End(program, start);
            }
            if (this.Accept("module"))
            {
                // A module is its name followed directly by procedures and functions, with no
                // semicolon, until a token that starts neither; zero procedures are allowed, and
                // end then closes the module.
                var module = new Module { Name = this.ParseIdentifier(), ProcedureDeclarationList = this.ParseList(this.IsProcedureStart, this.ParseProcedureDeclaration) };
                this.Expect("end");
                return this.End(module, start);
            }
            Position bodyStart;
            if (this.Accept("cycle"))
            {
                var cycle = new ScriptCycle { Name = this.ParseIdentifier() };
                this.Expect(";");
                // Taken after the semicolon, so CycleBody's bounds cover the declarations and
                // begin … end but not the cycle heading.
                bodyStart = this.Start();
                cycle.CycleBody = this.End(new CycleBody { DeclarationSection = this.ParseDeclarations(), StatementBody = this.ParseStatementBody() }, bodyStart);
                return this.End(cycle, start);
            }
            bool isMethod = this.Accept("method");
            // Method and sample scripts share one grammar and differ only in the node built at the
            // end; any other first token fails.
            if (!isMethod && !this.Accept("sample"))
            {
                throw this.Fail();
            }
            Identifier name = this.ParseIdentifier();
            this.Expect(";");
            // An optional var section, parsed like the one in ParseDeclarations but wrapped in a
            // VariableStructure.
            VariableStructure variables = this.ParseSection("var", () => new VariableStructure { VariableDeclarationGroups = this.ParseVariableDeclarationGroups() });
            bodyStart = this.Start();
            this.Expect("begin");
            Position callStart = this.Start();
            // The body holds exactly one call: an identifier that ParseCall requires to be
            // followed by an argument list in parentheses.
            var body = new SingleCallStatementBody { Call = this.ParseCall(callStart, this.ParseIdentifier()) };
            // A semicolon after the call is optional, so both begin F(); end and begin F() end
            // parse.
            this.Accept(";");
            this.Expect("end");
            // The return value is dropped because End sets the bounds on the same body object
            // already held.
            this.End(body, bodyStart);
            return isMethod
                       ? (Node)this.End(new ScriptMethod { Name = name, VariableStructure = variables, Body = body }, start)
                       : this.End(new ScriptSample { Name = name, VariableStructure = variables, Body = body }, start);
        }

        /// <summary>
        /// Sections come in a fixed order: const, type, var, scheduler, then procedures, each one
        /// optional. For var followed by const, the const keyword is not looked for again, so
        /// ParseStatementBody meets const where it expects begin and fails.
        /// </summary>
        private DeclarationSection ParseDeclarations()
        {
            Position start = this.Start();
            // Each keyword that is present must be followed by at least one declaration, since
            // these lists pass atLeastOne; const begin fails at begin.
            var section = new DeclarationSection
            {
                ConstantDeclarationSection = this.ParseSection("const", () => new ConstantDeclarationSection { ConstantDeclarations = this.ParseList(this.IsIdentifier, this.ParseConstantDeclaration, true) }),
                TypeDeclarations = this.ParseSection("type", () => this.ParseList(this.IsIdentifier, this.ParseTypeDeclaration, true)),
                VariableDeclarationSection = this.ParseSection("var", () => new VariableDeclarationSection { VariableDeclarationGroups = this.ParseVariableDeclarationGroups() }),
                SchedulerDeclarationSection = this.ParseSection("scheduler", () => new SchedulerDeclarationSection { SchedulerDeclarations = this.ParseList(this.IsIdentifier, this.ParseSchedulerDeclaration, true) })
            };
            Position proceduresStart = this.Start();
            if (this.IsProcedureStart())
            {
                section.ProcedureDeclarationSection = this.End(new ProcedureDeclarationSection { ProcedureDeclarations = this.ParseList(this.IsProcedureStart, this.ParseProcedureDeclaration) }, proceduresStart);
            }
            // No token consumed means no declarations at all, so the caller gets null rather than
            // an empty section; for program P; begin end the DeclarationSection stays null.
            return this.consumed == start.Count ? null : this.End(section, start);
        }

        /// <summary>
        /// The part after the keyword, or null when the keyword is not there.
        /// </summary>
        private T ParseSection<T>(string keyword, Func<T> parse) where T : Node
        {
            // Start is taken before the keyword, so the section's bounds include it.
            Position start = this.Start();
            return this.Accept(keyword) ? this.End(parse(), start) : null;
        }

        private ConstantDeclaration ParseConstantDeclaration()
        {
            Position start = this.Start();
            var declaration = new ConstantDeclaration { Name = this.ParseIdentifier() };
            if (this.Accept(":"))
            {
                declaration.TypeDenoter = this.ParseTypeDenoter();
            }
            this.Expect("=");
            declaration.Initializer = this.ParseExpression();
            // The bounds stop at the initializer; EndBeforeSemicolon then demands and consumes the
            // semicolon.
            return this.EndBeforeSemicolon(declaration, start);
        }

        private TypeDeclaration ParseTypeDeclaration()
        {
            Position start = this.Start();
            var declaration = new TypeDeclaration { Name = this.ParseIdentifier() };
            this.Expect("=");
            declaration.TypeDenoter = this.ParseTypeDenoter();
            return this.EndBeforeSemicolon(declaration, start);
        }

        private ListNode<VariableDeclarationGroup> ParseVariableDeclarationGroups()
        {
            return this.ParseList(this.IsIdentifier, this.ParseVariableDeclarationGroup, true);
        }

        private VariableDeclarationGroup ParseVariableDeclarationGroup()
        {
            Position start = this.Start();
            // a, b: Integer := 0; gives two VariableDeclarations; the optional initializer follows
            // :=, unlike a parameter default, which follows =.
            var group = new VariableDeclarationGroup { VariableDeclarations = this.ParseSeparated(this.ParseVariableDeclaration, ",") };
            this.Expect(":");
            group.TypeDenoter = this.ParseTypeDenoter();
            if (this.Accept(":="))
            {
                group.OptionalInitializer = this.ParseExpression();
            }
            // Each declaration receives references to the group's TypeDenoter and initializer, not
            // copies; in a, b: Integer := 0 both declarations share one initializer node.
            foreach (VariableDeclaration declaration in group.VariableDeclarations.List)
            {
                declaration.TypeDenoter = group.TypeDenoter;
                declaration.OptionalInitializer = group.OptionalInitializer;
            }
            return this.EndBeforeSemicolon(group, start);
        }

        private VariableDeclaration ParseVariableDeclaration()
        {
            Position start = this.Start();
            return this.End(new VariableDeclaration { Name = this.ParseIdentifier() }, start);
        }

        private SchedulerDirectiveDeclaration ParseSchedulerDeclaration()
        {
            Position start = this.Start();
            var declaration = new SchedulerDirectiveDeclaration { Name = this.ParseIdentifier() };
            this.Expect("=");
            Position valueStart = this.Start();
            // A value that starts with an identifier is taken as just that variable name, so X = Y
            // + 1; stops after Y and fails when EndBeforeSemicolon meets + instead of the
            // semicolon. Literals such as true or $Name go through ParseExpression.
            declaration.Expression = this.IsIdentifier()
                                         ? this.End(new VariableExpression { Name = this.ParseIdentifier() }, valueStart)
                                         : this.ParseExpression();
            return this.EndBeforeSemicolon(declaration, start);
        }

        private ProcedureDeclaration ParseProcedureDeclaration()
        {
            Position start = this.Start();
            // function commits the declaration to a return type below; otherwise the keyword must
            // be procedure, which IsProcedureStart has already seen in both callers.
            bool isFunction = this.Accept("function");
            if (!isFunction)
            {
                this.Expect("procedure");
            }
            var heading = new Heading { Name = this.ParseIdentifier() };
            Position parametersStart = this.Start();
            ListNode<FormalParameterDeclaration> parameters = null;
            if (this.Accept("("))
            {
                // () gives an empty list. Parameters inside are separated by semicolons, so a
                // trailing one, as in (a: Integer;), fails at the closing parenthesis.
                parameters = this.Is(")") ? this.EmptyList<FormalParameterDeclaration>() : this.ParseSeparated(this.ParseFormalParameter, ";");
                this.Expect(")");
            }
            // A heading without parentheses also gets an empty list; because no token was
            // consumed, End gives it the bounds of the current token.
            heading.FormalParameterSection = this.End(new FormalParameterSection { FormalParameters = parameters ?? this.EmptyList<FormalParameterDeclaration>() }, parametersStart);
            if (isFunction)
            {
                this.Expect(":");
                heading.OptionalReturnType = this.ParseTypeDenoter();
            }
            // The heading's bounds run from the keyword to the return type, and the semicolon
            // after them is required.
            this.EndBeforeSemicolon(heading, start);
            var procedure = new ProcedureDeclaration { Heading = heading, DeclarationSection = this.ParseDeclarations(), StatementBody = this.ParseStatementBody() };
            this.End(procedure, start);
            // A semicolon after the body's end is optional and falls outside the procedure's
            // bounds, which were set just before.
            this.Accept(";");
            return procedure;
        }

        private FormalParameterDeclaration ParseFormalParameter()
        {
            Position start = this.Start();
            // Object initializer members are evaluated in order, so the optional mandatory keyword
            // is accepted before the name is read.
            var parameter = new FormalParameterDeclaration { IsMandatory = this.Accept("mandatory"), Name = this.ParseIdentifier() };
            this.Expect(":");
            parameter.TypeDenoter = this.ParseTypeDenoter();
            // The parameter keeps references to the range and set of its own type denoter, either
            // of which may be null.
            parameter.OptionalRange = parameter.TypeDenoter.OptionalRange;
            parameter.OptionalSet = parameter.TypeDenoter.OptionalSet;
            // A default value follows =; with range 0 .. 10 = 5 the bounds take 0 and 10 and the
            // default is 5.
            if (this.Accept("="))
            {
                parameter.OptionalInitializer = this.ParseExpression();
            }
            return this.End(parameter, start);
        }

        private TypeDenoter ParseTypeDenoter()
        {
            Position start = this.Start();
            var type = new TypeDenoter { Name = this.ParseIdentifier() };
            // DataType is copied from the type name's text as written.
            type.DataType = type.Name.String;
            Position partStart = this.Start();
            // A range comes before a set when both are present; with set (…) range … the range is
            // left unparsed and the caller fails on it.
            if (this.Accept("range"))
            {
                // The bounds stop before the comparisons, so a parameter's "= default" can follow.
                var range = new Range { LowExpression = this.ParseBinary(3) };
                this.Expect("..");
                range.HighExpression = this.ParseBinary(3);
                type.OptionalRange = this.End(range, partStart);
            }
            partStart = this.Start();
            if (this.Accept("set"))
            {
                this.Expect("(");
                // A set needs at least one element, with elements separated by commas; set ()
                // fails at the closing parenthesis.
                var set = new Set { Elements = this.ParseSeparated(this.ParseSetElement, ",") };
                this.Expect(")");
                type.OptionalSet = this.End(set, partStart);
            }
            return this.End(type, start);
        }

        private SetElement ParseSetElement()
        {
            Position start = this.Start();
            var element = new SetElement();
            // Two-token lookahead: an identifier followed by a colon is the element's name, as in
            // Low: 1. It becomes an enumeration literal without the # that ParsePrimary needs, and
            // its value is the name's text, which Set.FindAll compares against.
            if (this.parser.TokenSymbol == Symbol.Identifier && this.parser.PeekSymbol(1) == Symbol.Of(":"))
            {
                element.OptionalName = this.ParseEnumeration(start);
                this.Expect(":");
            }
            element.Expression = this.ParseExpression();
            return this.End(element, start);
        }

        private StatementBody ParseStatementBody()
        {
            Position start = this.Start();
            this.Expect("begin");
            // The list may be empty, so begin end is a valid body.
            var body = new StatementBody { Statements = this.ParseStatements() };
            this.Expect("end");
            return this.End(body, start);
        }

        private ListNode<Statement> ParseStatements()
        {
            // Statements continue while the current token can start one; the first other token,
            // such as end, else, except or on, ends the list for the caller to check. The
            // non-short-circuit | only reads the current token, so evaluating every test changes
            // nothing.
            return this.ParseList(
                () => this.IsIdentifier() | this.Is("if") | this.Is("for") | this.Is("return") | this.Is("raise") |
                      this.Is("begin") | this.Is("critical") | this.Is(";"),
                this.ParseStatement);
        }

        private Statement ParseStatement()
        {
            Position start = this.Start();
            // A lone semicolon is an empty statement, which is how a semicolon after a block's end
            // is taken up.
            if (this.Accept(";"))
            {
                return this.End(new EmptyStatement(), start);
            }
            // if has one end closing both branches; the then statements stop at else or end. An
            // else branch holding another if needs that inner if's own end as well.
            if (this.Accept("if"))
            {
                var statement = new IfStatement { GuardExpression = this.ParseExpression() };
                this.Expect("then");
                statement.ThenStatements = this.ParseStatements();
                if (this.Accept("else"))
                {
                    statement.OptionalElseStatements = this.ParseStatements();
                }
                this.Expect("end");
                return this.End(statement, start);
            }
            if (this.Accept("for"))
            {
                // for starts with an assignment to the loop variable; Start is taken before its
                // identifier, so the assignment's bounds exclude the for keyword.
                var statement = new ForStatement { Assignement = this.ParseAssignment(this.Start(), this.ParseIdentifier()) };
                this.Expect("to");
                statement.HighExpression = this.ParseExpression();
                if (this.Accept("step"))
                {
                    statement.OptionalStepExpression = this.ParseExpression();
                }
                this.Expect("do");
                statement.Statements = this.ParseStatements();
                this.Expect("end");
                return this.End(statement, start);
            }
            if (this.Accept("return"))
            {
                // return needs an expression; a bare return; fails in ParsePrimary at the
                // semicolon.
                return this.EndBeforeSemicolon(new ReturnStatement { Expression = this.ParseExpression() }, start);
            }
            if (this.Accept("raise"))
            {
                var statement = new RaiseStatement { Identifier = this.ParseIdentifier() };
                // The message is taken only when a string literal comes next; StringToken removes
                // its quotes.
                if (this.parser.Check(Symbol.StringLiteral))
                {
                    statement.Message = this.StringToken();
                }
                return this.EndBeforeSemicolon(statement, start);
            }
            // critical must be followed by begin, and a plain begin makes a non-critical block.
            // Unlike simple statements, a block needs no semicolon after its end.
            bool critical = this.Accept("critical");
            if (critical || this.Is("begin"))
            {
                this.Expect("begin");
                var block = new BlockStatement { Critical = critical, Statements = this.ParseStatements() };
                if (this.Accept("except"))
                {
                    // Handlers are read while the token is on. An optional else handler follows
                    // them; it is built with an empty identifier list and stored apart as
                    // CommonExceptionHandler.
                    block.ExceptionHandlers = this.ParseList(() => this.Is("on"), this.ParseExceptionHandler);
                    Position commonStart = this.Start();
                    if (this.Accept("else"))
                    {
                        block.CommonExceptionHandler = this.End(new ExceptionHandler { Identifiers = this.EmptyList<Identifier>(), Statements = this.ParseStatements() }, commonStart);
                    }
                }
                // Without except, or with except followed by neither on nor else, the handler list
                // is empty rather than null.
                block.ExceptionHandlers = block.ExceptionHandlers ?? this.EmptyList<ExceptionHandler>();
                this.Expect("end");
                return this.End(block, start);
            }
            Identifier name = this.ParseIdentifier();
            // Any other statement starts with an identifier. A parenthesis after it makes a call,
            // and anything else an assignment that requires :=; both must end with a semicolon.
            return this.EndBeforeSemicolon(this.Is("(") ? this.ParseCall(start, name) : (Statement)this.ParseAssignment(start, name), start);
        }

        private ExceptionHandler ParseExceptionHandler()
        {
            Position start = this.Start();
            this.Expect("on");
            // on A, B do … names one or more exceptions; its statements stop at the next on, else
            // or end.
            var handler = new ExceptionHandler { Identifiers = this.ParseSeparated(this.ParseIdentifier, ",") };
            this.Expect("do");
            handler.Statements = this.ParseStatements();
            return this.End(handler, start);
        }

        private Assignment ParseAssignment(Position start, Identifier name)
        {
            // The variable's bounds cover only the name because End runs before := is consumed;
            // the assignment's bounds run on to the end of the expression.
            var variable = this.End(new Variable { Name = name }, start);
            this.Expect(":=");
            return this.End(new Assignment { Variable = variable, Expression = this.ParseExpression() }, start);
        }

        private Call ParseCall(Position start, Identifier name)
        {
            var call = new Call { Identifier = name };
            OverlapToken overlapToken;
            // A call whose name parses as an OverlapToken member gets OverlapInfo; this overload
            // of Enum.TryParse is case-sensitive, so a name that differs in case gets none.
            if (Enum.TryParse(name.String, out overlapToken))
            {
                call.OverlapInfo = new OverlapInfo(overlapToken);
            }
            this.Expect("(");
            // f() gives an empty list; otherwise arguments are separated by commas, and a trailing
            // comma fails.
            call.Arguments = this.Is(")") ? this.EmptyList<Argument>() : this.ParseSeparated(this.ParseArgument, ",");
            this.Expect(")");
            return this.End(call, start);
        }

        private Argument ParseArgument()
        {
            Position start = this.Start();
            Identifier name = null;
            // An identifier followed by = is an argument name, so f(a = b) always passes b as the
            // argument named a, never the comparison a = b.
            if (this.parser.TokenSymbol == Symbol.Identifier && this.parser.PeekSymbol(1) == Symbol.Of("="))
            {
                name = this.ParseIdentifier();
                this.Expect("=");
            }
            return this.End(new Argument(name, this.ParseExpression()), start);
        }

        private Expression ParseExpression()
        {
            return this.ParseBinary(0);
        }

        private Expression ParseBinary(int level)
        {
            // level indexes BinaryOperators; one past the last level hands over to the unary
            // operators, which bind tighter than any binary one.
            if (level == BinaryOperators.Length)
            {
                return this.ParseUnary();
            }
            Position start = this.Start();
            // Each level parses the next tighter level for its operands, so a or b and c = d + e *
            // f groups as a or (b and (c = (d + (e * f)))).
            Expression left = this.ParseBinary(level + 1);
            string literal;
            // The loop makes operators left-associative: 1 - 2 - 3 becomes (1 - 2) - 3. Both nodes
            // share start, so their bounds begin at 1.
            while ((literal = this.AcceptOperator(BinaryOperators[level])) != null)
            {
                left = this.End(new BinaryExpression { LeftOperand = left, Operation = Operations[literal], OperatorLiteral = literal, RightOperand = this.ParseBinary(level + 1) }, start);
                // Level 2 holds the comparisons. Stopping after one leaves the second < of a < b <
                // c unconsumed, so the enclosing construct meets it where it expects something
                // else.
                if (level == 2)
                {
                    break;
                }
            }
            return left;
        }

        private Expression ParseUnary()
        {
            Position start = this.Start();
            // - and not take a whole unary operand and can nest, as in - - x. Because they bind
            // tighter than comparisons, not a = b means (not a) = b.
            string literal = this.AcceptOperator(new[] { "-", "not" });
            if (literal == null)
            {
                return this.ParsePrimary();
            }
            var operation = literal == "-" ? Operation.Negation : Operation.LogicalNot;
            // A minus before a number makes a Negation node over a positive literal, not a
            // negative literal.
            return this.End(new UnaryExpression { Operation = operation, OperatorLiteral = literal, Operand = this.ParseUnary() }, start);
        }

        private Expression ParsePrimary()
        {
            Position start = this.Start();
            // Literals get their DataType and Value set here through Literal; the vector form
            // below sets only DataType.
            if (this.parser.Check(Symbol.IntegerLiteral) | this.parser.Check(Symbol.FloatLiteral))
            {
                return this.ParseNumber(start);
            }
            if (this.parser.Check(Symbol.StringLiteral))
            {
                Token text = this.StringToken();
                // The value is the text without its quotes; no escape sequences are interpreted
                // here.
                return this.Literal(new StringLiteralExpression { Literal = text }, Data.String, text.String, start);
            }
            if (this.Is("true") | this.Is("false"))
            {
                // The token is built from the keyword symbol's name, not the source text, and the
                // value compares that name with true.
                var token = new Token(this.parser.TokenSymbol.Name);
                this.Next();
                return this.Literal(new BooleanLiteralExpression { Literal = token }, Data.Boolean, token.String == "true", start);
            }
            if (this.Accept("none"))
            {
                // none has the type None and a null value; its ObjectLiteralExpression carries no
                // name.
                return this.Literal(new ObjectLiteralExpression(), Data.None, null, start);
            }
            if (this.Accept("#"))
            {
                return this.ParseEnumeration(start);
            }
            if (this.Accept("@"))
            {
                // @Name is a named object literal that can be indexed once, as in @Rack[2].
                return this.ParseIndex(start, this.End(new ObjectLiteralExpression { Name = this.Take(Symbol.Identifier) }, start));
            }
            if (this.Accept("$"))
            {
                // $A.B collects the dotted names into a plain list, not a ListNode, so the names
                // have no list bounds of their own.
                var directive = new SchedulerDirectiveLiteralExpression { Literal = new List<Identifier>() };
                do
                {
                    directive.Literal.Add(this.ParseIdentifier());
                }
                while (this.Accept("."));
                return this.End(directive, start);
            }
            if (this.Accept("("))
            {
                Expression first = this.ParseExpression();
                // A parenthesized expression keeps a PrimaryExpression wrapper whose bounds
                // include the parentheses.
                Expression result = new PrimaryExpression { Expression = first };
                if (this.Accept(","))
                {
                    // A comma makes a vector, which needs exactly three parts: (1, 2) fails where
                    // the second comma is expected, and (1, 2, 3, 4) fails where ) is expected.
                    var vector = new VectorLiteralExpression { X = first, Y = this.ParseExpression(), DataType = Data.Vector };
                    this.Expect(",");
                    vector.Z = this.ParseExpression();
                    result = vector;
                }
                this.Expect(")");
                return this.End(result, start);
            }
            Identifier name = this.ParseIdentifier();
            if (this.Is("("))
            {
                // f(…) inside an expression wraps the same kind of Call node that a call statement
                // uses, so overlap detection applies here too.
                return this.End(new FunctionCallExpression { Call = this.ParseCall(start, name) }, start);
            }
            if (this.Is("."))
            {
                // a.b.c keeps every name in order; an index after it, as in a.b[1], is not taken
                // here and is left for the caller.
                var names = new ListNode<Identifier>();
                names.List.Add(name);
                while (this.Accept("."))
                {
                    names.List.Add(this.ParseIdentifier());
                }
                return this.End(new QualifiedIdentifierExpression { IdentifierList = this.End(names, start) }, start);
            }
            // A plain name is indexed at most once; a[1][2] leaves the second [ unconsumed.
            return this.Is("[") ? this.ParseIndex(start, name) : this.End(new IdentifierExpression { Identifier = name }, start);
        }

        /// <summary>
        /// An integer or float, or with a unit after it a quantity (a unit written <c>uL/s</c>
        /// without spaces is one unit). A number too big for its type is a lexical error.
        /// </summary>
        private Expression ParseNumber(Position start)
        {
            bool isFloat = this.parser.TokenSymbol == Symbol.FloatLiteral;
            string text = this.parser.TokenText;
            int integer = 0;
            double number;
            // An integer token must be plain digits that fit in an int, so 3000000000 fails. Both
            // kinds are also parsed as a double, and a float that overflows to infinity, such as
            // 1e400, fails. Each failure is reported as a lexical error.
            if ((!isFloat && !int.TryParse(text, NumberStyles.None, CultureInfo.InvariantCulture, out integer)) ||
                !double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out number) || double.IsInfinity(number))
            {
                throw this.Fail(ParserErrorCode.LexicalError);
            }
            // The number's text becomes the token; Next also records where the number ended, which
            // the unit check below relies on.
            var token = new Token(this.Next());
            Position unitStart = this.Start();
            // Any identifier or % right after a number is its unit, so 5 s is a quantity, not a
            // number followed by a name.
            if (this.parser.Check(Symbol.Identifier) | this.Is("%"))
            {
                string symbol = this.Next();
                // A / continues the unit only when it starts exactly where the previous token
                // ended on the same line. So 10 uL/s gives the unit uL/s, while 10 uL / s divides
                // the quantity 10 uL by s. The identifier after / is not checked for adjacency.
                while (this.parser.TokenLineNumber == this.lastLine && this.parser.TokenLinePosition == this.lastEndColumn && this.Accept("/"))
                {
                    symbol += "/" + this.Take(Symbol.Identifier).String;
                }
                var quantity = new QuantityLiteralExpression { Number = token, Unit = this.End(new PhysicalUnit { Symbol = symbol }, unitStart) };
                // GetQuantityType maps the symbol to a type name; when it returns null, the node's
                // DataType and Value stay null. An integer's Quantity uses the double parsed
                // above, so 5 s holds 5.0.
                string type = Type.GetQuantityType(symbol);
                return this.Literal(quantity, type, type == null ? null : new Quantity(number, symbol), start);
            }
            // Without a unit, a float's value is the double and an integer's value is the int.
            return isFloat
                       ? (Expression)this.Literal(new FloatLiteralExpression { Literal = token }, Data.Float, number, start)
                       : this.Literal(new IntegerLiteralExpression { Literal = token }, Data.Integer, integer, start);
        }

        private EnumerationLiteralExpression ParseEnumeration(Position start)
        {
            // The literal's own bounds start at the name, while the start passed in may include a
            // leading #.
            Position literalStart = this.Start();
            var literal = this.End(new EnumerationLiteral { Token = this.Take(Symbol.Identifier) }, literalStart);
            // The value is the literal's text, the same string that Set.FindAll compares for
            // enumerations.
            return this.Literal(new EnumerationLiteralExpression { Literal = literal }, Data.Enumeration, literal.String, start);
        }

        private Expression ParseIndex(Position start, Node array)
        {
            // Only one index is read. The cast is reached only with the object literal from @,
            // because the identifier path calls this only when [ follows.
            if (!this.Accept("["))
            {
                return (Expression)array;
            }
            var element = new ArrayElementExpression { Array = array, IndexExpression = this.ParseExpression() };
            this.Expect("]");
            return this.End(element, start);
        }

        private T Literal<T>(T expression, string dataType, object value, Position start) where T : Expression
        {
            expression.DataType = dataType;
            expression.Value = value;
            return this.End(expression, start);
        }

        private Identifier ParseIdentifier()
        {
            Position start = this.Start();
            // Any other token fails through Fail, which classifies it as a lexical, comment or
            // syntax error.
            return this.End(new Identifier { Token = this.Take(Symbol.Identifier) }, start);
        }

        /// <summary>
        /// more() is checked before each element and only peeks; with atLeastOne, a false first
        /// check fails at once. The loop ends because each element parser used here consumes at
        /// least one token whenever more() holds, and a new caller must keep that true.
        /// </summary>
        private ListNode<T> ParseList<T>(Func<bool> more, Func<T> parseElement, bool atLeastOne = false) where T : Node
        {
            Position start = this.Start();
            var list = new ListNode<T>();
            if (atLeastOne && !more())
            {
                throw this.Fail();
            }
            while (more())
            {
                list.List.Add(parseElement());
            }
            return this.End(list, start);
        }

        /// <summary>
        /// At least one element is always parsed, and each separator promises another, so a
        /// trailing separator fails inside parseElement.
        /// </summary>
        private ListNode<T> ParseSeparated<T>(Func<T> parseElement, string separator) where T : Node
        {
            Position start = this.Start();
            var list = new ListNode<T>();
            do
            {
                list.List.Add(parseElement());
            }
            while (this.Accept(separator));
            return this.End(list, start);
        }

        private ListNode<T> EmptyList<T>() where T : Node
        {
            // No token is consumed, so End gives the list the bounds of the current token.
            return this.End(new ListNode<T>(), this.Start());
        }

        private bool IsIdentifier()
        {
            return this.parser.Check(Symbol.Identifier);
        }

        private bool IsProcedureStart()
        {
            return this.Is("procedure") | this.Is("function");
        }

        private bool Is(string text)
        {
            // Compares the current token's symbol without consuming it; keywords and punctuation
            // are mapped through Symbol.Of.
            return this.parser.Check(Symbol.Of(text));
        }

        private bool Accept(string text)
        {
            if (!this.Is(text))
            {
                return false;
            }
            // Consumes only on a match, so a failed Accept leaves the position unchanged for the
            // next alternative.
            this.Next();
            return true;
        }

        private void Expect(string text)
        {
            if (!this.Accept(text))
            {
                throw this.Fail();
            }
        }

        private string AcceptOperator(string[] literals)
        {
            // Tries the literals in array order and returns the one consumed; because each token
            // is one symbol, < does not match a <= token.
            foreach (string literal in literals)
            {
                if (this.Accept(literal))
                {
                    return literal;
                }
            }
            return null;
        }

        private Token Take(Symbol symbol)
        {
            // Fails unless the current token has the given symbol; on success it returns the
            // token's text as a Token.
            if (!this.parser.Check(symbol))
            {
                throw this.Fail();
            }
            return new Token(this.Next());
        }

        private Token StringToken()
        {
            string text = this.Take(Symbol.StringLiteral).String;
            // Drops the first and last characters, which are the quotes around the literal.
            return new Token(text.Substring(1, text.Length - 2));
        }

        /// <summary>
        /// Consumes the current token and returns its text.
        /// </summary>
        private string Next()
        {
            // The token's end is recorded before Advance, which moves the scanner on to the next
            // token.
            string text = this.parser.TokenText;
            this.lastLine = this.parser.TokenLineNumber;
            // This is an exclusive end column: a five-character token at column 4 gives 9.
            this.lastEndColumn = this.parser.TokenLinePosition + this.parser.TokenLength;
            this.consumed++;
            this.parser.Advance();
            return text;
        }

        private Position Start()
        {
            // Captures the start of the current, not yet consumed, token together with the
            // consumed count.
            return new Position { Line = this.parser.TokenLineNumber, Column = this.parser.TokenLinePosition, Count = this.consumed };
        }

        /// <summary>
        /// Gives the node the bounds from the start to the last consumed token; a node that took
        /// no token (an empty list) gets the bounds of the current token.
        /// </summary>
        private T End<T>(T node, Position start) where T : Node
        {
            // When tokens were consumed, the node spans from start to the last token's end; for x
            // := 1 that is from x's start to 1's end. Otherwise it spans the current token, at
            // least one column wide even when TokenLength is 0.
            node.Bounds = this.consumed > start.Count
                              ? new SourceBounds(start.Line, start.Column, this.lastLine, this.lastEndColumn)
                              : new SourceBounds(start.Line, start.Column, start.Line, start.Column + Math.Max(1, this.parser.TokenLength));
            return node;
        }

        private T EndBeforeSemicolon<T>(T node, Position start) where T : Node
        {
            // The bounds are set first, so they exclude the semicolon that Expect then requires.
            this.End(node, start);
            this.Expect(";");
            return node;
        }

        private Exception Fail()
        {
            // Classifies by the current token: a scanner error symbol is a lexical error, a
            // CommentError is a block comment without its end, and anything else is a syntax
            // error.
            return this.Fail(this.parser.TokenSymbol == Symbol.Error
                                 ? ParserErrorCode.LexicalError
                                 : this.parser.TokenSymbol == Symbol.CommentError ? ParserErrorCode.BlockCommentDelimiterMissing : ParserErrorCode.SyntaxError);
        }

        private Exception Fail(ParserErrorCode code)
        {
            // Logs the error and returns the exception instead of throwing it; every call site
            // writes throw this.Fail(...).
            this.errorLogger.AddParserError(code);
            return new ParseAbort();
        }

        /// <summary>
        /// A snapshot taken by Start before a node's first token.
        /// </summary>
        private struct Position
        {
            public int Line;
            public int Column;
            /// <summary>
            /// Tokens consumed at capture time; End compares it with consumed.
            /// </summary>
            public int Count;
        }

        /// <summary>
        /// Private, so only Parse catches it; it carries no data because the error has already been
        /// logged.
        /// </summary>
        private sealed class ParseAbort : Exception
        {
        }
    }
}
