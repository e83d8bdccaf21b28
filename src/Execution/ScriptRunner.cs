/*
 * Interprets a parsed script by walking its syntax tree as an IVisitor. Statements run for their
 * side effects, and each expression visit writes its result into the node's Value (and sometimes
 * DataType), which parent nodes then read. A variable's value is kept in two places: the
 * declaration node, which identifier expressions read, and the VisitorEnvironment, keyed by
 * qualified name. VisitCall routes each call to overlap-token hooks, named built-ins, procedure
 * bodies run on this same runner, or machine activities whose arguments are converted and bound to
 * activity data. The shared Environment carries the abort, critical-section and exception-handling
 * flags that blocks, handlers and activity calls set and check, while abstract and virtual Do/On
 * members leave actual scheduling and activity execution to subclasses.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Threading;
using Telbezo.Palplus.Base;
using Telbezo.Palplus.Base.Exceptions;
using Telbezo.Palplus.Base.Mathematics;
using Telbezo.Palplus.Base.ParameterFramework;
using Telbezo.Palplus.Base.Units;
using Telbezo.Palplus.PalPlusApi;
using Telbezo.Palplus.SampleLibrary.AbstractSyntaxTree;
using Telbezo.Palplus.SampleLibrary.AbstractSyntaxTree.Helper;
using Telbezo.Palplus.SampleLibrary.ContextAnalysis;
using Telbezo.Palplus.SampleLibrary.Resources;
using Telbezo.Palplus.SampleLibrary.TimingInformation;
using Telbezo.Palplus.SampleLibrary.Visitors;
using Telbezo.Palplus.Resources;
using Range = Telbezo.Palplus.SampleLibrary.AbstractSyntaxTree.Range;
using Type = Telbezo.Palplus.SampleLibrary.AbstractSyntaxTree.Type;

namespace Telbezo.Palplus.SampleLibrary.Execution
{
    /// <summary>
    /// This class interprets a parsed sample.
    /// </summary>
    internal abstract class ScriptRunner : IVisitor
    {
        #region public properties

        /// <summary>
        /// This is an important context object.
        /// </summary>
        protected VisitorEnvironment Environment
        {
            get
            {
                return environment;
            }
            set
            {
                // The setter dereferences the new value, so assigning null throws
                // NullReferenceException here instead of storing it.
                environment = value;
                // Registers this runner as the environment's visitor, so the environment and the
                // runner refer to each other after every assignment through the property.
                environment.Visitor = this;

            }
        }

        #endregion

        #region properties

        /// <summary>
        /// Hold a list of statements which are executed at this moment.
        /// </summary>
        private readonly List<Node> statementList = new List<Node>();

        /// <summary>
        /// Hold the visitor environment.
        /// </summary>
        /// <seealso cref="Environment"/>
        private VisitorEnvironment environment;

        /// <summary>
        /// Holds the count of nested critical block statements.
        /// </summary>
        private int nestedCriticalBlockStatementsCount;

        #endregion

        #region abstract methods

        /// <summary>
        /// Constructor.
        /// </summary>
        protected ScriptRunner()
        {
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="environment">A visitor environment.</param>
        protected ScriptRunner(VisitorEnvironment environment)
        {
            // Assigns through the property rather than the field so that the back-reference to
            // this runner is set. The parameterless constructor leaves Environment null, so
            // members that use it fail until a subclass assigns one.
            Environment = environment;
        }
        
        /// <summary>
        /// Interprets a setBusy statement.
        /// </summary>
        /// <param name="call">The setBusy statement to interpret.</param>
        protected abstract void DoExecuteSetBusy(Call call);

        /// <summary>
        /// Interprets a WaitOverlap statement.
        /// </summary>
        /// <param name="call">The WaitOverlap statement to interpret.</param>
        protected abstract void DoExecuteWaitOverlap(Call call);

        /// <summary>
        /// Interprets a release statement.
        /// </summary>
        /// <param name="call">The release statement to interpret.</param>
        protected abstract void DoExecuteRelease(Call call);

        /// <summary>
        /// Interprets an allocate statement.
        /// </summary>
        /// <param name="call">The allocate statement to interpret.</param>
        protected abstract void DoExecuteAllocate(Call call);

        /// <summary>
        /// Handles error in case of mandatory paramater is null.
        /// </summary>
        /// <param name="activityName">Holds the name of the activity or procedure who missed the parameter.</param>
        /// <param name="parameterName">Holds the name of the missed parameter.</param>
        protected abstract void DoErrorHandlingWhenMandatoryParameterIsNull(string activityName, string parameterName);

        /// <summary>
        /// Interprets a scheduler directive expression.
        /// </summary>
        /// <param name="expression">The expression to interpret.</param>
        /// <returns>Holds the scheduling instruction that was interpreted.</returns>
        protected abstract SchedulingInstruction DoVisitSchedulerDirectiveExpression(SchedulerDirectiveLiteralExpression expression);

        /// <summary>
        /// Shall provide Invoke call.
        /// </summary>
        /// <param name="call">The call that refers to the invokation.</param>
        /// <param name="statement">The statements.</param>
        protected abstract void DoVisitInvoke(Call call, object statement);

        #endregion

        #region visitor implementation

        /// <summary>
        /// Visit Heading.
        /// </summary>
        /// <param name="heading">Holds the heading</param>
        /// <param name="argument">any.</param>
        /// <returns>Nothing.</returns>
        public object VisitHeading(Heading heading, object argument)
        {
            // Declaration-level and structural nodes are not executed by this runner; reaching one
            // through a visit is reported as NotSupportedException.
            throw new NotSupportedException();
        }

        /// <summary>
        /// Visit ProcedureDeclarationSection.
        /// </summary>
        /// <param name="declaration">Holds the declaration.</param>
        /// <param name="argument">any.</param>
        /// <returns>Nothing.</returns>
        public object VisitProcedureDeclarationSection(ProcedureDeclarationSection declaration, object argument)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Visit ProcedureDeclaration.
        /// </summary>
        /// <param name="procedure">Holds the procedure.</param>
        /// <param name="argument">any.</param>
        /// <returns>Nothing.</returns>
        public object VisitProcedureDeclaration(ProcedureDeclaration procedure, object argument)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Visit FormalParameterSection.
        /// </summary>
        /// <param name="parameterSection">Holds the formal parameter section.</param>
        /// <param name="argument">any.</param>
        /// <returns>Nothing.</returns>
        public object VisitFormalParameterSection(FormalParameterSection parameterSection, object argument)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Visit FormalParameterDeclaration.
        /// </summary>
        /// <param name="declaration">Holds the formal parameter declaration.</param>
        /// <param name="argument">any.</param>
        /// <returns>Nothing.</returns>
        public object VisitFormalParameterDeclaration(FormalParameterDeclaration declaration, object argument)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Visit Range.
        /// </summary>
        /// <param name="range">Holds the range.</param>
        /// <param name="argument">any.</param>
        /// <returns>Nothing.</returns>
        public object VisitRange(Range range, object argument)
        {
            // Ranges are consulted in DoVisitProcedureCall through OptionalRange.IsInRange instead
            // of being visited.
            throw new NotSupportedException();
        }

        /// <summary>
        /// Visit Set.
        /// </summary>
        /// <param name="set">Holds the set.</param>
        /// <param name="argument">any.</param>
        /// <returns>Nothing.</returns>
        public object VisitSet(Set set, object argument)
        {
            // Sets are searched through OptionalSet.FindAll and Elements in the call and
            // expression visitors instead of being visited.
            throw new NotSupportedException();
        }

        /// <summary>
        /// Visit SetElement.
        /// </summary>
        /// <param name="element">Holds the set element.</param>
        /// <param name="argument">any.</param>
        /// <returns>Nothing.</returns>
        public object VisitSetElement(SetElement element, object argument)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Visit VariableStructure.
        /// </summary>
        /// <param name="variableStructure">Holds the variable structure.</param>
        /// <param name="argument">any.</param>
        /// <returns>Nothing.</returns>
        public object VisitVariableStructure(VariableStructure variableStructure, object argument)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Visit ListNode.
        /// </summary>
        /// <typeparam name="TElement">Visitor's element type</typeparam>
        /// <param name="list">Holds the list.</param>
        /// <param name="argument">any.</param>
        /// <returns>Nothing.</returns>
        public object VisitListNode<TElement>(ListNode<TElement> list, object argument)
            where TElement : Node
        {
            // Visits the elements in list order, passing no argument, and discards each result, so
            // a list visit acts only through its changes to nodes and the environment. Nothing
            // here stops the loop early, so a ReturnStatement in the list does not skip the
            // elements after it.
            foreach (var node in list.List)
            {
                node.Visit(this);
            }
            return null;
        }

        /// <summary>
        /// Visit Module.
        /// </summary>
        /// <param name="module">Holds the module.</param>
        /// <param name="argument">any.</param>
        /// <returns>Nothing.</returns>
        public object VisitModule(Module module, object argument)
        {
            // A module contributes only its procedure declaration list; its other parts are not
            // visited here.
            module.ProcedureDeclarationList.Visit(this);
            return null;
        }
        /// <summary>
        /// Visit Program.
        /// </summary>
        /// <param name="program">Holds the program.</param>
        /// <param name="argument">any.</param>
        /// <returns>Nothing.</returns>
        public object VisitProgram(Program program, object argument)
        {
            // The subclass hook runs before any statement, so any setup it does is in place for
            // the whole body.
            DoBeginExecuteProgram();
            // The body is visited with a null argument. A ReturnStatement at its top level ends
            // the body's loop in VisitStatementBody.
            program.StatementBody.Visit(this, null);
            if (program.IsFunctionProcedure)
            {
                // For a function, the return value is read from the body's last statement, which
                // must be a ReturnStatement or the cast throws InvalidCastException. Its
                // Expression.Value was filled when VisitReturnStatement evaluated it during the
                // body.
                object returnValue = ((ReturnStatement)program.StatementBody.Statements.List.Last()).Expression.Value;
                // Float functions pass the value through OperationTypeChecker.ConvertToFloat
                // before storing it. Other types store the raw value as evaluated.
                if (program.TypeDenoter.DataType == Data.Float)
                {
                    Environment.ScriptReturnValue = OperationTypeChecker.ConvertToFloat(returnValue);
                }
                else
                {
                    Environment.ScriptReturnValue = returnValue;
                }
            }
            // There is no try/finally, so an exception from any statement leaves the program
            // without running this end hook.
            DoEndExecuteProgram();

            return null;
        }

        /// <summary>
        /// Shall provide tasks before executing a Sample.
        /// </summary>
        protected virtual void DoBeginExecuteProgram()
        {
        }

        /// <summary>
        /// Shall provide tasks after executing a Sample.
        /// </summary>
        protected virtual void DoEndExecuteProgram()
        {
        }

        /// <summary>
        /// Visit ScriptSample.
        /// </summary>
        /// <param name="sample">Holds the sample.</param>
        /// <param name="argument">any.</param>
        /// <returns>Nothing.</returns>
        public object VisitScriptSample(ScriptSample sample, object argument)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Visit ScriptMethod.
        /// </summary>
        /// <param name="method">Holds the script method.</param>
        /// <param name="argument">any.</param>
        /// <returns>Nothing.</returns>
        public object VisitScriptMethod(ScriptMethod method, object argument)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Visit ScriptCycle.
        /// </summary>
        /// <param name="cycle">Holds the script cycle.</param>
        /// <param name="argument">any.</param>
        /// <returns>Nothing.</returns>
        public object VisitScriptCycle(ScriptCycle cycle, object argument)
        {
            // A cycle executes only its body, and the body in turn executes only its statement
            // body.
            cycle.CycleBody.Visit(this);
            return null;
        }

        /// <summary>
        /// Visit CycleBody.
        /// </summary>
        /// <param name="body">Holds the cycle body</param>
        /// <param name="argument">any.</param>
        /// <returns>Nothing.</returns>
        public object VisitCycleBody(CycleBody body, object argument)
        {
            body.StatementBody.Visit(this);
            return null;
        }

        /// <summary>
        /// Visit TypeDeclaration.
        /// </summary>
        /// <param name="declaration">Holds the type declaration.</param>
        /// <param name="argument">any.</param>
        /// <returns>Nothing.</returns>
        public object VisitTypeDeclaration(TypeDeclaration declaration, object argument)
        {
            // there is nothing to execute here
            return null;
        }

        /// <summary>
        /// Visit ConstantDeclarationSection.
        /// </summary>
        /// <param name="declaration">Holds the constant declaration.</param>
        /// <param name="argument">any.</param>
        /// <returns>Nothing.</returns>
        public object VisitConstantDeclarationSection(ConstantDeclarationSection declaration, object argument)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Visit ConstantDeclaration.
        /// </summary>
        /// <param name="declaration">Holds the constant declaration.</param>
        /// <param name="argument">any.</param>
        /// <returns>Nothing.</returns>
        public object VisitConstantDeclaration(ConstantDeclaration declaration, object argument)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Visit VariableDeclarationSection.
        /// </summary>
        /// <param name="declaration">Holds the variable declaration.</param>
        /// <param name="argument">any.</param>
        /// <returns>Nothing.</returns>
        public object VisitVariableDeclarationSection(VariableDeclarationSection declaration, object argument)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Visit VariableDeclarationGroup.
        /// </summary>
        /// <param name="declaration">Holds the variable declaration group.</param>
        /// <param name="argument">any.</param>
        /// <returns>Nothing.</returns>
        public object VisitVariableDeclarationGroup(VariableDeclarationGroup declaration, object argument)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Visit VariableDeclaration.
        /// </summary>
        /// <param name="declaration">Holds the variable declaration.</param>
        /// <param name="argument">any.</param>
        /// <returns>Nothing.</returns>
        public object VisitVariableDeclaration(VariableDeclaration declaration, object argument)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Visit DeclarationSection.
        /// </summary>
        /// <param name="declaration">Holds the declaration</param>
        /// <param name="argument">any.</param>
        /// <returns>Nothing.</returns>
        public object VisitDeclarationSection(DeclarationSection declaration, object argument)
        {
            // Declaration sections produce nothing at run time and are skipped without visiting
            // their contents.
            return null;
        }
        
        /// <summary>
        /// Visit SchedulerDeclaration.
        /// </summary>
        /// <param name="directiveDeclaration">Holds the directive values.</param>
        /// <param name="argument">any</param>
        /// <returns>Nothing.</returns>
        public virtual object VisitSchedulerDeclaration(
            SchedulerDirectiveDeclaration directiveDeclaration, object argument)
        {
            // Does nothing in this class; subclasses can override it to act on each directive that
            // VisitSchedulerDeclarationSection visits.
            return null;
        }

        /// <summary>
        /// Visit SchedulerDeclarationSection.
        /// </summary>
        /// <param name="declaration">
        /// Holds the scheduler declaration.
        /// </param>
        /// <param name="argument">any</param>
        /// <returns>Nothing.</returns>
        public object VisitSchedulerDeclarationSection(
            SchedulerDeclarationSection declaration, object argument)
        {
            // Directives are visited one by one in their declaration order.
            foreach (var dir in declaration.SchedulerDeclarations.List)
            {
                dir.Visit(this);
            }
            return null;
        }

        /// <summary>
        /// Visit Declaration.
        /// </summary>
        /// <param name="declaration">Holds the declaration.</param>
        /// <param name="argument">any.</param>
        /// <returns>Nothing.</returns>
        public object VisitDeclaration(VariableDeclaration declaration, object argument)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Visit SingleCallStatementBody.
        /// </summary>
        /// <param name="body">Holds the statement body.</param>
        /// <param name="argument">any.</param>
        /// <returns>Nothing.</returns>
        public object VisitSingleCallStatementBody(SingleCallStatementBody body, object argument)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Visit StatementBody.
        /// </summary>
        /// <param name="body">Holds the statement body.</param>
        /// <param name="argument">any.</param>
        /// <returns>Nothing.</returns>
        public virtual object VisitStatementBody(StatementBody body, object argument)
        {
            foreach (Statement statement in body.Statements.List)
            {
                // Statements run in order, and each receives the runner's shared statementList as
                // its visit argument.
                statement.Visit(this, statementList);
                // The check comes after the visit, so the return statement itself is evaluated and
                // logged before the remaining statements of this body are skipped. Only this
                // body's loop stops; nothing here signals enclosing loops, if-branches or blocks.
                if (statement is ReturnStatement)
                {
                    // skip execution of following statements
                    break;
                }
            }
            return null;
        }
        
        /// <summary>
        /// Let the environment check whether a fake injection has to been performed.      
        /// </summary>
        /// <param name="environment">Application environment.</param>
        /// <returns>True if fake error is injected.</returns>
        private bool CheckFakeInjection(VisitorEnvironment environment)
        {
            // Both conditions are required: an exception must already be recorded in the
            // environment, and the sample context must be marked for fake injection. Otherwise
            // normal execution continues.
            if (environment.OccurredException != null && environment.ErrorReactionStrategy.SampleContext.IsMarkedForFakeInjection)            
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Performs an injection of a fake error message.
        /// </summary>
        /// <param name="sampleContext">An managed application context.</param>
        /// <returns>True if fake injection has been performed.</returns>
        private bool PerformFakeInjection(ISampleContext sampleContext)
        {
            // Once an injection has been performed, each later check reports true at once, so
            // VisitCall keeps rethrowing the recorded exception on every call.
            if (sampleContext.FakeInjectionPerformed)
            {
                return true;
            }
            // Otherwise the strategy's fake injection controller decides whether this is the
            // moment to inject, and its answer is returned unchanged.
            return sampleContext.GetErrorReactionStrategy().FakeInjectionController.DoFakeInjectionAtAppropriateTime(sampleContext);
        }
        
        /// <summary>
        /// Visit Call.
        /// </summary>
        /// <param name="call">Holds the call.</param>
        /// <param name="statement">any</param>
        /// <returns>Nothing.</returns>
        public virtual object VisitCall(Call call, object statement)
        {
            // Overlap token calls are dispatched before the fake-injection check. Allocate,
            // release, wait and busy statements therefore run even while an injection is pending.
            if (call.OverlapInfo != null)
            {
                return DoDispatchOverlapTokenCall(call);
            }
            // While an exception is recorded and the sample is marked, no ordinary call executes.
            // The call either rethrows the recorded exception or is skipped with a null result.
            if(CheckFakeInjection(Environment))
            {
                if(PerformFakeInjection(Environment.ErrorReactionStrategy.SampleContext))
                {
                    // Rethrows the exception object already stored in the environment, not a new
                    // one.
                    throw environment.OccurredException;
                }
                return null;
            }

            // Built-in names are matched by exact, case-sensitive string comparison. SetStatus and
            // CompareStr compare Token.String, and the other names compare Identifier.String.
            if (call.Identifier.Token.String == "SetStatus")
            {
                return VisitSetStatus(call, statement);
            }
            if (call.Identifier.String == "WaitForCdsReady")
            {
                return VisitWaitForCdsReady(call, statement);
            }
            if (call.Identifier.String == "ChangeLiquid")
            {
                return VisitChangeLiquid(call, statement);
            }
            // Invoke's hook returns void, so this branch yields null to the caller.
            if(call.Identifier.String == "Invoke")
            {
                VisitInvoke(call, statement);
                return null;
            }
            if (call.Identifier.Token.String == "CompareStr")
            {
                return VisitCompareStr(call, statement);
            }
            // Any call whose Type has the Procedure flag runs a procedure body. This includes
            // function procedures, whose Type combines Function and Procedure, as callKind below
            // shows.
            if ((call.Type & CallType.Procedure)==CallType.Procedure)
            {
                return DoVisitProcedureCall(call, statement);
            }

            // A call matched by none of the checks above is treated as a machine activity and
            // resolved by name through MachineAccess.
            return DoVisitActivityCall(call, statement);
        }

        /// <summary>
        /// Visit set status.
        /// </summary>
        /// <param name="call">Holds the call.</param>
        /// <param name="statement">any</param>
        protected object VisitSetStatus(Call call, object statement)
        {
            // Lets SetStatus reach the virtual hook, which returns null in this class.
            return DoVisitSetStatus(call, statement);
        }

        /// <summary>
        /// Visit compare string.
        /// </summary>
        /// <param name="call">Holds the call.</param>
        /// <param name="statement">any</param>
        protected object VisitCompareStr(Call call, object statement)
        {
            return DoVisitCompareStr(call, statement);
        }
        
        /// <summary>
        /// Execute an activity and return output data.
        /// </summary>
        /// <param name="activityData">Activity representation.</param>
        protected virtual object DoExecuteActivity(IActivityData activityData)
        {
            // Executes nothing in this class and returns null. DoVisitActivityCall stores that
            // null as the call's ReturnValue, so function call expressions on activities read null
            // unless a subclass overrides this.
            return null;
        }

        /// <summary>
        /// Visit procedure call.
        /// procedures are executed fully.
        /// </summary>
        /// <param name="call">Holds the call.</param>
        /// <param name="statement">any</param>
        /// <returns>Nothing.</returns>
        protected virtual object DoVisitProcedureCall(Call call, object statement)
        {
            // Parameter values are cleared before binding. After the argument loop, a null value
            // therefore marks a parameter that received no value in this call, and such parameters
            // may get a default below.
            foreach(var parameter in call.ProcedureDeclaration.Heading.FormalParameterSection.FormalParameters.List)
            {
                parameter.Value = null;
            }


            // Collects 'name = value' pairs for the call log entry.
            var argumentString = new StringBuilder();
            int count = call.Arguments.List.Count;
            for (var index = 0; index < count; index++)
            {
                var argument = call.Arguments.List[index];
                // Each argument expression is evaluated before its checks, so Value reflects this
                // call.
                argument.ArgumentExpression.Visit(this);

                // The range check applies only when the parameter declares a range. A value
                // outside it fails the whole call before the body runs, and parameters bound
                // earlier in this loop keep their new values.
                if (argument.Parameter.OptionalRange != null && !argument.Parameter.OptionalRange.IsInRange(argument.ArgumentExpression.Value))
                {
                    throw new PalInvalidOperationException(string.Format(CultureInfo.InvariantCulture,
                        "Argument is not in range. Procedure: {0}; Parameter name: {1}; Value: {2}",
                        call.Identifier.Token.String, argument.ParameterName.String,
                        argument.ArgumentExpression.ValueToString()));
                }

                // Set membership is not checked for object-typed parameters. For other types
                // FindAll must find at least one matching element, otherwise the call fails with
                // PalInvalidOperationException.
                if (argument.Parameter.OptionalSet != null && !Type.IsObjectType(argument.Parameter.DataType) && argument.Parameter.OptionalSet.FindAll(argument.ArgumentExpression).Count == 0)
                {
                    throw new PalInvalidOperationException(string.Format(CultureInfo.InvariantCulture,
                        "Argument not in set. Procedure: {0}; Parameter name: {1}; Value: {2}",
                        call.Identifier.Token.String, argument.ParameterName.String,
                        argument.ArgumentExpression.ValueToString()));
                }                

                // An enumeration argument holds a name string, set by
                // VisitEnumerationLiteralExpression. It is replaced by the value of the set
                // element with that name, converted to the parameter's data type. For example, an
                // Integer parameter whose set names an element with value 2 receives 2. The lookup
                // expects a match: Find returns null otherwise, and the member access that follows
                // fails.
                if (argument.ArgumentExpression.DataType == Data.Enumeration && argument.Parameter.OptionalSet!=null)
                {
                    var element = argument.Parameter.OptionalSet.Elements.List.Find(s => (string)s.OptionalName.Value == (string)argument.ArgumentExpression.Value);
                    if (argument.Parameter.DataType == Data.Integer)
                    {
                        argument.ArgumentExpression.Value = (int)element.Expression.Value;
                    }
                    else if (argument.Parameter.DataType == Data.Float)
                    {
                        // Float parameters receive the element value widened through
                        // ToSuperSetValue with double as the target type.
                        argument.ArgumentExpression.Value = OperationTypeChecker.ToSuperSetValue(typeof (double), element.Expression.Value);
                    }
                    else if (argument.Parameter.DataType == Data.Boolean)
                    {
                        argument.ArgumentExpression.Value = (bool)element.Expression.Value;
                    }
                    else if (argument.Parameter.DataType == Data.String)
                    {
                        argument.ArgumentExpression.Value = element.Expression.Value;
                    }
                    else if (Type.IsQuantityType(argument.Parameter.DataType))
                    {
                        argument.ArgumentExpression.Value = (Quantity)element.Expression.Value;
                    }
                    else if(Type.IsVectorType(argument.Parameter.DataType))
                    {
                        argument.ArgumentExpression.Value = (Vector)element.Expression.Value;
                    }
                }

                else if (Type.IsNumericType(argument.ArgumentExpression.DataType) && Type.IsQuantityType(argument.Parameter.DataType))
                {
                    // The enumeration branch above and this quantity branch only rewrite the
                    // argument value; unlike the branches below, they do not write the
                    // environment. A plain number for a unit-bearing parameter becomes a Quantity
                    // in the parameter's SI unit symbol, while Percentage parameters keep the raw
                    // number.
                    if (argument.Parameter.DataType != Data.Percentage)
                    {
                        double numericValue;
                        // If the value is already a Quantity, only its ValueUnit number is kept
                        // and re-wrapped in the parameter's SI unit symbol.
                        if(argument.ArgumentExpression.Value is Quantity)
                        {
                            numericValue = Convert.ToDouble(((Quantity)argument.ArgumentExpression.Value).ValueUnit);
                        }
                        else
                        {
                            numericValue = Convert.ToDouble(argument.ArgumentExpression.Value);
                        }
                        argument.ArgumentExpression.Value = new Quantity(numericValue, argument.Parameter.Description.Unit.SIUnitSymbol);
                    }
                }
                else if (argument.ArgumentExpression.DataType == Data.Integer)
                {
                    // Integer arguments for parameters whose description value type is double are
                    // stored as doubles, for example 3 becomes 3.0. Otherwise the value must be a
                    // boxed int, or the cast throws InvalidCastException.
                    if (argument.Parameter.Description.ValueType == typeof (double))
                    {
                        Environment.SetValue(argument.Parameter.Description.QualifiedName,
                                             Convert.ToDouble(argument.ArgumentExpression.Value,
                                                              CultureInfo.InvariantCulture));
                    }
                    else
                    {
                        Environment.SetValue(argument.Parameter.Description.QualifiedName,
                                             (int) argument.ArgumentExpression.Value);
                    }
                }
                else if (argument.ArgumentExpression.DataType == Data.Float)
                {
                    if (argument.ArgumentExpression.Value is double)
                    {
                        Environment.SetValue(argument.Parameter.Description.QualifiedName,
                                             (double) argument.ArgumentExpression.Value);
                    }
                    else
                    {
                        Environment.SetValue(argument.Parameter.Description.QualifiedName,
                                             Convert.ToDouble(argument.ArgumentExpression.Value,
                                                              CultureInfo.InvariantCulture));
                    }
                }
                else if (argument.ArgumentExpression.DataType == Data.Boolean)
                {
                    Environment.SetValue(argument.Parameter.Description.QualifiedName,
                                         (bool) argument.ArgumentExpression.Value);
                }
                else if (argument.ArgumentExpression.DataType == Data.String)
                {
                    Environment.SetValue(argument.Parameter.Description.QualifiedName,
                                         (string) argument.ArgumentExpression.Value);
                }
                else if (argument.ArgumentExpression.DataType == Data.Vector)
                {
                    Environment.SetValue(argument.Parameter.Description.QualifiedName,
                                         (Vector) argument.ArgumentExpression.Value);
                }
                else if (argument.ArgumentExpression.Value is MachineObjectReference)
                {
                    // Machine object references are recognised by the value's runtime type rather
                    // than by data type. A value that matches no branch is not written to the
                    // environment but still reaches Parameter.Value below.
                    Environment.SetValue(argument.Parameter.Description.QualifiedName,
                                         (MachineObjectReference) argument.ArgumentExpression.Value);
                }

                // Used to output logAfter ChangeTool in Procedure is called.
                argument.Parameter.Value = argument.ArgumentExpression.Value;

                // The log uses ValueToString after any conversion above, so an enumeration
                // argument is logged with its converted value.
                argumentString.AppendFormat(CultureInfo.InvariantCulture, "{0} = {1}", argument.ParameterName.String,
                                            argument.ArgumentExpression.ValueToString());
                // Separators go only between pairs; for example, two arguments give 'a = 1, b =
                // 2'.
                if (index < count - 1)
                {
                    argumentString.Append(", ");
                }
            }

            // Assign default values to formal paramaters which have not been set yet (null)
            foreach (var parameter in call.ProcedureDeclaration.Heading.FormalParameterSection.FormalParameters.List)
            {
                // Only optional parameters that are still null get a default. A mandatory
                // parameter left without a value stays null and is not reported here.
                if(parameter.Value == null && !parameter.IsMandatory)
                {
                    // find original declaration (not copied during assignments)
                    var origParameter =
                        call.ProcedureDeclaration.Heading.FormalParameterSection.FormalParameters.List.First(
                            p => p.Name.String == parameter.Name.String);
                    // The default comes from the OptionalInitializer of the first list entry with
                    // this name. That initializer is not visited here, so its Value must already
                    // be set.
                    parameter.Value = origParameter.OptionalInitializer.Value;
                }
            }

            // For example, a call to P with x = 1 and y = 2 gives the signature 'P(x = 1, y = 2)'.
            var callSignature = string.Format(CultureInfo.InvariantCulture, "{0}({1})", call.Identifier.String, argumentString);
            // Only a Type equal to exactly Function|Procedure is logged as a Function; every other
            // flag combination is logged as a Procedure.
            var callKind = call.Type == (CallType.Function | CallType.Procedure) ? "Function" : "Procedure";

            Environment.ExecutionLogger.Info(string.Format(CultureInfo.InvariantCulture, "{0} called: '{1}'", callKind, callSignature));

            // The procedure body runs on this same runner and environment, so it reads and changes
            // the same shared state. Its return value stays on its last ReturnStatement, where
            // VisitFunctionCall reads it.
            call.ProcedureDeclaration.StatementBody.Visit(this);

            // The finish entry is written only when the body completes normally; an exception from
            // the body leaves only the 'called' entry in the log.
            Environment.ExecutionLogger.Info(string.Format(CultureInfo.InvariantCulture, "{0} finished: '{1}'", callKind,
                                        call.Identifier.String));
            return null;
        }

        /// <summary>
        /// Visit activity call.
        /// </summary>
        /// <param name="call">Call.</param>
        /// <param name="statement">any</param>
        /// <returns></returns>
        protected virtual object DoVisitActivityCall(Call call, object statement)
        {
            // The activity description is looked up by the call's name each time the call runs.
            IActivityDescriptionData activityDescription = Environment.MachineAccess.GetActivityDescription(call.Identifier.String);

            // An unknown activity is logged and raised as PalResourceNotAvailableException before
            // any argument is evaluated.
            if (activityDescription == null)
            {
                var exceptionMessage = string.Format(CultureInfo.InvariantCulture, "Activity '{0}' is unavailable", call.Identifier.String);
                Environment.ExecutionLogger.Error(exceptionMessage);
                throw new PalResourceNotAvailableException(exceptionMessage);
            }

            // The activity data that the arguments are bound to comes from the description's
            // Create method.
            var activityData = activityDescription.Create();

            // A pending abort stops the call before its arguments are evaluated, unless an
            // exception handler is running or a critical section is active. AbortRequest.Intrinsic
            // gives PalIntrinsicAbortActivityException, and any other request kind gives
            // PalUserAbortActivityException.
            if (Environment.AbortRequested && !Environment.ExceptionHandling && !Environment.CriticalSection)
            {
                // the flag is set by job runner
                // exception handling prevents abortion
                throw environment.AbortRequest != AbortRequest.Intrinsic
                          ? (Exception) new PalUserAbortActivityException()
                          : new PalIntrinsicAbortActivityException();
            }

            // Every argument expression is evaluated before any is bound, so an expression that
            // throws leaves the activity data untouched.
            foreach (var singleArgument in call.Arguments.List)
            {
                singleArgument.Visit(this);
            }

            // CurrentActivity must be set before binding, because the integer branch below reads
            // the parameter type through Environment.CurrentActivity. The bounds record where in
            // the script this activity was called.
            Environment.CurrentActivity = activityData;
            Environment.CurrentActivityBounds = call.Bounds;

            // assign the values from arguments to formal parameters
            foreach (var argument in call.Arguments.List)
            {
                // Runs the first conversion chain, which is keyed mostly on the expression's data
                // type and covers sets, integers, floats, booleans and strings. Its resource and
                // cast failures are logged here before they propagate.
                try
                {
                    // Each argument is matched to the activity's parameter description by its
                    // parameter name.
                    IParameterDescription parameterDescription = activityDescription.GetParameterDescription(argument.ParameterName.String);
                    // Set-typed parameters accept either an option name, translated through
                    // EnumValues, or a direct value. For an int parameter, a string is mapped to
                    // the option's value and a plain int is used as is.
                    if (Type.ToDataType(parameterDescription) == Data.Set)
                    {
                        try
                        {
                            if (parameterDescription.ValueType == typeof (int))
                            {
                                int value;
                                if(argument.ArgumentExpression.Value is string)
                                {
                                    value = (int) parameterDescription.EnumValues.GetValueByOptionName((string) argument.ArgumentExpression.Value);
                                }
                                else
                                {
                                    value = (int) argument.ArgumentExpression.Value;
                                }
                                activityData.SetValue(argument.ParameterName.String, value);
                            }
                            if (parameterDescription.ValueType == typeof (double))
                            {
                                double value;
                                if(argument.ArgumentExpression.Value is string)
                                {
                                    value = (double) parameterDescription.EnumValues.GetValueByOptionName((string) argument.ArgumentExpression.Value);
                                }
                                else
                                {
                                    // Non-string values for double set parameters are widened to
                                    // double through ToSuperSetValue, so an int 2 becomes 2.0.
                                    value = (double)OperationTypeChecker.ToSuperSetValue(typeof (double), argument.ArgumentExpression.Value);
                                }
                                activityData.SetValue(argument.ParameterName.String, value);
                            }
                            if (parameterDescription.ValueType == typeof (bool))
                            {
                                bool value;
                                if (argument.ArgumentExpression.Value is string)
                                {
                                    value = (bool)parameterDescription.EnumValues.GetValueByOptionName((string)argument.ArgumentExpression.Value);
                                }
                                else
                                {
                                    value = (bool) argument.ArgumentExpression.Value;
                                }
                                activityData.SetValue(argument.ParameterName.String, value);
                            }
                            // String-valued set parameters accept only option names; the value is
                            // cast to string for the lookup.
                            if (parameterDescription.ValueType == typeof (string))
                            {
                                string value = 
                                    (string)parameterDescription.EnumValues.GetValueByOptionName((string)argument.ArgumentExpression.Value);
                                activityData.SetValue(argument.ParameterName.String, value);
                            }
                        }
                        catch (ArgumentException)
                        {
                            // An ArgumentException from the lookup or from SetValue is logged as a
                            // not-in-set error and swallowed. The call continues without setting
                            // this parameter from the argument.
                            Environment.ErrorLogger.AddNotInSetError(argument.Bounds,
                                                                     ((string) argument.ArgumentExpression.Value));
                            
                        }
                    }
                    else if (argument.ArgumentExpression.DataType == Data.Integer)
                    {
                        // Integer arguments are converted to the parameter's declared value type,
                        // double or int. Any other declared type is logged as a wrong type and
                        // raised as PalActivityRuntimeError.
                        System.Type parameterType = Environment.CurrentActivity.ActivityDescription.GetParameterDescription(argument.ParameterName.String).ValueType;
                        try
                        {
                            if (parameterType == typeof (double))
                            {
                                activityData.SetValue(argument.ParameterName.String,
                                                      Convert.ToDouble(argument.ArgumentExpression.Value,
                                                                       CultureInfo.InvariantCulture));
                            }
                            else if (parameterType == typeof (int))
                            {
                                activityData.SetValue(argument.ParameterName.String,
                                                      Convert.ToInt32(argument.ArgumentExpression.Value,
                                                                      CultureInfo.InvariantCulture));
                            }
                            else
                            {
                                Environment.ErrorLogger.AddWrongTypeError(argument.ParameterName.Bounds,
                                                                          argument.ArgumentExpression.Value.GetType().
                                                                              ToString(), Data.Integer);
                                throw new PalActivityRuntimeError(string.Format(CultureInfo.InvariantCulture, "Type mismatch in parameter '{0}' of call '{1}'. Expected {2}, got '{3}'.", argument.ParameterName.String, call.Identifier.String, Data.Integer, parameterType),
                                    PalError.Scheduler_TypeNotImplemented, MessagesKeys.Scheduler_TypeNotImplemented, parameterType);
                            }
                        }
                        catch (PalInvalidResourceException)
                        {
                            // A resource error is logged as not-in-set and rethrown. The outer
                            // PalInvalidResourceException handler then catches it again, adds an
                            // activity execution error and rethrows it.
                            Environment.ErrorLogger.AddNotInSetError(argument.Bounds,
                                                                     argument.ArgumentExpression.Value.ToString());
                            throw;
                        }
                        catch (ArgumentException)
                        {
                            // Argument exceptions in the integer conversion are only logged, and
                            // binding continues with the next step.
                            Environment.ErrorLogger.AddNotInSetError(argument.Bounds,
                                                                     argument.ArgumentExpression.Value.ToString());
                            
                        }
                    }
                    else if (argument.ArgumentExpression.DataType == Data.Float)
                    {
                        // Float, Boolean and String arguments are converted with the invariant
                        // culture, so the result does not depend on the machine locale.
                        activityData.SetValue(argument.ParameterName.String,
                                              Convert.ToDouble(argument.ArgumentExpression.Value,
                                                               CultureInfo.InvariantCulture));
                    }
                    else if (argument.ArgumentExpression.DataType == Data.Boolean)
                    {
                        activityData.SetValue(argument.ParameterName.String,
                                              Convert.ToBoolean(argument.ArgumentExpression.Value,
                                                                CultureInfo.InvariantCulture));
                    }
                    else if (argument.ArgumentExpression.DataType == Data.String)
                    {
                        activityData.SetValue(argument.ParameterName.String,
                                              Convert.ToString(argument.ArgumentExpression.Value,
                                                               CultureInfo.InvariantCulture));
                    }
                }
                catch (PalInvalidResourceException e)
                {
                    // Any resource error from this chain is logged against the parameter and
                    // propagates, ending the activity call before it executes.
                    Environment.ErrorLogger.AddActivityExecutionError(argument.ParameterName.Bounds, call.Identifier.String, e.Message);
                    throw;
                }
                catch (InvalidCastException)
                {
                    // Cast failures are logged against the parameter and reported to the caller as
                    // PalOperationFailedException.
                    Environment.ErrorLogger.AddActivityExecutionError(argument.ParameterName.Bounds, call.Identifier.String, "Invalid cast");
                    throw new PalOperationFailedException("Invalid cast");
                }

                // A second chain runs for every argument after the first one and is keyed on the
                // expression's data type. It covers None nulls, object references, quantities and
                // vectors, which the first chain does not set.
                if (argument.ArgumentExpression.DataType == Data.None && argument.ArgumentExpression.Value == null)
                {
                    //Activity can be called with null reference when mandatory parameter is None.
                    try
                    {
                        //Normaly SetValue(string, MachineObjectReference) is not possible because cast will not work. Use object here!
                        activityData.SetValue(argument.ParameterName.String, (object)null);
                    }
                    catch(PalInvalidResourceException invalidResourceException)
                    {
                        // A rejected null is logged but not rethrown, so the call still runs
                        // without this parameter set from the argument.
                        Environment.ErrorLogger.AddActivityExecutionError(argument.ParameterName.Bounds, call.Identifier.String, invalidResourceException.Message);
                    }                    
                }
                //Check ObjectType
                else if (Type.IsObjectType(argument.ArgumentExpression.DataType))
                {
                    MachineObjectReference machineObjectReference;
                    try
                    {
                        // A value that is not a machine object reference is turned into null by
                        // the catch below instead of failing the call.
                        machineObjectReference = (MachineObjectReference)argument.ArgumentExpression.Value;
                    }
                    catch (InvalidCastException)
                    {
                        machineObjectReference = null;
                    }
                    // A null reference for a mandatory parameter goes to the subclass hook instead
                    // of SetValue. For an optional parameter, the null is passed on to SetValue.
                    IParameterDescription parameterDescription =
                        activityDescription.GetParameterDescription(argument.ParameterName.String);
                    //The Expression value is None when an unassigned machine object is called by parameter
                    if (machineObjectReference == null && parameterDescription.IsMandatory)
                    {
                        DoErrorHandlingWhenMandatoryParameterIsNull(activityData.Name, argument.ParameterName.String);
                    }
                    else
                    {
                        try
                        {
                            activityData.SetValue(argument.ParameterName.String, machineObjectReference);
                        }
                        catch (PalInvalidResourceException exception)
                        {
                            // An incompatible reference is logged together with the activity and
                            // rethrown unchanged.
                            Environment.ExecutionLogger.Error(string.Format(CultureInfo.InvariantCulture, "{0}: Referenced machine object not compatible", activityData), exception);
                            throw;
                        }
                    }
                }
                else if (Type.IsQuantityType(argument.ArgumentExpression.DataType))
                {
                    // A null quantity is logged as a wrong-type error but not thrown, and the
                    // parameter is not set from this argument.
                    if (argument.ArgumentExpression.Value == null)
                    {
                        Environment.ErrorLogger.AddWrongTypeError(argument.ParameterName.Bounds, "null", Data.Quantity);
                    }
                    else
                    {
                        Quantity quantity = argument.ArgumentExpression.Value as Quantity;
                        // A non-null value that is not a Quantity is both logged and thrown as
                        // PalActivityRuntimeError, unlike the null case above.
                        if (quantity == null)
                        {
                            Environment.ErrorLogger.AddWrongTypeError(argument.ParameterName.Bounds, argument.ArgumentExpression.Value.GetType().ToString(), Data.Quantity);
                            throw new PalActivityRuntimeError(string.Format(CultureInfo.InvariantCulture, "Type mismatch in parameter '{0}' of call '{1}'. Expected {2}, got '{3}'.", argument.ParameterName.String, call.Identifier.String, Data.Quantity, argument.ArgumentExpression.DataType),
                                PalError.Scheduler_TypeNotImplemented, MessagesKeys.Scheduler_TypeNotImplemented, argument.ArgumentExpression.DataType);
                        }
                        activityData.SetQuantity(argument.ParameterName.String, quantity);
                    }
                }
                else if (Type.IsVectorType(argument.ArgumentExpression.DataType))
                {
                    // For vectors, both a null value and a wrong type are only logged; the call
                    // proceeds without setting the parameter.
                    if(argument.ArgumentExpression.Value == null)
                    {
                        Environment.ErrorLogger.AddWrongTypeError(argument.ParameterName.Bounds, "null", Data.Vector);
                    }
                    else if (!(argument.ArgumentExpression.Value is Vector))
                    {
                        Environment.ErrorLogger.AddWrongTypeError(argument.ParameterName.Bounds, argument.ArgumentExpression.Value.GetType().ToString(), Data.Vector);
                    }
                    else
                    {
                        activityData.SetValue(argument.ParameterName.String, (Vector) argument.ArgumentExpression.Value);   
                    }
                }
            }

            // After binding, a ChangeTool activity records its Tool argument as a used tool.
            // GetValue reads back the reference set during binding.
            if (activityData.ActivityName == "ChangeTool")
            {
                Environment.AddToolUsed(activityData.GetValue<MachineObjectReference>("Tool"));
            }
            
            // execute
            call.ReturnValue = DoExecuteActivity(activityData);

            // The activity's result reaches callers through call.ReturnValue; this method itself
            // returns null.
            return null;
        }

        /// <summary>
        /// Visit and dispatch overlap token calls.
        /// </summary>
        /// <param name="call">Hold call.</param>
        /// <returns>Nothing.</returns>
        protected object DoDispatchOverlapTokenCall(Call call)
        {
            // The call's overlap token selects one of four abstract subclass hooks. Each wrapper
            // returns null after its hook runs.
            switch (call.OverlapInfo.OverlapToken)
            {
                case OverlapToken.Allocate:
                    {
                        return VisitAllocate(call);
                    }
                case OverlapToken.Release:
                    {
                        return VisitRelease(call);
                    }
                case OverlapToken.WaitOverlap:
                    {
                        return VisitWaitOverlap(call);
                    }
                case OverlapToken.SetBusy:
                    {
                        return VisitSetBusy(call);
                    }
                default:
                    {
                        // Any other token value is rejected with an error that names the call.
                        throw new PalInvalidOperationException(string.Format(CultureInfo.InvariantCulture,
                            "Call '{0}' seems to be an overlapping call, but unknown (yet)!",
                            call.Identifier.String));
                    }
            }
        }

        /// <summary>
        /// Visit and interpret set busy statement.
        /// </summary>
        /// <param name="call">Statement to interpret.</param>
        /// <returns>Nothing.</returns>
        private object VisitSetBusy(Call call)
        {
            // Delegates to the abstract hook; this class adds no behaviour around it.
            DoExecuteSetBusy(call);
            return null;
        }

        /// <summary>
        /// Visit and interpret WaitOverlap statement.
        /// </summary>
        /// <param name="call">Statement to interpret.</param>
        /// <returns>Nothing.</returns>
        private object VisitWaitOverlap(Call call)
        {
            DoExecuteWaitOverlap(call);
            return null;
        }

        /// <summary>
        /// Visit and interpret release statement.
        /// </summary>
        /// <param name="call">Statement to interpret.</param>
        /// <returns>Nothing.</returns>
        private object VisitRelease(Call call)
        {
            DoExecuteRelease(call);
            return null;
        }

        /// <summary>
        /// Visit and interpret allocate statement.
        /// </summary>
        /// <param name="call">Statement to interpret.</param>
        /// <returns>Nothing.</returns>
        private object VisitAllocate(Call call)
        {
            DoExecuteAllocate(call);
            return null;
        }

        /// <summary>
        /// Is used for specific job execution and does nothing for generic ScriptRunner.
        /// </summary>
        /// <param name="call">Holds the call.</param>
        /// <param name="statement">holds the statements</param>
        protected virtual object DoVisitSetStatus(Call call, object statement)
        {
            // Does nothing in this class; VisitCall returns this null for SetStatus calls.
            return null;
        }

        /// <summary>
        /// Is used for specific job execution and does nothing for generic ScriptRunner.
        /// </summary>
        /// <param name="call">Holds the call.</param>
        /// <param name="statement">holds the statements</param>
        /// <returns>Nothing.</returns>
        protected virtual object DoVisitCompareStr(Call call, object statement)
        {
            return null;
        }

        /// <summary>
        /// Wait for the client data system being ready.
        /// </summary>
        /// <param name="call">Hold the call.</param>
        /// <param name="statement">open statement?</param>
        /// <returns>Nothing.</returns>
        private object VisitWaitForCdsReady(Call call, object statement)
        {
            // Polls the client data system every 500 ms until IsReady is true. There is no
            // timeout, so the only way out before it becomes ready is an abort request.
            var dataSystem = Environment.ClientDataSystem;
            while(!dataSystem.IsReady)
            {
                Thread.Sleep(500);
                // Unlike in DoVisitActivityCall, a running exception handler does not hold off the
                // abort here; only a critical section does.
                if(Environment.AbortRequested && !Environment.CriticalSection)
                {
                    // The abort request's kind selects the exception in the same way as for
                    // activity calls.
                    throw environment.AbortRequest != AbortRequest.Intrinsic
                              ? (Exception)new PalUserAbortActivityException()
                              : new PalIntrinsicAbortActivityException();
                }
            }
            return null;
        }

        /// <summary>
        /// Visit change liquid.
        /// </summary>
        /// <param name="call">Holds the call.</param>
        /// <param name="statement">open statement?</param>
        /// <returns>Nothing.</returns>
        private object VisitChangeLiquid(Call call, object statement)
        {
            // Routes ChangeLiquid to the virtual hook, which returns null in this class.
            return DoVisitChangeLiquid(call);
        }

        /// <summary>
        /// Visit change liquid.
        /// </summary>
        /// <param name="call">Holds the call.</param>
        /// <returns>Nothing.</returns>
        protected virtual object DoVisitChangeLiquid(Call call)
        {
            return null;
        }

        /// <summary>
        /// Visit assignment.
        /// </summary>
        /// <param name="assignment">Holds the assignment.</param>
        protected virtual void DoVisitAssignment(Assignment assignment)
        {}

        /// <summary>
        /// Visit ForStatement.
        /// </summary>
        /// <param name="forStatement">Holds the for statement.</param>
        /// <param name="argument">any.</param>
        /// <returns>Nothing.</returns>
        public object VisitForStatement(ForStatement forStatement, object argument)
        {
            // The start and end expressions are each evaluated once before looping, so changes
            // inside the body do not move the bounds.
            forStatement.Assignement.Expression.Visit(this);
            forStatement.HighExpression.Visit(this);

            // The bounds must be boxed ints; any other value type makes these casts throw
            // InvalidCastException.
            var startValue = (int)forStatement.Assignement.Expression.Value;
            var endValue = (int)forStatement.HighExpression.Value;
            var step = 1;

            // The step defaults to 1. A given step expression is also evaluated only once.
            if (forStatement.OptionalStepExpression != null)
            {
                forStatement.OptionalStepExpression.Visit(this);
                step = (int)forStatement.OptionalStepExpression.Value;
            }

            // A zero step is reported with its position and values. Without this check, neither
            // loop branch below would run and the loop would do nothing.
            if(step==0)
            {
                throw new PalOperationFailedException(string.Format(CultureInfo.InvariantCulture, "Cannot execute for loop at line {0} column {1} due to step value of 0: for {2} to {3} step {4}", forStatement.Bounds.StartLine, forStatement.Bounds.StartColumn, startValue, endValue, step));
            }

            // The control variable is written both to its declaration, which identifier
            // expressions read, and to the environment under its qualified name. This happens here
            // and again at the start of every iteration.
            int controlVariableValue = startValue;
            forStatement.Assignement.Variable.Declaration.Value = controlVariableValue;
            Environment.SetValue(forStatement.Assignement.Variable.Declaration.Description.QualifiedName,controlVariableValue);
            Environment.ExecutionLogger.Debug(string.Format(CultureInfo.InvariantCulture, "For loop started: for {0} = {1} to {2} step {3}",
                                                        forStatement.Assignement.Variable.Name.String, startValue,
                                                        endValue, step));

            // Bounds are inclusive: 1 to 3 step 1 runs the body with 1, 2 and 3, and 3 to 1 step
            // -1 runs it with 3, 2 and 1. If the start is already past the end, the body runs zero
            // times.
            if (step > 0)
            {
                while (controlVariableValue <= endValue)
                {
                    // The counter lives in this local variable. An assignment to the loop variable
                    // inside the body is overwritten at the next iteration and does not change the
                    // number of iterations.
                    controlVariableValue = DoLoop(forStatement, step, controlVariableValue);
                }
            }
            else if (step < 0)
            {
                while (controlVariableValue >= endValue)
                {
                    controlVariableValue = DoLoop(forStatement, step, controlVariableValue);
                }
            }
            
            // After the loop, the declaration and environment hold the last value the body saw,
            // for example 3 for 1 to 3, not the value past the end.
            Environment.ExecutionLogger.Debug(string.Format(CultureInfo.InvariantCulture,
                                                        "For loop finished: for {0} = {1} to {2} step {3}",
                                                        forStatement.Assignement.Variable.Name.String, startValue, endValue,
                                                        step));

            return null;
        }

        /// <summary>
        /// Do for loop.
        /// </summary>
        /// <param name="forStatement">ForStatement to interpret.</param>
        /// <param name="step">Value for the loop step procedure (should not be 0, otherwise infinite loop).</param>
        /// <returns>The next value of the control variable.</returns>
        private int DoLoop(ForStatement forStatement, int step, int controlVariableValue)
        {
            // Publishes this iteration's value before the body runs, so statements in it read the
            // current counter.
            forStatement.Assignement.Variable.Declaration.Value = controlVariableValue;
            Environment.SetValue(forStatement.Assignement.Variable.Declaration.Description.QualifiedName, controlVariableValue);
            Environment.ExecutionLogger.Debug(string.Format(CultureInfo.InvariantCulture, "For loop variable {0} = {1}",
                                    forStatement.Assignement.Variable.Name.String, controlVariableValue));

            // A loop without statements still iterates, and updates and logs the variable each
            // time.
            if (forStatement.Statements != null)
            {
                // Indentation is raised around the body so that its log entries nest under this
                // iteration.
                Environment.ExecutionLogger.IncreaseIndentationLevel();
                foreach (Statement s in forStatement.Statements.List)
                {
                    s.Visit(this);
                }
                Environment.ExecutionLogger.DecreaseIndentationLevel();
            }

            // Returns the advanced value to the caller's while condition, which decides whether
            // another iteration runs.
            controlVariableValue += step;

            return controlVariableValue;
        }

        /// <summary>
        /// Return In-range test.
        /// </summary>
        /// <param name="a">Range boundary.</param>
        /// <param name="b">Range boundary.</param>
        /// <param name="value">Value to test.</param>
        /// <returns>True if 'value' is in range; false otherwise.</returns>
        private static bool IsInRange(int a, int b, int value)
        {
            int minValue, maxValue; 
            if (a >= b)
            {
                minValue = b; maxValue = a;
            }
            else
            {
                minValue = a; maxValue = b;
            }

            return ((minValue <= value) && (value <= maxValue));
        }

        /// <summary>
        /// Visit IfStatement.
        /// </summary>
        /// <param name="ifStatement">Holds the if statement.</param>
        /// <param name="argument">any.</param>
        /// <returns>Nothing.</returns>
        public object VisitIfStatement(IfStatement ifStatement, object argument)
        {
            // The guard is evaluated before the begin hook runs. It must evaluate to a bool, or
            // the cast below throws InvalidCastException.
            ifStatement.GuardExpression.Visit(this);

            OnVisitIfStatementBegin(ifStatement);

            // Exactly one branch runs at most: the then-block when the guard is true.
            if ((bool)ifStatement.GuardExpression.Value)
            {
                OnVisitThenStatementBlockBegin(ifStatement);
                VisitSubStatements(ifStatement.ThenStatements);
                OnVisitThenStatementBlockEnd(ifStatement);
            }
            else if (ifStatement.OptionalElseStatements != null)
            {
                // The else block and its hooks run only when the guard is false and an else part
                // exists. Without an else part, only the begin and end hooks run.
                OnVisitElseStatementBlockBegin(ifStatement);
                VisitSubStatements(ifStatement.OptionalElseStatements);
                OnVisitElseStatementBlockEnd(ifStatement);
            }

            // The end hook runs after whichever branch ran, including when no branch ran.
            OnVisitIfStatementEnd(ifStatement);

            return null;
        }

        /// <summary>
        /// Visit substatements.
        /// </summary>
        /// <param name="subStatements">Substatements to execute.</param>
        private void VisitSubStatements(ListNode<Statement> subStatements)
        {
            // Unlike VisitStatementBody, no check for a ReturnStatement is made here. Log
            // indentation is raised for the duration of the block.
            Environment.ExecutionLogger.IncreaseIndentationLevel();
            subStatements.Visit(this);
            Environment.ExecutionLogger.DecreaseIndentationLevel();
        }

        /// <summary>
        /// Extension point for dispatching
        /// </summary>
        /// <param name="ifStatement">if statement</param>
        protected virtual void OnVisitIfStatementBegin(IfStatement ifStatement)
        {
        }

        /// <summary>
        /// Extension point for dispatching.
        /// </summary>
        /// <param name="ifStatement">if statement</param>
        protected virtual void OnVisitIfStatementEnd(IfStatement ifStatement)
        {
        }

        /// <summary>
        /// extension point for dispatching
        /// </summary>
        /// <param name="ifStatement">if statement</param>
        protected virtual void OnVisitThenStatementBlockBegin(IfStatement ifStatement)
        {
        }

        /// <summary>
        /// extension point for dispatching.
        /// </summary>
        /// <param name="ifStatement">if statement</param>
        protected virtual void OnVisitThenStatementBlockEnd(IfStatement ifStatement)
        {
        }
        
        /// <summary>
        /// extension point for dispatching.
        /// </summary>
        /// <param name="ifStatement">if statement</param>
        protected virtual void OnVisitElseStatementBlockBegin(IfStatement ifStatement)
        {
        }

        /// <summary>
        /// extension point for dispatching.
        /// </summary>
        /// <param name="ifStatement">if statement</param>
        protected virtual void OnVisitElseStatementBlockEnd(IfStatement ifStatement)
        {
        }

        /// <summary>
        /// Visit Assignment.
        /// </summary>
        /// <param name="assignment">Holds the assignment.</param>
        /// <param name="argument">any.</param>
        /// <returns>Nothing.</returns>
        public object VisitAssignement(Assignment assignment, object argument)
        {
            // The qualified name is the key under which the environment stores this variable.
            string variableName = assignment.Variable.Declaration.Description.QualifiedName;

            assignment.Expression.Visit(this);

            // The declaration receives the new value first, ahead of the null and compatibility
            // checks below. Identifier expressions read it from here.
            assignment.Variable.Declaration.Value = assignment.Expression.Value;

            Environment.ExecutionLogger.Debug(string.Format(CultureInfo.InvariantCulture, "Assignment: {0} = {1}", assignment.Variable.Name.String,
                assignment.Expression.Value == null ? "'null'" : Convert.ToString(assignment.Expression.Value, CultureInfo.InvariantCulture)));

            // A null result goes to the overridable hook, which does nothing in this class.
            // Execution then continues and stores the null.
            if (assignment.Expression.Value == null)
            {
                DoErrorHandlingWhenLeftValueOfAssignmentIsNull("Expression value is invalid (null)");
            }

            // For incompatible types, the error logger records the error and returns the message,
            // which becomes the exception text.
            if (!HelperMethods.AreAssignmentMembersCompatible(assignment))
            {
                throw new PalInvalidOperationException(
                    environment.ErrorLogger.AddIncompatibleTypesError(assignment.Expression.Bounds,
                                                                      assignment.Variable.Declaration.TypeDenoter.DataType
                                                                      ,
                                                                      assignment.Expression.DataType));
            }

            var quantity = assignment.Expression.Value as Quantity;
            // An int assigned to a Float or Percentage variable is stored in the environment as a
            // double, so 2 becomes 2.0. The declaration above still holds the int.
            if (assignment.Expression.Value is Int32 &&
                (assignment.Variable.Declaration.TypeDenoter.DataType == Data.Float || assignment.Variable.Declaration.TypeDenoter.DataType == Data.Percentage))
            {
                double doubleValue = Convert.ToDouble(assignment.Expression.Value, CultureInfo.InvariantCulture);
                Environment.SetValue(variableName, doubleValue);
            }
            else if (quantity != null)
            {
                // Quantities are stored through SetQuantity; every other value goes through
                // SetValue unchanged.
                Environment.SetQuantity(variableName, quantity);
            }
            else
            {
                Environment.SetValue(variableName, assignment.Expression.Value);
            }
            
            // The subclass hook runs last, after the environment has been updated.
            DoVisitAssignment(assignment);

            return null;
        }

        /// <summary>
        /// Shall handle assignment if left value is null in case of program remove.
        /// </summary>
        /// <param name="errorMessage">Message describing why left value is null.</param>
        protected virtual void DoErrorHandlingWhenLeftValueOfAssignmentIsNull(string errorMessage)
        {
            
        }

        /// <summary>
        /// Visit ReturnStatement.
        /// </summary>
        /// <param name="returnStatement">Holds the return statement.</param>
        /// <param name="argument">any.</param>
        /// <returns>Nothing.</returns>
        public object VisitReturnStatement(ReturnStatement returnStatement, object argument)
        {
            // Only evaluates and logs the value. Stopping the enclosing body is left to
            // VisitStatementBody, and callers read the value from the expression node.
            returnStatement.Expression.Visit(this);
            Environment.ExecutionLogger.Info(string.Format(CultureInfo.InvariantCulture, "Return value: {0}", returnStatement.Expression.Value));
            Environment.ExecutionLogger.ReturnValue(returnStatement.Expression.Value);
            return null;
        }

        /// <summary>
        /// Visit RaiseStatement.
        /// </summary>
        /// <param name="raiseStatement">Holds the raise statement.</param>
        /// <param name="argument">any.</param>
        /// <returns>Nothing.</returns>
        public object VisitRaiseStatement(RaiseStatement raiseStatement, object argument)
        {
            // A raise without a message uses an empty string.
            string message = raiseStatement.Message == null ? "" : raiseStatement.Message.String;
            // Only these three exception names can be raised, and each is constructed with true as
            // its last argument. Any other name raises PalInvalidOperationException naming the
            // unsupported identifier.
            if (raiseStatement.Identifier.String == "PalInvalidOperationException")
            {
                throw new PalInvalidOperationException(message,true);
            }
            if (raiseStatement.Identifier.String == "PalOperationFailedException")
            {
                throw new PalOperationFailedException(message,true);
            }
            if (raiseStatement.Identifier.String == "PalActivityRuntimeError")
            {
                throw new PalActivityRuntimeError(message, default(PalError), null, null, true);
            }
            throw new PalInvalidOperationException(string.Format("'{0}' is not supported.", raiseStatement.Identifier.String));
        }

        /// <summary>
        /// Visit EmptyStatement.
        /// </summary>
        /// <param name="emptyStatement">Holds the empty statement.</param>
        /// <param name="argument">any.</param>
        /// <returns>Nothing.</returns>
        public object VisitEmptyStatement(EmptyStatement emptyStatement, object argument)
        {
            // do nothing
            return null;
        }

        /// <summary>
        /// Visit Argument.
        /// </summary>
        /// <param name="singleArgument">Holds the argument.</param>
        /// <param name="argument">any.</param>
        /// <returns>Nothing.</returns>
        public object VisitArgument(Argument singleArgument, object argument)
        {
            // Only the expression is evaluated; binding it to a parameter is left to the call
            // visitors.
            singleArgument.ArgumentExpression.Visit(this);
            return null;
        }

        /// <summary>
        /// Visit variable.
        /// </summary>
        /// <param name="variable">Holds the variable.</param>
        /// <param name="argument">any.</param>
        /// <returns>Nothing.</returns>
        public object VisitVariable(Variable variable, object argument)
        {
            // A variable node yields no value; values are read through identifier expressions.
            return null;
        }

        /// <summary>
        /// Visit BlockStatement.
        /// </summary>
        /// <param name="blockStatement">Holds the block statement.</param>
        /// <param name="argument">any.</param>
        /// <returns>Nothing.</returns>
        public virtual object VisitBlockStatement(BlockStatement blockStatement, object argument)
        {
            try
            {
                // Critical blocks count their nesting, so leaving an inner critical block does not
                // clear the flag while an outer one is still active. Two nested critical blocks
                // raise the count to 2, and only a return to 0 clears CriticalSection.
                if (blockStatement.Critical)
                {
                    nestedCriticalBlockStatementsCount++;

                    if (nestedCriticalBlockStatementsCount > 0)
                    {
                        Environment.CriticalSection = true;
                        Environment.ExecutionLogger.Debug("Critical section entered");
                    }

                }
                try
                {
                    foreach (Statement s in blockStatement.Statements.List)
                    {
                        s.Visit(this);
                    }
                }
                catch(PalAbortActivityException pae)
                {
                    // Abort exceptions still run a matching handler, but they are rethrown
                    // afterwards, so a script handler cannot end an abort.
                    TryHandleException(pae, blockStatement);
                    throw;
                }
                catch (PalException pe) //Catch the most specific exception
                {
                    // Records whether the exception came from a script raise before the handler
                    // runs.
                    Environment.ExceptionRaisedFromScript = pe.RaisedFromScript;
                    // Without a matching or common handler, the exception propagates. When it is
                    // handled, the block ends normally and its remaining statements are skipped.
                    if (!TryHandleException(pe, blockStatement))
                    {
                        throw;
                    }
                }
                catch (DivideByZeroException dde)
                {
                    // DivideByZeroException is the one non-Pal exception offered to handlers;
                    // other exception types pass through this block untouched.
                    if (!TryHandleException(dde, blockStatement))
                    {
                        throw;
                    }
                }
                return null;
            }
            finally
            {
                // The finally keeps the count balanced when the body throws, so the critical
                // section clears once the outermost critical block exits.
                if (blockStatement.Critical)
                {
                    nestedCriticalBlockStatementsCount--;

                    // Keeps the count from going below zero.
                    if (nestedCriticalBlockStatementsCount < 0)
                    {
                        nestedCriticalBlockStatementsCount = 0;
                    }

                    if (nestedCriticalBlockStatementsCount == 0)
                    {   Environment.CriticalSection = false;
                        Environment.ExecutionLogger.Debug("Critical section exited");
                    }
                }
            }
        }

        /// <summary>
        /// Helper method to visit exception handler if running script throws exception.
        /// </summary>
        /// <param name="e">Exception.</param>
        /// <param name="blockStatement">Holds exception handler.</param>
        /// <returns>True if exception was handled.</returns>
        protected bool TryHandleException(Exception e, BlockStatement blockStatement)
        {
            // ExceptionHandling is set while handlers run, and during that time
            // DoVisitActivityCall ignores abort requests. The finally resets it to false even if a
            // handler throws.
            Environment.ExceptionHandling = true;
            Environment.ExecutionLogger.Debug("Call exception handler for " + e);
            try
            {
                foreach (ExceptionHandler handler in blockStatement.ExceptionHandlers.List)
                {
                    // Handlers are matched by the exception's simple type name, not by
                    // inheritance, in declaration order, and the first handler that lists the name
                    // wins. For example, PalOperationFailedException is matched only by a handler
                    // naming 'PalOperationFailedException'.
                    if (handler.Identifiers.List.Count(i => i.String == e.GetType().Name) > 0)
                    {
                        handler.Visit(this);
                        return true;
                    }
                }
                // The common handler is used only when no named handler matched.
                if (blockStatement.CommonExceptionHandler != null)
                {
                    blockStatement.CommonExceptionHandler.Visit(this);
                    return true;
                }
            }
            finally
            {
                Environment.ExceptionHandling = false;
            }
            
            // False tells the caller that nothing handled the exception and it must be rethrown.
            return false;
        }

        /// <summary>
        /// Visit ExceptionHandler.
        /// </summary>
        /// <param name="handler">Holds the exception handler.</param>
        /// <param name="argument">any.</param>
        /// <returns>Nothing.</returns>
        public object VisitExceptionHandler(ExceptionHandler handler, object argument)
        {
            Environment.ExecutionLogger.Debug("Exception handler entered");
            // Handler statements run like a plain statement list; an exception thrown here leaves
            // the handler and is not handled by the same block.
            foreach (Statement s in handler.Statements.List)
            {
                s.Visit(this);
            }
            Environment.ExecutionLogger.Debug("Exception handler exited");
            return null;

        }

        /// <summary>
        /// Visit IdentifierExpression.
        /// </summary>
        /// <param name="expression">Holds the identifier expression.</param>
        /// <param name="argument">any.</param>
        /// <returns>Nothing.</returns>
        public object VisitIdentifierExpression(IdentifierExpression expression, object argument)
        {
            // Reads the current value from the declaration, which assignments, for loops and
            // procedure binding may have written.
            expression.Value = expression.Declaration.Value;
            return null;
        }

        /// <summary>
        /// Visit QualifiedIdentifierExpression.
        /// </summary>
        /// <param name="expression">Holds the qualified identifier expression.</param>
        /// <param name="argument">any.</param>
        /// <returns>Nothing.</returns>
        public object VisitQualifiedIdentifierExpression(QualifiedIdentifierExpression expression, object argument)
        {
            // An undeclared name fails with an error naming the first identifier.
            if (expression.Declaration == null)
            {
                throw new PalOperationFailedException(string.Format(CultureInfo.InvariantCulture,
                                                          "Not found: {0}",
                                                          expression.IdentifierList.List[0]));
            }
            expression.Value = expression.Declaration.Value;
            // The root of a dotted name must have a value. A null root is logged as use of an
            // unassigned variable and thrown.
            if (expression.Value == null)
            {
                throw new PalOperationFailedException(
                    environment.ErrorLogger.AddUseOfUnassignedVariableError(expression.IdentifierList.List[0].Bounds,
                                                                            expression.IdentifierList.List[0].Token.String));
            }
            
            // Each further identifier moves one level down from the current value: object
            // references go to a child object or a parameter, and vectors go to a member. For
            // a.b.c, the value of a is replaced by its b, and then by b's c.
            for (int i = 1; i < expression.IdentifierList.List.Count; i++)
            {
                if (expression.Value is MachineObjectReference)
                {
                    var machineObjectReference = (MachineObjectReference)expression.Value;
                    // Only true object references are navigated. The object is looked up among
                    // machine objects first and then among the session's volatile objects.
                    if (machineObjectReference.IsObjectReference)
                    {
                        // get object's first child and try to determine parameter
                        var activeMachineObject = Environment.MachineAccess.GetMachineObject(machineObjectReference, true) ??
                            Environment.ActivitySession.GetVolatileObject(machineObjectReference);
                        // An unknown object makes the value null with an Unknown data type. If
                        // more segments follow, the next one reaches the no-such-member error; if
                        // none follow, the expression evaluates to null.
                        if (activeMachineObject == null)
                        {
                            expression.DataType = Data.Unknown;
                            expression.Value = null;
                            continue;
                        }
                        else
                        {
                            // Children are searched by object name before parameters, so a child
                            // and a parameter with the same name resolve to the child.
                            if (activeMachineObject.Children.Any())
                            {
                                var machineObjectReferenceFromChild =
                                    activeMachineObject.Children.FirstOrDefault(
                                        c => c.ObjectName == expression.IdentifierList.List[i].String);
                                if(machineObjectReferenceFromChild != null)
                                {
                                    expression.DataType = Type.GetScriptObjectTypeDenoter(machineObjectReferenceFromChild.DescriptionName);
                                    expression.Value = machineObjectReferenceFromChild;
                                    continue;
                                }
                            }
                            // When parameters exist, the name must be one of them or the helper
                            // throws. A parameter with a unit yields its quantity value, and any
                            // other parameter yields its raw value.
                            if (activeMachineObject.Parameters.Any())
                            {
                                var parameter =
                                    MachineObjectHelper.GetParameterAndThrowExceptionIfNotAvailable(
                                        expression.IdentifierList.List[i].String,
                                        activeMachineObject);
                                if (parameter.ParameterDescription.HasUnit)
                                {
                                    expression.Value = parameter.QuantityValue;
                                }
                                else
                                {
                                    expression.Value = parameter.Value;
                                }
                                expression.DataType = Type.ToDataType(parameter.ParameterDescription);
                                continue;
                            }
                        }
                    }
                }
                if (expression.Value is Vector)
                {
                    var vector = (Vector) expression.Value;

                    // A vector member access replaces both the value and the data type with the
                    // member's, for example the X component of a vector.
                    expression.Value = vector.GetMemberValue(expression.IdentifierList.List[i].String);
                    expression.DataType = vector.GetMemberDataType(expression.IdentifierList.List[i].String);
                    continue;
                }

                // A value that is neither a navigable object reference nor a vector ends
                // evaluation with a no-such-member error.
                expression.Value = null;
                expression.DataType = Data.Error;

                throw new PalOperationFailedException(
                        Environment.ErrorLogger.AddNoSuchMemberError(expression.IdentifierList.List[i].Bounds,
                                                                     expression.IdentifierList.List[i].String));
            }
            return null;
        }
       
        /// <summary>
        /// Visit IntegerLiteralExpression.
        /// </summary>
        /// <param name="expression">Holds the direct integer expression.</param>
        /// <param name="argument">any.</param>
        /// <returns>Nothing.</returns>
        public object VisitIntegerLiteralExpression(IntegerLiteralExpression expression, object argument)
        {
            // Literal expressions already carry their values, so nothing is computed when they are
            // visited.
            return null;
        }

        /// <summary>
        /// Visit FloatLiteralExpression.
        /// </summary>
        /// <param name="expression">Holds the float literal expression.</param>
        /// <param name="argument">any.</param>
        /// <returns>Nothing.</returns>
        public object VisitFloatLiteralExpression(FloatLiteralExpression expression, object argument)
        {
            return null;
        }

        /// <summary>
        /// Visit BooleanLiteralExpression.
        /// </summary>
        /// <param name="expression">Holds the boolean literal expression.</param>
        /// <param name="argument">any.</param>
        /// <returns>Nothing.</returns>
        public object VisitBooleanLiteralExpression(BooleanLiteralExpression expression, object argument)
        {
            return null;
        }

        /// <summary>
        /// Visit EnumerationLiteralExpression.
        /// </summary>
        /// <param name="expression">Holds the enumeration literal expression.</param>
        /// <param name="argument">any.</param>
        /// <returns>Nothing.</returns>
        public object VisitEnumerationLiteralExpression(EnumerationLiteralExpression expression, object argument)
        {
            // Enumeration literals evaluate to their name string. Procedure and activity binding,
            // and binary expressions, later map that name to a set value.
            expression.Value = expression.Literal.String;
            return null;
        }

        /// <summary>
        /// Visit QuantityLiteralExpression
        /// </summary>
        /// <param name="expression">Holds the QuantityLiteralExpression.</param>
        /// <param name="argument">Nothing</param>
        /// <returns>Nothing.</returns>
        public object VisitQuantityLiteralExpression(QuantityLiteralExpression expression, object argument)
        {
            return null;
        }

        /// <summary>
        /// Visit VectorLiteralExpression
        /// </summary>
        /// <param name="expression">Holds the VectorLiteralExpression.</param>
        /// <param name="argument">Nothing</param>
        /// <returns>Nothing.</returns>
        public object VisitVectorLiteralExpression(VectorLiteralExpression expression, object argument)
        {
            return null;
        }

        /// <summary>
        /// Visit ObjectLiteralExpression
        /// </summary>
        /// <param name="expression">Holds the ObjectLiteralExpression.</param>
        /// <param name="argument">Nothing.</param>
        /// <returns>Nothing.</returns>
        public object VisitObjectLiteralExpression(ObjectLiteralExpression expression, object argument)
        {
            // For object parameter literals, the value comes from the object's parameter whose
            // name matches the description's name. FirstOrDefault returns null when none matches,
            // so a match is expected.
            if(expression.IsObjectParameter)
            {
                // get value of the enumerable parameter description (used to define a class of valid parameter names)
                var parameter =
                    expression.ObjectData.Parameters.Where(p => p.Name == expression.ObjectParameterDescription.Name).
                        FirstOrDefault();
                expression.Value = parameter.Value;
            }
            return null;
        }

        /// <summary>
        /// Visit StringLiteralExpression
        /// </summary>
        /// <param name="expression">Holds the StringLiteralExpression.</param>
        /// <param name="argument">Nothing.</param>
        /// <returns>Nothing.</returns>
        public object VisitStringLiteralExpression(StringLiteralExpression expression, object argument)
        {
            return null;
        }

        /// <summary>
        /// Visit BinaryExpression.
        /// </summary>
        /// <param name="expression">Holds the binary expression.</param>
        /// <param name="argument">any.</param>
        /// <returns>Nothing.</returns>
        public virtual object VisitBinaryExpression(BinaryExpression expression, object argument)
        {
            // The left operand is evaluated first.
            expression.LeftOperand.Visit(this);
            // Only logical And short-circuits: if the left value is false, the right operand is
            // never evaluated and its side effects do not happen. Other operators evaluate both
            // sides.
            if (expression.Operation == Operation.LogicalAnd)
            {
                if (expression.LeftOperand.Value is bool && !((bool) (expression.LeftOperand.Value)))
                {
                    expression.Value = false;
                    return null;
                }
            }
            expression.RightOperand.Visit(this);
            
            // Empty strings on either side are normalised to null and written back into the
            // operand nodes, so the operation receives null in both cases.
            if (expression.LeftOperand.DataType == Data.String  && String.IsNullOrEmpty((String)expression.LeftOperand.Value))
            {
                expression.LeftOperand.Value = null;
            }
            if (expression.RightOperand.DataType == Data.String && String.IsNullOrEmpty((String)expression.RightOperand.Value))
            {
                expression.RightOperand.Value = null;
            }

            string leftType = expression.LeftOperand.DataType;
            object rightValue = expression.RightOperand.Value;
            string rightType = expression.RightOperand.DataType;

            // An enumeration right operand is resolved against the left operand's formal parameter
            // set, and the element with the matching name supplies the value and type. This
            // requires the left side to be an identifier declared as a formal parameter; otherwise
            // the casts throw.
            if (rightType == Data.Enumeration)
            {
                SetElement selectedElement =
                    ((FormalParameterDeclaration)((IdentifierExpression)expression.LeftOperand).Declaration).OptionalSet.
                        Elements.List.Find(s => (string)s.OptionalName.Value == (string)expression.RightOperand.Value);
                rightValue = selectedElement.Expression.Value;
                rightType = selectedElement.Expression.DataType;
            }

            // The result type is derived from the operand types, and Error means the operator does
            // not apply.
            expression.DataType = OperationTypeChecker.GetExpectedResultType(expression.Operation, leftType, rightType);
            if (expression.DataType == Data.Error)
            {
                // For Is, a type error is only logged, according to which side has the wrong form,
                // and evaluation continues. For every other operator it is logged and thrown.
                if (expression.Operation == Operation.Is)
                {
                    //Check that the types as expected from Is
                    if (leftType == Data.DataType)
                    {
                        environment.ErrorLogger.AddExpressionExpectedError(expression.Bounds);
                    }
                    if (rightType != Data.DataType)
                    {
                        environment.ErrorLogger.AddTypeExpectedError(expression.Bounds);
                    }
                }
                else
                {
                    throw new PalInvalidOperationException(
                        environment.ErrorLogger.AddOperatorNotApplicableError(expression.Bounds,
                                                                              expression.OperatorLiteral, leftType,
                                                                              rightType));
                }
            }
            // When either side is a vector, the operator must also accept each X, Y and Z member
            // type. A scalar side is checked with its own type against each member, so vector
            // times float checks member times float three times.
            if (Type.IsVectorType(leftType) || Type.IsVectorType(rightType))
            {
                var leftVector = expression.LeftOperand.Value as Vector;
                var rightVector = expression.RightOperand.Value as Vector;
                string leftTypeSubMember = leftVector != null ? leftVector.GetMemberDataType("X") : leftType;
                string rightTypeSubMember = rightVector != null ? rightVector.GetMemberDataType("X") : rightType;
                string returnTypeSubMember = OperationTypeChecker.GetExpectedResultType(expression.Operation,
                                                                                        leftTypeSubMember,
                                                                                        rightTypeSubMember);
                if (returnTypeSubMember == Data.Error)
                {
                    throw new PalInvalidOperationException(
                        environment.ErrorLogger.AddOperatorNotApplicableError(expression.Bounds,
                                                                              expression.OperatorLiteral,
                                                                              leftTypeSubMember, rightTypeSubMember));
                }
                leftTypeSubMember = leftVector != null ? leftVector.GetMemberDataType("Y") : leftType;
                rightTypeSubMember = rightVector != null ? rightVector.GetMemberDataType("Y") : rightType;
                returnTypeSubMember = OperationTypeChecker.GetExpectedResultType(expression.Operation,
                                                                                        leftTypeSubMember,
                                                                                        rightTypeSubMember);
                if (returnTypeSubMember == Data.Error)
                {
                    throw new PalInvalidOperationException(
                        environment.ErrorLogger.AddOperatorNotApplicableError(expression.Bounds,
                                                                              expression.OperatorLiteral,
                                                                              leftTypeSubMember, rightTypeSubMember));
                }
                leftTypeSubMember = leftVector != null ? leftVector.GetMemberDataType("Z") : leftType;
                rightTypeSubMember = rightVector != null ? rightVector.GetMemberDataType("Z") : rightType;
                returnTypeSubMember = OperationTypeChecker.GetExpectedResultType(expression.Operation,
                                                                                        leftTypeSubMember,
                                                                                        rightTypeSubMember);
                if (returnTypeSubMember == Data.Error)
                {
                    throw new PalInvalidOperationException(
                        environment.ErrorLogger.AddOperatorNotApplicableError(expression.Bounds,
                                                                              expression.OperatorLiteral,
                                                                              leftTypeSubMember, rightTypeSubMember));
                }
            }
            try
            {
                // Passes rightValue, which is the mapped set value for an enumeration operand and
                // the evaluated right value otherwise.
                expression.Value = OperationExecutor.Do(expression.Operation, expression.LeftOperand.Value, rightValue);
                // Any infinite double result is raised as division by zero, for example 1.0 / 0.0.
                // Integer division by zero arrives as DivideByZeroException and is wrapped the
                // same way by the catch below.
                if (expression.Value is double && double.IsInfinity((double)expression.Value))
                {
                    // Tried to catch DivideByZero exception byself because execution of script
                    // stops if the next line is wrong: ioLamp.IsOn = Not (a/b = 0.0)
                    // This exception is catched and will be handled in the right way.
                   throw new PalOperationFailedException("Division by zero!");
                }
            }
            catch (DivideByZeroException exception)
            {
                // The wrapped exception is a PalException, so enclosing blocks can handle it
                // through their exception handlers.
                throw new PalOperationFailedException("Division by zero!", exception);
            }
            
            return null;
        }

        /// <summary>
        /// Visit UnaryExpression.
        /// </summary>
        /// <param name="expression">Holds the unary expression.</param>
        /// <param name="argument">any.</param>
        /// <returns>Nothing.</returns>
        public object VisitUnaryExpression(UnaryExpression expression, object argument)
        {
            expression.Operand.Visit(this);

            // The operand's type decides the result type, and Error is logged and thrown as an
            // operator that does not apply.
            expression.DataType = OperationTypeChecker.GetExpectedResultType(expression.Operation, expression.Operand.DataType);
            if (expression.DataType == Data.Error)
            {
                throw new PalInvalidOperationException(
                    environment.ErrorLogger.AddOperatorNotApplicableError(expression.Bounds, expression.OperatorLiteral,
                                                                          expression.Operand.DataType));
            }
            expression.Value = OperationExecutor.Do(expression.Operation, expression.Operand.Value);

            return null;
        }

        /// <summary>
        /// Visit PrimaryExpression.
        /// </summary>
        /// <param name="expression">Holds the primary expression.</param>
        /// <param name="argument">any.</param>
        /// <returns>Nothing.</returns>
        public object VisitPrimaryExpression(PrimaryExpression expression, object argument)
        {
            // A parenthesised expression forwards the inner value only; DataType is not copied
            // here.
            expression.Expression.Visit(this);
            expression.Value = expression.Expression.Value;
            return null;
        }

        /// <summary>
        /// Visit VariableExpression.
        /// </summary>
        /// <param name="expression">Holds the variable expression.</param>
        /// <param name="argument">Nothing.</param>
        /// <returns>Will not return.</returns>
        public object VisitVariableExpression(VariableExpression expression, object argument)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Visit ArrayElementExpression.
        /// </summary>
        /// <param name="expression">Holds the Expression</param>
        /// <param name="argument">Nothing</param>
        /// <returns>Nothing.</returns>
        public object VisitArrayElementExpression(ArrayElementExpression expression, object argument)
        {
            // The index is evaluated first and must be a boxed int from 1 to 10000. A value
            // outside that range is logged with those limits and thrown before the array
            // expression is evaluated.
            expression.IndexExpression.Visit(this);
            var currentIndex = (int)expression.IndexExpression.Value;
            if(currentIndex<1 || 10000<currentIndex)
            {
                throw new PalOperationFailedException(Environment.ErrorLogger.AddArrayIndexOutOfRangeError(expression.Bounds, currentIndex, 1, 10000));
            }

            expression.Array.Visit(this);

            MachineObjectReference machineObjectReference = null;
            // The container reference comes from the object literal's value or, for a plain
            // identifier, from the array's declaration. Any other form leaves it null and fails
            // below.
            if (expression.Array is ObjectLiteralExpression)
            {
                machineObjectReference = (MachineObjectReference)((ObjectLiteralExpression)expression.Array).Value;
            }
            else if (expression.Array is Identifier)
            {
                machineObjectReference = (MachineObjectReference)expression.ArrayDeclaration.Value;
            }

            if (machineObjectReference == null)
            {
                   throw new PalOperationFailedException(string.Format("MachineObjectReference not set: '{0}'", expression.Array.String));
            }

            var machineObjectDescription = Environment.MachineAccess.GetMachineObjectDescription(machineObjectReference.DescriptionName);
            
            // Indexing is allowed only when the description lists at least one of the three
            // factory or composite capabilities.
            if (!machineObjectDescription.Capabilities.Contains("IVolatileVialFactory") &&
                !machineObjectDescription.Capabilities.Contains("IVolatileObjectFactory") && 
                !machineObjectDescription.Capabilities.Contains("IIndexableComposite"))
            {
                throw new PalOperationFailedException(Environment.ErrorLogger.AddNotAnIndexableType(expression.Bounds, expression.DataType));
            }

            // Volatile factories hand the index to the registration hook, which leaves Value
            // untouched in this class.
            if (machineObjectDescription.HasCapability(Capability.IVolatileVialFactory) ||
                machineObjectDescription.HasCapability(Capability.IVolatileObjectFactory))
            {
                DoRegisterVolatileObject(expression, currentIndex, machineObjectReference);
            }
            else
            {
                // We have iterable containers with children for example IVialCarousel.
                if (machineObjectDescription.HasCapability(Capability.IIndexableComposite))
                {
                    // Indexable composites select the child at the one-based index, so index 1
                    // gives the first child. An index past the last child makes ElementAt throw.
                    expression.Value = expression.ValidVolatileVialParent.Children.ElementAt(currentIndex - 1);
                }
            }
            return null;
        }

        /// <summary>
        /// Shall execute the registration process of the appropriate volatile object.
        /// </summary>
        /// <param name="expression">Holds the expression to get the machine object reference.</param>
        /// <param name="currentIndex">Holds the current selected index.</param>
        /// <param name="arrayMachineObjectReference">Holds the machine object reference of the volatile container which contains volatile objects.</param>
        protected virtual void DoRegisterVolatileObject(ArrayElementExpression expression, int currentIndex, MachineObjectReference arrayMachineObjectReference)
        {
            
        }

        /// <summary>
        /// Visit FunctionCallExpression.
        /// </summary>
        /// <param name="expression">Holds the function call expression.</param>
        /// <param name="argument">any.</param>
        /// <returns>Nothing.</returns>
        public object VisitFunctionCall(FunctionCallExpression expression, object argument)
        {
            // The call runs first; its value is then read according to the call kind.
            expression.Call.Visit(this);
            // Activity and built-in calls leave their result in call.ReturnValue.
            if ((expression.Call.Type & CallType.Activity) == CallType.Activity)
            {
                expression.Value = expression.Call.ReturnValue;
                return null;
            }
            if ((expression.Call.Type & CallType.BuiltIn) == CallType.BuiltIn)
            {
                expression.Value = expression.Call.ReturnValue;
                return null;
            }
            // Procedures yield the value of the last statement in their body, cast to
            // ReturnStatement, as evaluated by VisitReturnStatement during the call.
            if ((expression.Call.Type & CallType.Procedure) == CallType.Procedure)
            {
                expression.Value =
                    ((ReturnStatement)expression.Call.ProcedureDeclaration.StatementBody.Statements.List.Last()).
                        Expression.Value;
                return null;
            }
            // A call with none of the Activity, BuiltIn or Procedure flags cannot yield a value.
            throw new PalOperationFailedException("Call type unsupported");
        }

        /// <summary>
        /// Visit SchedulerDirectiveLiteralExpression.
        /// </summary>
        /// <param name="expression">Holds the expression.</param>
        /// <param name="argument">any</param>
        /// <returns>Nothing.</returns>
        public object VisitSchedulerDirectiveLiteralExpression(SchedulerDirectiveLiteralExpression expression, object argument)
        {
            // The scheduling instruction returned by the hook is discarded.
            DoVisitSchedulerDirectiveExpression(expression);
            return null;
        }

        /// <summary>
        /// Visit EqualityExpression.
        /// </summary>
        /// <param name="expression">Holds the equality expression.</param>
        /// <param name="argument">Nothing.</param>
        /// <returns>Will not return.</returns>
        public object VisitEqualityExpression(BinaryExpression expression, object argument)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Visit Identifier.
        /// 
        /// Returns the name of the identifier.
        /// </summary>
        /// <param name="literal">Identifier.</param>
        /// <param name="argument">any.</param>
        /// <returns>Name of the identifier.</returns>
        public object VisitIdentifier(Identifier literal, object argument)
        {
            // An identifier evaluates to its own name string; nothing is looked up.
            return literal.String;
        }

        /// <summary>
        /// Visit EnumerationLiteral.
        /// </summary>
        /// <param name="literal">Holds the enumeration literal.</param>
        /// <param name="argument">any.</param>
        /// <returns>Name of the identifier.</returns>
        public object VisitEnumerationLiteral(EnumerationLiteral literal, object argument)
        {
            return literal.String;
        }

        /// <summary>
        /// Visit PhysicalUnitLiteral.
        /// </summary>
        /// <param name="literal">Holds the physical unit literal.</param>
        /// <param name="argument">any.</param>
        /// <returns>Nothing.</returns>
        public object VisitPhysicalUnitLiteral(PhysicalUnit literal, object argument)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Visit PhysicalUnit.
        /// </summary>
        /// <param name="literal">Holds the physical unit.</param>
        /// <param name="argument">any.</param>
        /// <returns>Nothing.</returns>
        public object VisitPhysicalUnit(PhysicalUnit literal, object argument)
        {
            throw new NotSupportedException();
        }

        #endregion

        /// <summary>
        /// Visit TypeDenoter.
        /// </summary>
        /// <param name="type">Type denoter.</param>
        /// <param name="argument">Nothing.</param>
        /// <returns>Will not return.</returns>
        public object VisitTypeDenoter(TypeDenoter type, object argument)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Interprets an Invoke call.
        /// </summary>
        /// <param name="call">The call to interpret.</param>
        /// <param name="statement">The statements</param>
        private void VisitInvoke(Call call, object statement)
        {
            DoVisitInvoke(call, statement);
        }

        /// <summary>
        /// Gets a value from the INT parameter in the current workspace (identified by name).
        /// </summary>
        /// <param name="call">The script call to use.</param>
        /// <param name="parameterName">The name of the parameter.</param>
        /// <returns>The value of the integer parameter.</returns>
        protected int GetIntegerFromParameter(Call call, string parameterName)
        {
            // A null call or an empty parameter name is rejected as an argument error.
            if (call == null)
            {
                throw new ArgumentNullException("call");
            }

            if (string.IsNullOrEmpty(parameterName))
            {
                throw new ArgumentNullException("parameterName");
            }

            // Parameter names are matched case-insensitively with the invariant culture, unlike
            // the exact matches in GetValueOfTimeParameter and GetMachineObjectFromArgument. The
            // expression is not evaluated here, so its Value must already be set.
            Argument argument =
                call.Arguments.List.FirstOrDefault(
                    p => StringComparer.InvariantCultureIgnoreCase.Equals(p.ParameterName.String, parameterName));

            if (argument == null || argument.ArgumentExpression.Value == null)
            {
                throw new PalOperationFailedException(string.Format(CultureInfo.InvariantCulture,
                                                                    "Can't evaluate value of parameter '{0}'",
                                                                    parameterName));
            }
            // The value must be a boxed int, or the cast throws InvalidCastException.
            return (int)argument.ArgumentExpression.Value;
        }

        /// <summary>
        /// Gets value of time parameter in SI unit seconds.
        /// </summary>
        /// <param name="call">The script call to use.</param>
        /// <param name="parameterName">The parameter name.</param>
        /// <returns>Time value in seconds.</returns>
        protected double GetValueOfTimeParameter(Call call, string parameterName)
        {
            // The parameter name must match exactly, including case.
            Argument argument = call.Arguments.List.FirstOrDefault(p => p.ParameterName.String == parameterName);
            if (argument == null)
            {
                throw new PalInvalidOperationException(string.Format(CultureInfo.InvariantCulture, "{0} does not have a parameter of name {1}",call.Identifier.String, parameterName));
            }
            // We are in the case that IntegerValue is set and the default unit is sec so we need no conversion. 
            if (argument.ArgumentExpression is IntegerLiteralExpression)
            {
                // Literals are read without visiting them. Integer literals are widened to double
                // and taken as seconds without conversion.
                return (double) OperationTypeChecker.ToSuperSetValue(typeof(double), argument.ArgumentExpression.Value);
            }
            // Float literals are likewise taken as seconds as they stand.
            if (argument.ArgumentExpression is FloatLiteralExpression)
            {
                return (double) argument.ArgumentExpression.Value;
            }
            // We have quantity so we need to determine the SI value.
            if (argument.ArgumentExpression is QuantityLiteralExpression)
            {
               // Quantity literals contribute their ValueSI.
               return ((Quantity) argument.ArgumentExpression.Value).ValueSI;
            }

            //Visit Expression
            argument.ArgumentExpression.Visit(this, true);

            // Other expressions are visited with true as the argument, and their value is widened
            // toward double. A quantity result yields its SI value; any other result must be a
            // double after widening, or the cast throws.
            object valueOfExpression = OperationTypeChecker.ToSuperSetValue(typeof(double), argument.ArgumentExpression.Value);
            if(valueOfExpression is Quantity)
            {
                return ((Quantity)valueOfExpression).ValueSI;
            }
            return (double) valueOfExpression;
        }

        /// <summary>
        /// Try to get machine object from argument with the given name.
        /// </summary>
        /// <param name="call">Current call of activity.</param>
        /// <param name="argumentName">Holds the name of the argument in the call to get the machine object reference.</param>
        /// <param name="capability">Holds the machine object capability.</param>
        /// <returns>Retrieved machine object data.</returns>
        protected IMachineObjectData GetMachineObjectFromArgument(Call call, string argumentName, string capability)
        {
            // Every argument expression is evaluated, not only the requested one, so each Value is
            // current before the lookup.
            foreach (var singleArgument in call.Arguments.List)
            {
                singleArgument.ArgumentExpression.Visit(this);
            }

            // The argument is found by exact parameter name. An unknown name fails with
            // PalOperationFailedException.
            var argument = call.Arguments.List.FirstOrDefault(p => p.ParameterName.String == argumentName);

            if (argument == null)
            {
                throw new PalOperationFailedException(string.Format(CultureInfo.InvariantCulture, "Unknown argument '{0}'.", argumentName));
            }

            // A null value and a non-reference value are rejected separately, so the message tells
            // which case occurred.
            if (argument.ArgumentExpression.Value == null)
            {
                throw new PalOperationFailedException(string.Format(CultureInfo.InvariantCulture,
                    "Argument '{0}' of call '{1}' has no value assigned (forbidden none reference).",
                    argument.ParameterName.String, call.Identifier.String));
            }
            var machineObjectReferenceFromArgument = argument.ArgumentExpression.Value as MachineObjectReference;
            if (machineObjectReferenceFromArgument == null)
            {
                throw new PalOperationFailedException(string.Format(CultureInfo.InvariantCulture,
                    "Argument '{0}' of call '{1}' is not of type MachineObjectReference.", argument.ParameterName.String,
                    call.Identifier.String));
            }
            // The reference must resolve to a known machine object, otherwise the call fails with
            // the object's name.
            var machineObjectData = Environment.MachineAccess.GetMachineObject(
                machineObjectReferenceFromArgument);
            if (machineObjectData == null)
            {
                throw new PalOperationFailedException(string.Format(CultureInfo.InvariantCulture, "Machine Object '{0}' unknown.",
                    machineObjectReferenceFromArgument.ObjectName));
            }
            // A null capability skips the check; otherwise the object's description must have that
            // capability.
            if (capability != null && !machineObjectData.MachineObjectDescription.HasCapability(capability))
            {
                throw new PalOperationFailedException(string.Format(CultureInfo.InvariantCulture,
                    "Machine Object '{0}' does not support capability '{1}.", machineObjectData.Name, capability));
            }
            return machineObjectData;
        }
    }
}
