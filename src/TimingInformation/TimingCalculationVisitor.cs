using System;
using System.Collections.Generic;
using System.Linq;
using Telbezo.Palplus.Base;
using Telbezo.Palplus.Base.Exceptions;
using Telbezo.Palplus.PalPlusApi;
using Telbezo.Palplus.SampleLibrary.AbstractSyntaxTree;
using Telbezo.Palplus.SampleLibrary.Execution;
using Telbezo.Palplus.SampleLibrary.Implementation;

namespace Telbezo.Palplus.SampleLibrary.TimingInformation
{
    /// <summary>
    /// Walks a validated script as a run would, but executes nothing: every activity, overlap
    /// token, scheduler directive and liquid change becomes a scheduling instruction. Complete
    /// hands the instructions to the timing calculator the script calls for and keeps the action
    /// blocks it computes.
    /// </summary>
    internal class TimingCalculationVisitor : ScriptRunner
    {
        private const string OverlappingTargetCapability = "IOverlappingTarget";
        private const string PositionCountParameter = "PositionCount";

        private readonly Fifo instructions = new Fifo();

        /// <summary>Overlapping targets the activities name, by name, with their position count.</summary>
        private readonly Dictionary<string, int> overlappingTargets = new Dictionary<string, int>();

        /// <summary>
        /// The variables' values before the walk. The walk assigns them as a run does, and the
        /// run must find them as validation left them.
        /// </summary>
        private readonly Dictionary<StorageLocationDeclaration, object> initialValues = new Dictionary<StorageLocationDeclaration, object>();

        private ISampleContext sampleContext;

        /// <summary>The names of the sample list's parameters, which may differ from sample to sample.</summary>
        private IList<string> sampleListParameters;

        /// <summary>The directive met last in an expression, until an if statement takes it.</summary>
        private SchedulerDirectiveInstruction lastDirective;

        /// <summary>The choice block whose then part is being walked, or null.</summary>
        private SchedulerDirectiveInstruction choiceBlock;

        private IfStatement choiceStatement;

        /// <summary>Gets the timing computed by <see cref="Complete"/>.</summary>
        public ISampleTimingInformationEx TimingInformation { get; private set; }

        /// <summary>
        /// Binds the visitor to the sample's environment and the sample's parameters to the
        /// variables, as a run does, notes the variables' values to put back after the walk, and
        /// starts the instruction list with the time parsing the script text takes.
        /// </summary>
        public void Prepare(ISampleContext sampleContext)
        {
            this.sampleContext = sampleContext;
            Environment = sampleContext.Environment;
            Environment.MachineAccess = sampleContext.MachineLayerAccess;
            Environment.ExecutionLogger = sampleContext.ExecutionLogger;

            instructions.Clear();
            overlappingTargets.Clear();
            initialValues.Clear();
            var script = (SampleScript)((Sample)sampleContext.Sample).Script;
            instructions.Add(new ParsingTimeInfo { ScriptSize = script.PlainTextScript.Length });
            sampleListParameters = script.SampleListParameters.Select(p => p.Name).ToList();
            ScriptParameterBinder.Bind(script, sampleContext);

            var program = script.ParsedScript.SyntaxTree.Root as Program;
            if (program != null)
            {
                NoteInitialValues(program.DeclarationSection);
            }
        }

        /// <summary>Notes the values of the section's variables and of its procedures' variables.</summary>
        private void NoteInitialValues(DeclarationSection section)
        {
            if (section == null)
            {
                return;
            }
            if (section.VariableDeclarationSection != null)
            {
                foreach (var declaration in section.VariableDeclarationSection.VariableDeclarationGroups.List.SelectMany(g => g.VariableDeclarations.List))
                {
                    initialValues[declaration] = declaration.Value;
                }
            }
            if (section.ProcedureDeclarationSection != null)
            {
                foreach (var procedure in section.ProcedureDeclarationSection.ProcedureDeclarations.List)
                {
                    NoteInitialValues(procedure.DeclarationSection);
                }
            }
        }

        /// <summary>
        /// Computes the action blocks from the instructions the walk collected.
        /// </summary>
        public void Complete()
        {
            foreach (var initialValue in initialValues)
            {
                initialValue.Key.Value = initialValue.Value;
            }

            var timingInformation = new SampleTimingInfoEntity { Source = TimingInfoSource.Calculated };
            foreach (var actionBlock in CreateCalculator().CreateActionBlocks())
            {
                timingInformation.ActionBlocks.Add(actionBlock);
            }
            TimingInformation = timingInformation;
        }

