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
        WaitOverlap();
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

            Assert.True(script.ValidateScript(context), context.Environment.ErrorLogger.ToString());
            Assert.Equal(0, context.Environment.ErrorLogger.WarningCount);

            // Declarations: constants folded, variables with their description and qualified name.
            var program = (Program)script.ParsedScript.SyntaxTree.Root;
            Assert.Equal(1.5, program.DeclarationSection.ConstantDeclarationSection.ConstantDeclarations.List[1].Value);
            ProcedureDeclaration rinse = program.DeclarationSection.ProcedureDeclarationSection.ProcedureDeclarations.List[0];
            FormalParameterDeclaration speed = rinse.Heading.FormalParameterSection.FormalParameters.List[1];
            Assert.Equal(("Rinse.speed", "Integer", 10), (speed.Description.QualifiedName, speed.DataType, speed.OptionalInitializer.Value));
            Assert.NotNull(speed.OptionalSet);
            List<Statement> statements = program.StatementBody.Statements.List;
            var total = (Assignment)statements[0];
            Assert.Equal(("total", "m3"), (total.Variable.Declaration.Description.QualifiedName, total.Variable.Declaration.Description.Unit.Symbol));

            // Calls: procedures and functions with their declaration, arguments with their parameter.
            var loop = (ForStatement)statements[1];
            var rinseCall = (Call)loop.Statements.List[0];
            Assert.Equal((CallType.Procedure, rinse), (rinseCall.Type, rinseCall.ProcedureDeclaration));
            Assert.Equal(("target", "target"), (rinseCall.Arguments.List[0].ParameterName.String, rinseCall.Arguments.List[0].Parameter.Name.String));
            var sum = (BinaryExpression)((Assignment)loop.Statements.List[1]).Expression;
            var twice = (FunctionCallExpression)((BinaryExpression)sum.RightOperand).RightOperand;
            Assert.Equal((CallType.Procedure | CallType.Function, "Float", "Volume"), (twice.Call.Type, twice.DataType, sum.DataType));

            // Activities and built-ins; 'is' gets the type name as a value.
            var condition = (IfStatement)statements[2];
            var incubate = (Call)condition.OptionalElseStatements.List[0];
            Assert.Equal((CallType.Activity, "Incubate", "Temperature"), (incubate.Type, incubate.ActivityDescription.Name, incubate.Arguments.List[1].ParameterName.String));
            Assert.Equal(CallType.BuiltIn, ((Call)condition.ThenStatements.List[0]).Type);
            var isInteger = (BinaryExpression)((BinaryExpression)((BinaryExpression)condition.GuardExpression).LeftOperand).RightOperand;
            Assert.Equal(("DataType", "Integer"), (isInteger.RightOperand.DataType, ((IdentifierExpression)isInteger.RightOperand).Declaration.Value));
            Assert.Equal("Temperature", ((Assignment)statements[3]).Expression.DataType);
            var invoke = (Call)statements[6];
            Assert.Equal((CallType.BuiltIn, "SetSignal"), (invoke.Type, invoke.ActivityDescription.Name));

            // Scheduler declarations: a constant, and one bound to a variable.
            Assert.Equal(true, context.Environment.SchedulerDeclarations.Get("ConditionalWash").Value);
            Assert.Equal("washed", ((SchedulerDeclaration<bool?>)context.Environment.SchedulerDeclarations.Get("WashIsRequired")).ParameterName);
        }

        private static ProcedureContext Context(IMachineLayerAccess machine)
        {
            return new ProcedureContext { Environment = new VisitorEnvironment(new ErrorLogger()) { MachineAccess = machine } };
        }

        private static SampleScript Parse(string text, ProcedureContext context)
        {
            var script = new SampleScript { PlainTextScript = text };
            ParseData data;
            Assert.True(script.ParseScript(context, out data), context.Environment.ErrorLogger.ToString());
            script.ParsedScript = data;
            return script;
        }
    }
}
