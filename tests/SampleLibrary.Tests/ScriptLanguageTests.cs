/*
 * Exercises the script language's parser and printer. One test parses a program that uses most of
 * the grammar, together with short module, cycle, method and sample scripts. It checks that
 * printing, reparsing and printing again gives the same text, that every concrete Node subclass in
 * the assembly appears in the trees, and it reads tree parts that later stages use. A theory feeds
 * scripts that each contain one lexical or syntax mistake and checks the single error, its
 * position and the null result. Helpers parse from a StringReader, print through PrinterVisitor
 * and walk trees by reflection.
 */
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Telbezo.Palplus.Base.Units;
using Telbezo.Palplus.SampleLibrary.AbstractSyntaxTree;
using Telbezo.Palplus.SampleLibrary.Visitors;
using Xunit;

namespace Telbezo.Palplus.SampleLibrary.Tests
{
    public class ScriptLanguageTests
    {
        private const string ProgramScript = @"program Demo : Float;
const
    MaxCount : Integer = 10;
type
    Small = Integer range 1 .. 10;
    Speed = Integer set (Slow: 1, Fast: 10);
var
    i, n : Integer := 0;
    total : Float;
    tray : Tray;
    position : Vector := (1.0, 2.0, -3.5);
scheduler
    ConditionalWash = TRUE;
    ExecuteOverlapped = Overlap;
procedure Rinse(mandatory target : Vial; speed : Speed = #Fast; count : Small = 2; flow : Flow = 10 uL/s);
begin
    Wash(target = target, cycles = count, flow = flow);
end;
function Twice(x : Float) : Float;
begin
    return x * 2;
end
begin
    (* a block
       comment *)
    total := 0.5e1; // a line comment
    for i := 1 to MaxCount step 2 do
        total := total + Twice(i);
    end
    if not (total > 100.0) AND i is Integer then
        Rinse(tray[3], speed = #Slow);
    else
        SetStatus(key = ""Done"", total, duration = 2.5 s);
    end
    critical begin
        n := Allocate(resource = @Incubator);
        WaitOverlap();
    end
    begin
        Move(source = @Tray1[2], target = none, temperature = 40 C, ratio = 50 %);
        raise PalOperationFailedException ""failed"";
    except
        on PalOperationFailedException, PalActivityRuntimeError do
            ;
        else
            raise PalInvalidOperationException;
    end
    if $WashIsRequired or tray.Volume >= 1 uL then
        SetBusy();
    end
    return total / 2;
end";

        [Fact]
        public void ScriptsParseIntoTheTreeAndTheirPrintParsesToTheSamePrint()
        {
            // The module script uses \r\n line breaks and the others \n, so both line endings go
            // through the parser.
            var scripts = new[]
            {
                ProgramScript,
                "module M procedure A(x : Integer);\r\nbegin\r\nend\r\nend",
                "cycle C;\nbegin\n  Mix(speed = 300 rpm);\nend",
                "method M;\nvar a : Integer := 1;\nbegin\n  RunCycle(a = a)\nend",
                "sample S;\nbegin\n  M(b = \"x\");\nend"
            };
            var errorLogger = new ErrorLogger();
            var roots = new List<Node>();
            foreach (string script in scripts)
            {
                Node root = Parse(script, errorLogger);
                string print = Print(root);
                // The reparsed print is compared with the first print, not with the source, so
                // formatting that differs from the source does not matter.
                Assert.Equal(print, Print(Parse(print, errorLogger)));
                roots.Add(root);
            }
            // One logger collects all ten parses, so zero here means none of them reported
            // anything.
            Assert.Equal(0, errorLogger.ErrorCount);

            // Every kind of node comes from the text, and every node has bounds the logger accepts.
            var nodes = Nodes(roots).ToList();
            // A closed generic node type is reduced to its definition so that it matches the open
            // generic type that GetTypes returns.
            var kinds = nodes.Select(n => n.GetType().IsGenericType ? n.GetType().GetGenericTypeDefinition() : n.GetType());
            var allKinds = typeof(Node).Assembly.GetTypes().Where(t => t.IsSubclassOf(typeof(Node)) && !t.IsAbstract);
            // Except leaves any concrete Node subclass that never occurred in the parsed trees.
            Assert.Empty(allKinds.Except(kinds));
            // Each node's bounds are logged once; this passes as long as no call throws. The error
            // below has no bounds at all.
            nodes.ForEach(n => errorLogger.AddValidatingNodeWarning(n.Bounds, "bounds"));
            errorLogger.AddInternalError("zero bounds");

            // The parts the runners read.
            var program = (Program)roots[0];
            Assert.True(program.IsFunctionProcedure);
            Assert.Equal("Float", program.TypeDenoter.DataType);
            List<Statement> statements = program.StatementBody.Statements.List;
            Assert.IsType<ReturnStatement>(statements.Last());
            var loop = (ForStatement)statements[1];
            Assert.Equal("i", loop.Assignement.Variable.Name.String);
            // The step expression 2 is a literal, so its constant Value is already set at parse
            // time.
            Assert.Equal(2, loop.OptionalStepExpression.Value);
            Assert.Equal((27, 5, 29, 8), (loop.Bounds.StartLine, loop.Bounds.StartColumn, loop.Bounds.EndLine, loop.Bounds.EndColumn));
            // The first then-statement is the Rinse call. Its first argument tray[3] is positional
            // and is an element access on a plain identifier.
            var rinse = (Call)((IfStatement)statements[2]).ThenStatements.List[0];
            Assert.False(rinse.Arguments.List[0].IsNamedArgument());
            Assert.IsType<Identifier>(((ArrayElementExpression)rinse.Arguments.List[0].ArgumentExpression).Array);
            // GetArgument looks the argument up by name. The set member #Slow keeps its name
            // "Slow" as its value.
            Assert.Equal("Slow", rinse.GetArgument("speed").ArgumentExpression.Value);
            var block = (BlockStatement)statements[3];
            Assert.True(block.Critical);
            // The Allocate call sits inside an assignment as a function call, and its overlap info
            // carries the Allocate token.
            Assert.Equal(OverlapToken.Allocate, ((FunctionCallExpression)((Assignment)block.Statements.List[0]).Expression).Call.OverlapInfo.OverlapToken);
            var handlers = (BlockStatement)statements[4];
            // The handler "on PalOperationFailedException, PalActivityRuntimeError" lists two
            // identifiers. The else branch becomes CommonExceptionHandler.
            Assert.Equal(2, handlers.ExceptionHandlers.List[0].Identifiers.List.Count);
            Assert.NotNull(handlers.CommonExceptionHandler);
            // Rinse's parameters are target, speed, count and flow, so index 3 is flow. Its
            // default "10 uL/s" becomes a Quantity with that unit and the data type Flow.
            FormalParameterDeclaration flow = program.DeclarationSection.ProcedureDeclarationSection.ProcedureDeclarations.List[0].Heading.FormalParameterSection.FormalParameters.List[3];
            Assert.Equal(new Quantity(10, "uL/s"), flow.OptionalInitializer.Value);
            Assert.Equal("Flow", flow.OptionalInitializer.DataType);
        }

        /// <summary>
        /// Each row gives a script, the script line and column where the error starts, and its full
        /// text. The expected-token lists end with a space. For example, in "  x := ;" the ';' is
        /// at column 8.
        /// </summary>
        [Theory]
        [InlineData("program P;\nbegin\n  x := ;\nend", 3, 8,
                    "E005 Syntax error: Invalid token ';', expecting one of these tokens: '-' 'not' IntegerLiteral FloatLiteral StringLiteral 'true' 'false' 'none' '#' '@' '$' '(' Identifier ")]
        [InlineData("program P; begin", 1, 17,
                    "E005 Syntax error: Invalid token '(EOF)', expecting one of these tokens: Identifier 'if' 'for' 'return' 'raise' 'begin' 'critical' ';' 'end' ")]
        [InlineData("procedure P; begin end", 1, 1,
                    "E005 Syntax error: Invalid token 'procedure', expecting one of these tokens: 'program' 'module' 'cycle' 'method' 'sample' ")]
        [InlineData("program P;\nbegin\n  x := 1 ? 2;\nend", 3, 10, "E004 Lexical error: Invalid token '?'")]
        [InlineData("program P;\nbegin\n  x := \"open;\nend", 3, 8, "E004 Lexical error: Invalid token '\"open;'")]
        [InlineData("program P;\nbegin\n  x := 99999999999;\nend", 3, 8, "E004 Lexical error: Invalid token '99999999999'")]
        [InlineData("program P;\n  (* open\nbegin end", 2, 3, "E006 Block comment delimiter missing at line 2")]
        public void FirstMistakeIsReportedAtItsTokenAndParseGivesNull(string script, int line, int column, string text)
        {
            var errorLogger = new ErrorLogger();

            // Parse returns null on the first mistake. The error count of 1 below shows that
            // parsing stops there without reporting follow-on errors.
            Assert.Null(new SyntaxAnalyzer(new StringReader(script), errorLogger).Parse());

            Assert.Equal(1, errorLogger.ErrorCount);
            Assert.Equal(text, errorLogger.LastErrorReason);
            Assert.Equal(line, errorLogger[0].SelectionStartScriptLine);
            Assert.Equal(column, errorLogger[0].SelectionStartScriptColumn);
        }

        private static Node Parse(string script, ErrorLogger errorLogger)
        {
            return new SyntaxAnalyzer(new StringReader(script), errorLogger).Parse();
        }

        private static string Print(Node root)
        {
            var writer = new StringWriter(CultureInfo.InvariantCulture);
            root.Visit(new PrinterVisitor(writer));
            return writer.ToString();
        }

        private static IEnumerable<Node> Nodes(object item)
        {
            // Nodes yields a node and then recurses into each public non-indexed property other
            // than String, so it walks child nodes and node lists alike.
            var node = item as Node;
            if (node != null)
            {
                return new[] { node }.Concat(node.GetType().GetProperties()
                                                 .Where(p => p.Name != "String" && p.GetIndexParameters().Length == 0)
                                                 .SelectMany(p => Nodes(p.GetValue(node))));
            }
            var items = item as IEnumerable;
            // Strings are excluded even though they enumerate chars. Any value that is neither a
            // node nor enumerable, including null, contributes nothing.
            return items == null || item is string ? Enumerable.Empty<Node>() : items.Cast<object>().SelectMany(Nodes);
        }
    }
}