        /// <summary>
        /// The rule: a script that declares ExecuteOverlapped = false is timed as a standard
        /// method, all in one piece. Otherwise a script with Allocate, Release or WaitOverlap is
        /// timed by the N-wait-overlap calculator (its waits on shared positions and the
        /// analyzer's SetBusy); a script whose only overlap token is SetBusy by the prep-ahead
        /// calculator (what follows SetBusy prepares the next sample while the analyzer runs);
        /// a script without overlap tokens as a standard method.
        /// </summary>
        private TimingCalculator CreateCalculator()
        {
            ISchedulerDeclaration executeOverlapped;
            bool overlapped = !(Environment.SchedulerDeclarations.TryGet(SchedulerDeclarations.ExecuteOverlapped, out executeOverlapped) && Equals(executeOverlapped.Value, false));

            if (overlapped && instructions.Any(i => i is AllocateInstruction || i is ReleaseInstruction || i is WaitOverlapInstruction))
            {
                return new NWaitOverlapTimingCalculator(instructions, sampleContext);
            }

            // These two read activities only from the list itself, so choice blocks are opened up.
            var flat = new Fifo();
            foreach (var instruction in instructions)
            {
                var directive = instruction as SchedulerDirectiveInstruction;
                if (directive != null)
                {
                    flat.AddRange(directive.Children);
                }
                else
                {
                    flat.Add(instruction);
                }
            }

            if (overlapped && instructions.Any(i => i is SetBusyInstruction))
            {
                return new PrepAheadTimingCalculator(flat, sampleContext);
            }

            return new StandardMethodTimingCalculator(flat, sampleContext)
            {
                OverlappingTargets = overlappingTargets.Select(t => new OverlappingTargetInfo { ResourceName = t.Key, CarryingCapacity = t.Value }).ToList()
            };
        }

        /// <summary>
        /// Adds an instruction to the list, or to the choice block being walked.
        /// </summary>
        private void AddInstruction(SchedulingInstruction instruction)
        {
            if (choiceBlock != null)
            {
                instruction.IsDispensable = choiceBlock.IsDispensable;
                choiceBlock.Add(instruction);
            }
            else
            {
                instructions.Add(instruction);
            }
        }

        /// <summary>
        /// Records the activity instead of running it, and notes the overlapping targets it uses:
        /// a standard method holds all their positions while it runs.
        /// </summary>
        protected override object DoExecuteActivity(IActivityData activityData)
        {
            foreach (var reference in activityData.Parameters.Select(p => p.Value).OfType<MachineObjectReference>())
            {
                var machineObject = Environment.MachineAccess.GetMachineObject(reference);
                if (machineObject != null && machineObject.MachineObjectDescription.HasCapability(OverlappingTargetCapability))
                {
                    overlappingTargets[machineObject.Name] = (int)machineObject.GetValue(PositionCountParameter);
                }
            }

            AddInstruction(new ActivityInstruction(activityData.ActivityName) { ActivityData = activityData });
            return null;
        }

        /// <summary>
        /// Allocate gives the position the sample gets when no other sample holds one: the first
        /// after those this script holds on the resource.
        /// </summary>
        protected override void DoExecuteAllocate(Call call)
        {
            var resource = GetMachineObjectFromArgument(call, "resource", OverlappingTargetCapability);
            int held = instructions.OfType<AllocateInstruction>().Count(a => a.Resource == resource)
                       - instructions.OfType<ReleaseInstruction>().Count(r => r.Resource == resource);

            var instruction = new AllocateInstruction { Resource = resource, ReturnValue = held + 1 };
            instructions.Add(instruction);
            call.ReturnValue = instruction.ReturnValue;
        }

        protected override void DoExecuteRelease(Call call)
        {
            foreach (var argument in call.Arguments.List)
            {
                argument.ArgumentExpression.Visit(this, null);
            }

            instructions.Add(new ReleaseInstruction
            {
                Resource = GetMachineObjectFromArgument(call, "resource", OverlappingTargetCapability),
                Position = call.GetArgument("position").GetIntValue()
            });
        }

        /// <summary>
        /// WaitOverlap(time, maxTime): a missing time is a wait of 0 s.
        /// </summary>
        protected override void DoExecuteWaitOverlap(Call call)
        {
            var instruction = new WaitOverlapInstruction();
            int duration;
            string parameterName;
            if (TryGetDuration(call, "time", out duration, out parameterName))
            {
                instruction.Duration = duration;
                instruction.SampleListDurationParamName = parameterName;
            }
            if (TryGetDuration(call, "maxTime", out duration, out parameterName))
            {
                instruction.MaxDuration = duration;
                instruction.SampleListMaxDurationParamName = parameterName;
            }
            instructions.Add(instruction);
        }

        /// <summary>
        /// SetBusy(resource, time): the injector whose analyzer stays busy for time.
        /// </summary>
        protected override void DoExecuteSetBusy(Call call)
        {
            var instruction = new SetBusyInstruction { Injector = GetMachineObjectFromArgument(call, "resource", "IInjector") };
            int duration;
            string parameterName;
            if (TryGetDuration(call, "time", out duration, out parameterName))
            {
                instruction.Duration = duration;
                instruction.SampleListDurationParamName = parameterName;
            }
            instructions.Add(instruction);
        }

