/*
 * Checks semantic validation of scripts. ValidProgram mixes declarations, procedures, a function,
 * activities, built-ins, overlap calls, exception handlers and scheduler declarations. Validating
 * it against an InMemoryMachine must log nothing and must decorate the tree with declarations,
 * data types and call kinds. Other tests wrap a procedure body into its module and validate
 * without a machine. Theories put a snippet after "program P;" and require exactly one logged
 * entry with the given text, line and column. Helpers build a ProcedureContext around a fresh
 * ErrorLogger and parse text into a SampleScript, failing the test if parsing reports anything.
 */
using System.Collections.Generic;
using System.Linq;
using Telbezo.Palplus.Base.Units;
using Telbezo.Palplus.Local.Api;
using Telbezo.Palplus.SampleLibrary.AbstractSyntaxTree;
using Telbezo.Palplus.SampleLibrary.AbstractSyntaxTree.Helper;
using Telbezo.Palplus.SampleLibrary.Implementation;
using Telbezo.Palplus.SampleLibrary.Visitors;
using Xunit;

namespace Telbezo.Palplus.SampleLibrary.Tests
{
    public class ValidationTests
    {
        /// <summary>
        /// Half = MaxCount / 2 + 0.5 folds to 1.5, so 3 / 2 between integers gives 1 before 0.5 is
        /// added. The statement indices read below (0 total, 1 for, 2 if, 3 temperature, 6 Invoke)
        /// follow this statement order.
        /// </summary>
        private const string ValidProgram = @"program Demo : Volume;
const
    MaxCount : Integer = 3;
    Half = MaxCount / 2 + 0.5;
type
    Count = Integer range 1 .. 10;
    Speed = Integer set (Slow: 1, Fast: 10);
var
    i, n : Integer := 0;
    total : Volume;
    vial : VialDescription := @Vial1;
    position : Vector := (1.0, 2, -3.5);
    washed : Boolean;
    temperature : Temperature;
scheduler
    ConditionalWash = true;
    WashIsRequired = washed;
procedure Rinse(mandatory target : VialDescription; speed : Speed = #Fast; count : Count = 2);
var
    k : Integer;
begin
    k := count * 2;
    if speed = #Slow then
        Wash(Solvent = #Water, Cycles = k);
    else
        Aspirate(target, 5 uL);
    end
end;
function Twice(x : Float) : Float;
begin
    return x * 2;
end
begin
    total := 0 uL;
    for i := 1 to MaxCount step 1 do
        Rinse(vial, speed = #Slow);
        total := total + 10 uL * Twice(i);
    end
    if not (total > 100 uL) and i is Integer and CompareStr(string1 = ""a"", string2 = ""A"", caseSensitive = false) = 0 then
        SetStatus(key = ""Done"", total, duration = 2.5 s);
    else
        Incubate(@Agitator1, 40 C, Speed = #Fast);
    end
    temperature := ReadTemperature(Incubator = @Agitator1);
    critical begin
        n := Allocate(resource = @Cooler1);
        WaitOverlap(time = 1 min);
        Release(@Cooler1, n);
    end
    begin
        TransportVial(Source = @Tray1[2], Target = @Rack1[n + 1]);
        raise PalOperationFailedException ""failed"";
    except
        on PalOperationFailedException do
            washed := true;
        else
            raise PalInvalidOperationException;
    end
    Invoke(activity = SetSignal(Signal = @GC1Injected), time = 5 s);
    if $WashIsRequired or position.X >= Half then
        SetBusy(@FrontInjector);
    end
    return total / 2;
end";

        [Fact]
        public void ValidProgramValidatesAndIsDecoratedForTheRunners()
        {
            var context = Context(new InMemoryMachine());
            var script = Parse(ValidProgram, context);

            // The full logger text becomes the failure message. The warning count is checked
            // separately, because a warning alone leaves the script valid.
            Assert.True(script.ValidateScript(context), context.Environment.ErrorLogger.ToString());
            Assert.Equal(0, context.Environment.ErrorLogger.WarningCount);

            // Declarations: constants folded, variables with their description and qualified name.
            var program = (Program)script.ParsedScript.SyntaxTree.Root;
            // The constant at index 1 is Half, stored with its folded value.
            Assert.Equal(1.5, program.DeclarationSection.ConstantDeclarationSection.ConstantDeclarations.List[1].Value);
            ProcedureDeclaration rinse = program.DeclarationSection.ProcedureDeclarationSection.ProcedureDeclarations.List[0];
            FormalParameterDeclaration speed = rinse.Heading.FormalParameterSection.FormalParameters.List[1];
            // The qualified name puts the procedure name before the parameter. The set type
            // reduces to its base Integer, and the default #Fast resolves to the member value 10.
            Assert.Equal(("Rinse.speed", "Integer", 10), (speed.Description.QualifiedName, speed.DataType, speed.OptionalInitializer.Value));
            Assert.NotNull(speed.OptionalSet);
            List<Statement> statements = program.StatementBody.Statements.List;
            var total = (Assignment)statements[0];
            // The Volume variable's description carries the unit m3, although the script writes
            // its values in uL.
            Assert.Equal(("total", "m3"), (total.Variable.Declaration.Description.QualifiedName, total.Variable.Declaration.Description.Unit.Symbol));

            // Calls: procedures and functions with their declaration, arguments with their parameter.
            var loop = (ForStatement)statements[1];
            var rinseCall = (Call)loop.Statements.List[0];
            Assert.Equal((CallType.Procedure, rinse), (rinseCall.Type, rinseCall.ProcedureDeclaration));
            // The positional argument vial is bound to Rinse's first parameter and takes its name
            // "target".
            Assert.Equal(("target", "target"), (rinseCall.Arguments.List[0].ParameterName.String, rinseCall.Arguments.List[0].Parameter.Name.String));
            var sum = (BinaryExpression)((Assignment)loop.Statements.List[1]).Expression;
            var twice = (FunctionCallExpression)((BinaryExpression)sum.RightOperand).RightOperand;
            // A call to a user function carries both the Procedure and the Function flags. Float
            // times 10 uL gives Volume, and adding it to total keeps Volume.
            Assert.Equal((CallType.Procedure | CallType.Function, "Float", "Volume"), (twice.Call.Type, twice.DataType, sum.DataType));

            // Activities and built-ins; 'is' gets the type name as a value.
            var condition = (IfStatement)statements[2];
            var incubate = (Call)condition.OptionalElseStatements.List[0];
            // The positional "40 C" in Incubate is matched to the activity's second parameter,
            // Temperature.
            Assert.Equal((CallType.Activity, "Incubate", "Temperature"), (incubate.Type, incubate.ActivityDescription.Name, incubate.Arguments.List[1].ParameterName.String));
            Assert.Equal(CallType.BuiltIn, ((Call)condition.ThenStatements.List[0]).Type);
            // The guard groups as ((not (...) and i is Integer) and CompareStr(...) = 0), so the
            // 'is' expression is LeftOperand.RightOperand. Its right side has the data type
            // DataType and the type name as its value.
            var isInteger = (BinaryExpression)((BinaryExpression)((BinaryExpression)condition.GuardExpression).LeftOperand).RightOperand;
            Assert.Equal(("DataType", "Integer"), (isInteger.RightOperand.DataType, ((IdentifierExpression)isInteger.RightOperand).Declaration.Value));
            Assert.Equal("Temperature", ((Assignment)statements[3]).Expression.DataType);
            var invoke = (Call)statements[6];
            // Invoke is a built-in, yet its ActivityDescription is the invoked SetSignal.
            Assert.Equal((CallType.BuiltIn, "SetSignal"), (invoke.Type, invoke.ActivityDescription.Name));

            // Scheduler declarations: a constant, and one bound to a variable.
            Assert.Equal(true, context.Environment.SchedulerDeclarations.Get("ConditionalWash").Value);
            // WashIsRequired is bound to the variable washed by name rather than folded to a
            // constant.
            Assert.Equal("washed", ((SchedulerDeclaration<bool?>)context.Environment.SchedulerDeclarations.Get("WashIsRequired")).ParameterName);
        }

        [Fact]
        public void ProcedureBodyIsWrappedInItsModuleValidatedAndPrinted()
        {
            const string Body = "procedure Rinse(target : VialDescription);\r\nbegin\r\n  Aspirate(target, 5 uL);\r\nend";
            var context = Context(new InMemoryMachine());
            // The source's second argument, "Tools", becomes the name of the module the body is
            // wrapped in.
            var script = new ProcedureScript { Source = new PlainTextScriptSource(Body, "Tools"), PlainTextScript = Body };

            Assert.True(script.Validate(context), context.Environment.ErrorLogger.ToString());

            // The wrapping is not written back, so PlainTextScript still holds only the body.
            Assert.Equal(Body, script.PlainTextScript);
            var module = (Module)script.ParsedScript.SyntaxTree.Root;
            Assert.Equal("Tools", module.Name.String);
            Call aspirate = (Call)module.ProcedureDeclarationList.List[0].StatementBody.Statements.List[0];
            // Aspirate's first positional argument maps to the activity's Source parameter. The
            // identifier resolves to the qualified name module.procedure.parameter.
            Assert.Equal(("Source", "Tools.Rinse.target"), (aspirate.Arguments.List[0].ParameterName.String,
                                                            ((IdentifierExpression)aspirate.Arguments.List[0].ArgumentExpression).Declaration.QualifiedName));
            Assert.StartsWith("module Tools", script.Print());

            // A module from the factory reports a mistake of its body; line 1 follows "module Tools ".
            IPalScript created = ScriptFactory.CreateModule("Tools", "procedure Fill;\r\nbegin\r\n  Fly();\r\nend").Script;
            context = Context(null);
            Assert.False(((ProcedureScript)created).Validate(context));
            Assert.Equal(("Activity 'Fly' unknown", 3, 3), Single(context));
        }

        [Fact]
        public void WithoutMachineActivitiesAreUnknownAndObjectsConfigurationDependent()
        {
            var context = Context(null);
            // Without a machine, the object and the activity both go unresolved.
            Assert.False(Parse("program P;\nbegin\n  SetSignal(@GC1Injected);\nend", context).ValidateScript(context));

            IssueLoggerEntry[] entries = context.Environment.ErrorLogger.ToArray();
            // The warning at column 13 comes before the error at column 3, so entries keep the
            // order in which they were logged, not script order.
            Assert.Equal(("Object 'GC1Injected' is configuration dependent", IssueType.Warning, 3, 13),
                         (entries[0].ErrorText, entries[0].EntryType, entries[0].SelectionStartScriptLine, entries[0].SelectionStartScriptColumn));
            Assert.Equal(("Activity 'SetSignal' unknown", IssueType.Error, 3, 3),
                         (entries[1].ErrorText, entries[1].EntryType, entries[1].SelectionStartScriptLine, entries[1].SelectionStartScriptColumn));
        }

        [Theory]
        [InlineData("var\n  a : Integer;\n  a : Float;\nbegin\nend", "'a' already declared", 4, 3)]
        [InlineData("var\n  a : Integr;\nbegin\nend", "Unknown type 'Integr'", 3, 7)]
        [InlineData("const\n  C = @Vial1;\nbegin\nend", "Illegal type for constant", 3, 3)]
        [InlineData("procedure Q(x : Integer);\nvar\n  b : Integer := x;\nbegin\nend\nbegin\nend", "Initializer not constant", 4, 18)]
        [InlineData("var\n  a : Integer := 1.5;\nbegin\nend", "Cannot convert source type 'Float' to target type 'Integer'", 3, 18)]
        [InlineData("var\n  a : Integer range 1 .. 5 := 7;\nbegin\nend", "'7' is out of range ['1' .. '5']", 3, 31)]
        [InlineData("var\n  a : Integer set (1, 2) := 3;\nbegin\nend", "Value '3' is not in set (1, 2)", 3, 29)]
        [InlineData("var\n  a : String range 1 .. 5;\nbegin\nend", "Range base type 'String' is invalid", 3, 14)]
        [InlineData("var\n  a : Float range 1 .. 5.0;\nbegin\nend", "Lower type 'Integer' is different to upper type 'Float'", 3, 13)]
        [InlineData("var\n  a : Integer range 5 .. 1;\nbegin\nend", "Lower value '5' is greater than upper value '1'", 3, 15)]
        [InlineData("var\n  a : Integer range 1.0 .. 5.0;\nbegin\nend", "Type 'Float' is incompatible with type 'Integer'", 3, 15)]
        [InlineData("procedure Q(x : Integer);\nvar\n  a : Integer range 1 .. x;\nbegin\nend\nbegin\nend", "Constant value expected", 4, 26)]
        [InlineData("var\n  a : Integer set (A: 1, 2);\nbegin\nend", "Either none or all set members must have a unique identifier", 3, 26)]
        [InlineData("var\n  a : Integer set (1, 1);\nbegin\nend", "Member with the same value is already declared", 3, 23)]
        [InlineData("procedure Q(v : VialDescription = @Vial1);\nbegin\nend\nbegin\nend", "Default value not allowed for type 'VialDescription'", 2, 35)]
        [InlineData("type\n  Small = Integer range 1 .. 5;\nprocedure Q(x : Small = 9);\nbegin\nend\nbegin\nend", "Default value '9' is out of valid range ['1' .. '5']", 4, 25)]
        [InlineData("procedure Q(x : Integer set (A: 1) = #B);\nbegin\nend\nbegin\nend", "'B' not in set", 2, 38)]
        [InlineData("procedure Wait;\nbegin\nend\nbegin\nend", "An activity and a procedure exist with the same name", 2, 11)]
        public void DeclarationMistakesAreReported(string declarations, string message, int line, int column)
        {
            AssertSingleEntry(declarations, message, line, column);
        }

        [Theory]
        [InlineData("begin\n  x := 1;\nend", "Cannot resolve symbol 'x'", 3, 3)]
        [InlineData("const\n  C = 1;\nbegin\n  C := 2;\nend", "'C' cannot be used as an assignment target", 5, 3)]
        [InlineData("var\n  a : Integer;\nbegin\n  a := \"s\";\nend", "Cannot convert source type 'String' to target type 'Integer'", 5, 8)]
        [InlineData("var\n  a : Boolean;\nbegin\n  a := 1 + true;\nend", "Cannot apply operator '+' to operands of type 'Integer' and 'Boolean'", 5, 8)]
        [InlineData("var\n  a : Boolean;\nbegin\n  a := not 1;\nend", "Cannot apply operator 'not' to operand of type 'Integer'", 5, 8)]
        [InlineData("var\n  b : Boolean;\nbegin\n  b := 1 is 2;\nend", "Type expected", 5, 13)]
        [InlineData("var\n  b : Boolean;\nbegin\n  b := Integer is Integer;\nend", "Expression expected", 5, 8)]
        [InlineData("begin\n  if 1 then\n  end\nend", "Expecting type 'Boolean' instead of type 'Integer'", 3, 6)]
        [InlineData("var\n  a, b : Integer;\nbegin\n  a := b;\nend", "Use of unassigned variable 'b'", 5, 8)]
        [InlineData("var\n  a : Integer;\nbegin\n  a := 1 / 0;\nend", "Division by constant zero", 5, 8)]
        [InlineData("var\n  a : Integer;\nbegin\n  a := 2147483647 + 1;\nend", "Operation overflows at validation time", 5, 8)]
        [InlineData("var\n  i : Integer;\nbegin\n  for i := 1 to 3 step 0 do\n  end\nend", "For loop step value must be a non-zero constant value", 5, 24)]
        [InlineData("var\n  p : Vector := (1, 2, 3);\n  f : Float;\nbegin\n  f := p.W;\nend", "Member 'W' unknown", 6, 10)]
        [InlineData("var\n  v : VialDescription := @Vial1;\nbegin\n  v := v[1];\nend", "Cannot apply indexing to an expression of type 'VialDescription'", 5, 8)]
        [InlineData("begin\n  SetSignal(@Tray1[0]);\nend", "Index '0' is out of valid range ['1' .. '10000']", 3, 20)]
        [InlineData("begin\n  SetSignal(@Nothing);\nend", "Object 'Nothing' unknown", 3, 13)]
        [InlineData("begin\n  raise MyError;\nend", "Cannot resolve symbol 'MyError'", 3, 9)]
        [InlineData("var\n  b : Boolean;\nbegin\n  b := $Wash;\nend", "Scheduler expression '$Wash' is not supported", 5, 8)]
        [InlineData("scheduler\n  ConditionalWash = $WashIsRequired;\nbegin\nend", "Constant value expected", 3, 21)]
        public void StatementAndExpressionMistakesAreReported(string script, string message, int line, int column)
        {
            AssertSingleEntry(script, message, line, column);
        }

        [Theory]
        [InlineData("function F : Integer;\nbegin\nend\nbegin\nend", "Return statement is missing; return type declared", 2, 10)]
        [InlineData("function F(b : Boolean) : Integer;\nbegin\n  if b then\n    return 1;\n  end\nend\nbegin\nend", "Last statement is not a return statement", 4, 3)]
        [InlineData("function F : Integer;\nbegin\n  if true then\n    return 1;\n  end\n  return 2;\nend\nbegin\nend", "Excess return statement found", 5, 5)]
        [InlineData("procedure Q;\nbegin\n  return 1;\nend\nbegin\nend", "Return statement not allowed; no return type declared", 4, 3)]
        [InlineData("procedure Q;\nbegin\n  Q();\nend\nbegin\nend", "Recursion not allowed", 4, 3)]
        [InlineData("procedure Q;\nbegin\n  P();\nend\nbegin\nend", "Program is not callable within a procedure", 4, 3)]
        [InlineData("begin\n  Fly();\nend", "Activity 'Fly' unknown", 3, 3)]
        [InlineData("begin\n  Wait(Time = \"x\");\nend", "Time: Cannot convert source type 'String' to target type 'Time'", 3, 15)]
        [InlineData("begin\n  Wait(Time = 1 s, 2 s);\nend", "Named argument expected", 3, 20)]
        [InlineData("begin\n  Wash(Solvent = #Water, Speed = 1);\nend", "Parameter 'Speed' unknown in 'Wash'", 3, 26)]
        [InlineData("begin\n  Wait(Time = 1 s, Time = 2 s);\nend", "Duplicate argument found", 3, 20)]
        [InlineData("begin\n  Wait(1 s, Time = 2 s);\nend", "Parameter 'Time' used multiple times", 3, 13)]
        [InlineData("begin\n  Wait();\nend", "No argument provided for mandatory parameter 'Time' in 'Wait'", 3, 3)]
        [InlineData("procedure Q(x : Integer range 1 .. 5);\nbegin\nend\nbegin\n  Q(7);\nend", "Procedure 'Q', parameter 'x': Argument value '7' is out of range ['1' .. '5']", 6, 5)]
        [InlineData("procedure Q(x : Integer set (1, 2));\nbegin\nend\nbegin\n  Q(3);\nend", "Value '3' is not in set (1, 2)", 6, 5)]
        [InlineData("begin\n  Wash(Solvent = #Oil);\nend", "'Oil' not in set", 3, 18)]
        [InlineData("var\n  t : Temperature;\nbegin\n  t := Wait(Time = 1 s);\nend", "Does not return a value", 5, 8)]
        [InlineData("begin\n  CompareStr(string1 = \"a\", string2 = \"b\");\nend", "Only activity or procedure call can be used as a statement", 3, 3)]
        [InlineData("begin\n  SetStatus(key = \"Done\", text = 1);\nend", "Positional argument without name expected", 3, 27)]
        [InlineData("begin\n  Invoke(activity = 1);\nend", "'Invoke': Invalid activity call: '1'", 3, 21)]
        [InlineData("begin\n  Invoke(activity = Wait(Time = 1 s), delay = 1 s);\nend", "Invalid parameter: 'delay'", 3, 39)]
        [InlineData("begin\n  Invoke(activity = Wait(Time = 1 s), time = 5);\nend", "'Invoke': Invalid 'time' argument value: '5'", 3, 46)]
        [InlineData("begin\n  Invoke(activity = Wait(Time = 1 s), signal = 1);\nend", "'Invoke': Invalid 'signal' argument value: '1'", 3, 48)]
        [InlineData("procedure Q;\nbegin\nend\nbegin\n  Invoke(activity = Q());\nend", "Activity is not invokable: 'Q'", 6, 21)]
        [InlineData("var\n  n : Integer;\nbegin\n  n := Allocate(@Cooler1);\nend", "number of Allocate() is larger than of Release()", 5, 8)]
        [InlineData("begin\n  Release(@Cooler1, 1);\nend", "Allocate() must be called before this call", 3, 3)]
        [InlineData("var\n  n : Integer;\nbegin\n  n := Allocate(@Cooler1);\n  Release(@Agitator1, n);\nend", "No position allocated on @Agitator1", 6, 11)]
        [InlineData("var\n  n : Integer;\nbegin\n  n := Allocate(@Cooler1);\n  Release(@Cooler1, n + 0);\nend", "Release: Argument may only be a variable or constant. Expressions are not allowed!", 6, 21)]
        [InlineData("begin\n  SetBusy(@FrontInjector);\n  SetBusy(@FrontInjector);\nend", "only one SetBusy() allowed", 4, 3)]
        public void RoutineAndCallMistakesAreReported(string script, string message, int line, int column)
        {
            AssertSingleEntry(script, message, line, column);
        }

        [Theory]
        [InlineData("var\n  Count : Integer := 1;\nbegin\nend", "First letter of 'Count' should be lowercase", 3, 3)]
        [InlineData("procedure rinse;\nbegin\nend\nbegin\nend", "First letter of 'rinse' should be uppercase", 2, 11)]
        [InlineData("function F : Integer;\nbegin\n  return 1;\nend\nbegin\n  F();\nend", "Return value of 'F' is unused", 7, 3)]
        [InlineData("begin\n  Wait(2);\nend", "Implicit unit 's' used in argument", 3, 8)]
        [InlineData("var\n  i : Integer;\nbegin\n  for i := 5 to 1 do\n  end\nend", "For loop will never be executed: Start value '5' greater than end value '1', step value is '1'", 5, 3)]
        [InlineData("scheduler\n  Fast = true;\nbegin\nend", "Scheduler declaration 'Fast' is not supported.", 3, 3)]
        [InlineData("scheduler\n  ConditionalWash = true;\n  ConditionalWash = false;\nbegin\nend", "Scheduler declaration 'ConditionalWash' already defined.", 4, 3)]
        public void WarningsLeaveTheScriptValid(string script, string message, int line, int column)
        {
            AssertSingleEntry(script, message, line, column);
        }

        /// <summary>The script after "program P;" validates with exactly this one entry; a warning alone leaves it valid.</summary>
        private static void AssertSingleEntry(string script, string message, int line, int column)
        {
            var context = Context(new InMemoryMachine());
            bool valid = Parse("program P;\n" + script, context).ValidateScript(context);

            Assert.Equal((message, line, column), Single(context));
            Assert.Equal(context.Environment.ErrorLogger.ErrorCount == 0, valid);
        }

        private static (string, int, int) Single(ProcedureContext context)
        {
            // Assert.Single fails if the logger holds zero entries or more than one.
            IssueLoggerEntry entry = Assert.Single(context.Environment.ErrorLogger.ToArray());
            return (entry.ErrorText, entry.SelectionStartScriptLine, entry.SelectionStartScriptColumn);
        }

        private static ProcedureContext Context(IMachineLayerAccess machine)
        {
            // A null machine is allowed. Activities and objects then cannot be resolved, as the
            // tests without a machine show.
            return new ProcedureContext { Environment = new VisitorEnvironment(new ErrorLogger()) { MachineAccess = machine } };
        }

        private static SampleScript Parse(string text, ProcedureContext context)
        {
            var script = new SampleScript { PlainTextScript = text };
            ParseData data;
            // A parse failure stops the test with the logger text. On success, the parse data is
            // stored in ParsedScript, where the tests read the syntax tree after validation.
            Assert.True(script.ParseScript(context, out data), context.Environment.ErrorLogger.ToString());
            script.ParsedScript = data;
            return script;
        }
    }
}