        /// <summary>
        /// Reads a time argument in whole seconds. The variable of a sample list parameter gives
        /// the parameter's name instead: the time then differs from sample to sample, and the
        /// scheduler takes it from each sample's parameters.
        /// </summary>
        private bool TryGetDuration(Call call, string argumentName, out int duration, out string parameterName)
        {
            duration = 0;
            parameterName = null;
            var argument = call.GetArgument(argumentName);
            if (argument == null)
            {
                return false;
            }

            var identifier = argument.ArgumentExpression as IdentifierExpression;
            if (identifier != null && sampleListParameters.Contains(identifier.Declaration.Name.String))
            {
                parameterName = identifier.Declaration.QualifiedName;
            }
            else
            {
                duration = (int)Math.Round(GetValueOfTimeParameter(call, argumentName));
            }
            return true;
        }

        /// <summary>
        /// A directive evaluates to its declared value, or its default when the script declares
        /// none. With ConditionalWash = true the choice block it guards is dispensable: the
        /// scheduler may leave it out, and the run then evaluates the directive to false.
        /// </summary>
        protected override SchedulingInstruction DoVisitSchedulerDirectiveExpression(SchedulerDirectiveLiteralExpression expression)
        {
            string name = expression.Literal[0].String;
            ISchedulerDirective directive;
            if (!SchedulerDeclarations.SupportedSchedulerDirectives.TryGetValue(name, out directive))
            {
                throw new PalInvalidOperationException(string.Format("Scheduler directive '{0}' is not supported.", name));
            }

            ISchedulerDeclaration declaration;
            expression.Value = Environment.SchedulerDeclarations.TryGet(name, out declaration) ? declaration.Value : directive.DefaultValue;

            ISchedulerDeclaration conditionalWash;
            lastDirective = new SchedulerDirectiveInstruction(expression, name)
            {
                IsDispensable = Environment.SchedulerDeclarations.TryGet(SchedulerDeclarations.ConditionalWash, out conditionalWash) && Equals(conditionalWash.Value, true)
            };
            return lastDirective;
        }

        /// <summary>
        /// An if statement whose guard holds a directive is a choice block: its then part becomes
        /// the directive's children. A choice block within another one joins the outer one.
        /// </summary>
        protected override void OnVisitIfStatementBegin(IfStatement ifStatement)
        {
            if (choiceBlock == null && lastDirective != null && Contains(ifStatement.GuardExpression, lastDirective.Expression))
            {
                choiceStatement = ifStatement;
                choiceBlock = lastDirective;
            }
            lastDirective = null;
        }

        protected override void OnVisitIfStatementEnd(IfStatement ifStatement)
        {
            if (ifStatement == choiceStatement)
            {
                // A guard that is false leaves no block, and the run needs no instruction.
                if (choiceBlock != null && choiceBlock.HasSubstatements)
                {
                    instructions.Add(choiceBlock);
                }
                choiceBlock = null;
                choiceStatement = null;
            }
        }

        /// <summary>The else part of a choice is walked as the list's own.</summary>
        protected override void OnVisitElseStatementBlockBegin(IfStatement ifStatement)
        {
            if (ifStatement == choiceStatement)
            {
                choiceBlock = null;
            }
        }

        private static bool Contains(Expression expression, Expression part)
        {
            var binary = expression as BinaryExpression;
            if (binary != null)
            {
                return Contains(binary.LeftOperand, part) || Contains(binary.RightOperand, part);
            }
            var unary = expression as UnaryExpression;
            if (unary != null)
            {
                return Contains(unary.Operand, part);
            }
            var primary = expression as PrimaryExpression;
            if (primary != null)
            {
                return Contains(primary.Expression, part);
            }
            return expression == part;
        }

        /// <summary>A liquid change takes no time of its own; it keeps its place among the activities.</summary>
        protected override object DoVisitChangeLiquid(Call call)
        {
            AddInstruction(new ChangeLiquidInstruction { TimingInfo = new TimingInfo() });
            return null;
        }

        /// <summary>
        /// A deferred call runs when its signal or time comes, beside the script, so it adds no
        /// instruction.
        /// </summary>
        protected override void DoVisitInvoke(Call call, object statement)
        {
        }

        /// <summary>
        /// Objects made only at run time (vials from a rack) are still unset here; the timing
        /// goes on without them.
        /// </summary>
        protected override void DoErrorHandlingWhenMandatoryParameterIsNull(string activityName, string parameterName)
        {
        }

        /// <summary>
        /// Waiting for the data system takes no time the timing can know, and the data system is
        /// not bound before a run, so the wait is left out.
        /// </summary>
        public override object VisitCall(Call call, object statement)
        {
            if (call.OverlapInfo == null && call.Identifier.String == "WaitForCdsReady")
            {
                return null;
            }
            return base.VisitCall(call, statement);
        }
    }
}
