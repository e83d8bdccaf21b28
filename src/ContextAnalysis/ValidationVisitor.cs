/*
 * Walks a parsed script tree once as its visitor, resolving names against a SymbolTable of nested
 * scopes, computing each expression's data type through OperationTypeChecker and folding constant
 * operands with OperationExecutor. Every problem goes to the environment's ErrorLogger, and the
 * walk continues after it, with Data.Error standing in so that follow-up messages are suppressed.
 * Each section's procedures are declared, and their headings checked, before any body is visited,
 * so calls in either direction resolve. The state of the routine being checked is saved and
 * restored around each procedure. The symbol table, type aliases, assigned set, recorded procedure
 * calls and overlap counters last for the whole visit. Complete must be called after the tree has
 * been visited, because it reads the calls and allocations gathered on the way.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Telbezo.Palplus.Base;
using Telbezo.Palplus.Base.Mathematics;
using Telbezo.Palplus.Base.ParameterFramework;
using Telbezo.Palplus.Base.Units;
using Telbezo.Palplus.PalPlusApi;
using Telbezo.Palplus.SampleLibrary.AbstractSyntaxTree;
using Telbezo.Palplus.SampleLibrary.AbstractSyntaxTree.Helper;
using Telbezo.Palplus.SampleLibrary.Implementation;
using Telbezo.Palplus.SampleLibrary.Visitors;
using Range = Telbezo.Palplus.SampleLibrary.AbstractSyntaxTree.Range;
using Type = Telbezo.Palplus.SampleLibrary.AbstractSyntaxTree.Type;

namespace Telbezo.Palplus.SampleLibrary.ContextAnalysis
{
    /// <summary>
    /// Checks a parsed script and decorates its tree for the runners: every identifier gets its
    /// declaration, every declaration its description and qualified name, every call its type
    /// (activity, procedure, function or built-in) and every argument its parameter, every
    /// expression its data type; constant expressions get their value. Each mistake is reported
    /// to the environment's error logger at the bounds of its node. Activities and machine objects
    /// are looked up through the environment's machine access; without one, an activity call is an
    /// unknown activity and an object literal only a warning.
    /// </summary>
    public class ValidationVisitor : IVisitor
    {
        /// <summary>
        /// Type names of the language itself; ResolveType and TypeName accept these, quantity type
        /// names and machine object type names as data types.
        /// </summary>
        private static readonly string[] ValueTypes = { Data.Boolean, Data.Integer, Data.Float, Data.String, Data.Vector };

        /// <summary>
        /// Names handled by CheckBuiltIn even without overlap information. Invoke is caught by name
        /// before this list is consulted. WaitForCdsReady has no case of its own in CheckBuiltIn,
        /// so it reaches the default binding with no parameters: any positional argument is
        /// reported as needing a name, and any named one as no such parameter.
        /// </summary>
        private static readonly string[] BuiltIns = { "SetStatus", "WaitForCdsReady", "ChangeLiquid", "Invoke", "CompareStr" };

        /// <summary>
        /// A raise statement is accepted only with one of these identifiers; any other is reported
        /// as an unresolved symbol.
        /// </summary>
        private static readonly string[] RaisableExceptions = { "PalInvalidOperationException", "PalOperationFailedException", "PalActivityRuntimeError" };

        /// <summary>
        /// Capability names that make a machine object type indexable in
        /// VisitArrayElementExpression; a known description listing none of them is reported as not
        /// indexable.
        /// </summary>
        private static readonly string[] IndexableCapabilities = { "IVolatileVialFactory", "IVolatileObjectFactory", "IIndexableComposite" };

        /// <summary>The data type of a machine object whose description is not known here.</summary>
        private static readonly string ObjectType = Type.GetScriptObjectTypeDenoter(typeof(MachineObjectReference).Name);

        /// <summary>
        /// One scope is opened per script, module, cycle, procedure, and per heading check in
        /// DeclareProcedures. Declarations go to the innermost scope and lookups search outwards.
        /// </summary>
        private readonly SymbolTable symbols = new SymbolTable();
        /// <summary>
        /// Maps a type denoter that names a declared type to that declaration's own denoter, so
        /// that RangeOf, SetOf and formal parameters can take the declared type's range and set
        /// when the use site gives none.
        /// </summary>
        private readonly Dictionary<TypeDenoter, TypeDenoter> aliases = new Dictionary<TypeDenoter, TypeDenoter>();
        /// <summary>
        /// Declarations known to hold a value: initialized variables, every formal parameter, and
        /// every assignment target once its assignment has been visited. It is filled in visiting
        /// order for the whole script, and CheckAssigned consults it only for declarations in
        /// locals.
        /// </summary>
        private readonly HashSet<StorageLocationDeclaration> assigned = new HashSet<StorageLocationDeclaration>();
        /// <summary>
        /// Each call to a procedure or function, paired with the procedure it appears in; the key
        /// is null for calls from a main body, cycle or single-call script. Complete and Reaches
        /// walk these pairs to find recursion.
        /// </summary>
        private readonly List<KeyValuePair<ProcedureDeclaration, Call>> procedureCalls = new List<KeyValuePair<ProcedureDeclaration, Call>>();
        /// <summary>
        /// Every Allocate call in visiting order. It is compared only by count with releases, and
        /// its last entry gives the position of the missing-release error.
        /// </summary>
        private readonly List<Call> allocations = new List<Call>();
        /// <summary>
        /// Incremented by every Release call that CheckRelease sees, whether or not it was
        /// reported.
        /// </summary>
        private int releases;
        /// <summary>
        /// Set by the first SetBusy of the whole visit; every later SetBusy is reported as one too
        /// many.
        /// </summary>
        private bool setBusyFound;
        /// <summary>
        /// The program's own name, recorded first in VisitProgram, so a call to it is reported as
        /// not callable rather than looked up as an activity.
        /// </summary>
        private string programName;

        // The routine being checked: its procedure (null for the main body), the prefix of its
        // qualified names, its return type (null when it returns nothing), its body, whether a
        // returns found, and its variables without initializer.
        private ProcedureDeclaration procedure;
        /// <summary>
        /// Prepended to each declared name to form its QualifiedName. VisitModule sets it to the
        /// module name and a dot, and each procedure appends its own name and a dot. For module M,
        /// procedure P and variable x, the result is "M.P.x".
        /// </summary>
        private string prefix = string.Empty;
        /// <summary>
        /// Null means the routine returns nothing, so VisitReturnStatement rejects any return and
        /// CheckReturn does nothing.
        /// </summary>
        private string returnType;
        /// <summary>
        /// The statement body whose last statement CheckReturn inspects.
        /// </summary>
        private StatementBody body;
        /// <summary>
        /// Every return statement visited in the current routine, nested ones included, so that
        /// CheckReturn can report extra ones.
        /// </summary>
        private List<ReturnStatement> returns = new List<ReturnStatement>();
        /// <summary>
        /// Variables of the current routine declared without initializer. Each procedure gets a
        /// fresh set, so an outer routine's uninitialized variables are not checked inside it.
        /// </summary>
        private HashSet<StorageLocationDeclaration> locals = new HashSet<StorageLocationDeclaration>();

        /// <summary>
        /// Only the environment is stored; the error logger and machine access are read from it on
        /// each use.
        /// </summary>
        public ValidationVisitor(VisitorEnvironment environment)
        {
            Environment = environment;
        }

        public VisitorEnvironment Environment { get; private set; }

        /// <summary>
        /// The logger every check reports to, always at the source bounds of the offending node.
        /// </summary>
        private ErrorLogger Errors
        {
            get { return Environment.ErrorLogger; }
        }

        /// <summary>
        /// May be null. The checks that use it then accept unknown type names and object members,
        /// turn object literals into warnings, and report each activity call as unknown.
        /// </summary>
        private IMachineLayerAccess Machine
        {
            get { return Environment.MachineAccess; }
        }

        /// <summary>The checks over the whole script: recursion and unreleased allocations.</summary>
        public void Complete()
        {
            // For each call made inside a procedure, asks whether the callee leads back to the
            // caller through recorded calls. With A calling B and B calling A there are pairs (A,
            // call B) and (B, call A). Reaches(B, A) follows B's call to A and returns true, so
            // the call to B is reported, and likewise the call to A. A direct self-call matches at
            // once.
            foreach (var call in procedureCalls)
            {
                // Calls from the main body have a null key and are skipped. Each check gets a
                // fresh seen set, so one search does not limit the next.
                if (call.Key != null && Reaches(call.Value.ProcedureDeclaration, call.Key, new HashSet<ProcedureDeclaration>()))
                {
                    Errors.AddRecursionNotAllowedError(call.Value.Bounds);
                }
            }
            // Only counts are compared: three Allocate calls and two Release calls give one error,
            // placed at the last Allocate visited.
            if (allocations.Count > releases)
            {
                Errors.AddOverlapMissingReleaseCall(allocations.Last().Bounds);
            }
        }

        #region Scripts and declarations

        /// <summary>
        /// Records the program name before anything is visited, so that calls inside the body can
        /// recognise it.
        /// </summary>
        public object VisitProgram(Program program, object argument)
        {
            programName = program.Name.String;
            CheckPascalCase(program.Name);
            symbols.Open();
            // The return type is resolved once, before the declaration section, and CheckReturn
            // later compares against it.
            returnType = program.TypeDenoter == null ? null : ResolveType(program.TypeDenoter);
            // Set before the statements are visited, so that CheckReturn reads the program's own
            // statement list and not one left by a procedure.
            body = program.StatementBody;
            VisitOptional(program.DeclarationSection);
            program.StatementBody.Visit(this);
            // Runs after the statements, once every return of the body has been collected.
            CheckReturn(program.Name.Bounds);
            symbols.Close();
            return null;
        }

        /// <summary>
        /// A module has only procedures. Its name becomes the prefix of every qualified name
        /// declared inside it.
        /// </summary>
        public object VisitModule(Module module, object argument)
        {
            symbols.Open();
            prefix = module.Name.String + ".";
            // Declaring all procedures and checking their headings first lets a procedure call one
            // declared later in the module.
            DeclareProcedures(module.ProcedureDeclarationList.List);
            module.ProcedureDeclarationList.Visit(this);
            symbols.Close();
            return null;
        }

        /// <summary>
        /// A cycle gets its own scope, closed after its body, so its names are not visible to what
        /// follows.
        /// </summary>
        public object VisitScriptCycle(ScriptCycle cycle, object argument)
        {
            CheckPascalCase(cycle.Name);
            symbols.Open();
            cycle.CycleBody.Visit(this);
            symbols.Close();
            return null;
        }

        /// <summary>
        /// Only the body is replaced. The return type stays as it was, and CheckReturn is not
        /// called for a cycle.
        /// </summary>
        public object VisitCycleBody(CycleBody cycleBody, object argument)
        {
            body = cycleBody.StatementBody;
            VisitOptional(cycleBody.DeclarationSection);
            cycleBody.StatementBody.Visit(this);
            return null;
        }

        /// <summary>
        /// Samples and methods are checked alike, by VisitSingleCallScript.
        /// </summary>
        public object VisitScriptSample(ScriptSample sample, object argument)
        {
            return VisitSingleCallScript(sample.Name, sample.VariableStructure, sample.Body);
        }

        public object VisitScriptMethod(ScriptMethod method, object argument)
        {
            return VisitSingleCallScript(method.Name, method.VariableStructure, method.Body);
        }

        public object VisitVariableStructure(VariableStructure variableStructure, object argument)
        {
            variableStructure.VariableDeclarationGroups.Visit(this);
            return null;
        }

        /// <summary>The called script is another script, so only the arguments are checked here.</summary>
        public object VisitSingleCallStatementBody(SingleCallStatementBody singleCallBody, object argument)
        {
            // The arguments only get their data types and values; no parameter list is bound to
            // them here.
            VisitArguments(singleCallBody.Call);
            return null;
        }

        /// <summary>
        /// The sections are visited in this order, so each can use names from the ones before.
        /// Procedures come last, so their bodies see every constant, type and variable of the
        /// enclosing routine through the outer scopes.
        /// </summary>
        public object VisitDeclarationSection(DeclarationSection declaration, object argument)
        {
            VisitOptional(declaration.ConstantDeclarationSection);
            VisitOptional(declaration.TypeDeclarations);
            VisitOptional(declaration.VariableDeclarationSection);
            VisitOptional(declaration.SchedulerDeclarationSection);
            VisitOptional(declaration.ProcedureDeclarationSection);
            return null;
        }

        public object VisitConstantDeclarationSection(ConstantDeclarationSection declaration, object argument)
        {
            declaration.ConstantDeclarations.Visit(this);
            return null;
        }

        /// <summary>
        /// The declared type, if any, is resolved before the initializer is visited, and the
        /// initializer's own type is used when there is none. For example, a constant with
        /// initializer 3 and no type becomes Integer with value 3; declared Float, it stores 3.0
        /// through CheckInitializer.
        /// </summary>
        public object VisitConstantDeclaration(ConstantDeclaration declaration, object argument)
        {
            string type = declaration.TypeDenoter == null ? null : ResolveType(declaration.TypeDenoter);
            declaration.Initializer.Visit(this);
            type = type ?? declaration.Initializer.DataType;
            // Object and none constants are rejected, and no value is stored for them.
            if (Type.IsObjectType(type) || type == Data.None)
            {
                Errors.AddIllegalDataTypeForConstant(declaration.Bounds);
            }
            else
            {
                declaration.Value = CheckInitializer(declaration.Initializer, type, declaration.TypeDenoter);
            }
            // The constant is declared even after an error, so that later uses resolve instead of
            // producing unresolved-symbol errors; its Value then stays null and nothing is folded
            // from it.
            Declare(declaration, type, false);
            return null;
        }

        public object VisitTypeDeclaration(TypeDeclaration declaration, object argument)
        {
            // The denoter is resolved, with its range and set checked, before the name is
            // declared. The alias lookup in ResolveType later reads the DataType set here.
            ResolveType(declaration.TypeDenoter);
            CheckPascalCase(declaration.Name);
            // Type names share the scopes of variables and procedures, so reusing any name in the
            // same scope is reported.
            if (!symbols.Declare(declaration.Name.String, declaration))
            {
                Errors.AddAlreadyDeclaredError(declaration.Name.Bounds, declaration.Name.String);
            }
            return null;
        }

        /// <summary>
        /// Returns the resolved data type name, or Error.
        /// </summary>
        public object VisitTypeDenoter(TypeDenoter type, object argument)
        {
            return ResolveType(type);
        }

        public object VisitVariableDeclarationSection(VariableDeclarationSection declaration, object argument)
        {
            declaration.VariableDeclarationGroups.Visit(this);
            return null;
        }

        /// <summary>
        /// One type and at most one initializer serve several names. The initializer is visited and
        /// checked once, and its value is copied to every variable of the group.
        /// </summary>
        public object VisitVariableDeclarationGroup(VariableDeclarationGroup declaration, object argument)
        {
            string type = ResolveType(declaration.TypeDenoter);
            object value = null;
            if (declaration.OptionalInitializer != null)
            {
                declaration.OptionalInitializer.Visit(this);
                value = CheckInitializer(declaration.OptionalInitializer, type, declaration.TypeDenoter);
            }
            // Each variable gets its description and qualified name through Declare. An
            // initialized variable counts as assigned; any other goes into locals, so reading it
            // before an assignment is reported.
            foreach (VariableDeclaration variable in declaration.VariableDeclarations.List)
            {
                variable.Value = value;
                CheckCamelCase(variable.Name);
                Declare(variable, type, false);
                (declaration.OptionalInitializer != null ? assigned : locals).Add(variable);
            }
            return null;
        }

        public object VisitVariableDeclaration(VariableDeclaration declaration, object argument)
        {
            // Checked with its group.
            return null;
        }

        public object VisitDeclaration(VariableDeclaration declaration, object argument)
        {
            return null;
        }

        public object VisitSchedulerDeclarationSection(SchedulerDeclarationSection declaration, object argument)
        {
            declaration.SchedulerDeclarations.Visit(this);
            return null;
        }

        /// <summary>
        /// A supported directive with a constant boolean, or bound to a boolean variable or
        /// parameter, goes to the environment's scheduler declarations.
        /// </summary>
        public object VisitSchedulerDeclaration(SchedulerDirectiveDeclaration directiveDeclaration, object argument)
        {
            // The checks run in order and only the first that fails is reported. A directive whose
            // expression already has type Error gets no further message.
            string name = directiveDeclaration.Name.String;
            Expression expression = directiveDeclaration.Expression;
            expression.Visit(this);
            var variable = expression as VariableExpression;
            // For a variable expression the declaration node itself becomes the value, because
            // VisitVariableExpression gives such expressions no constant value.
            object value = variable != null ? variable.Declaration : expression.Value;
            if (expression.DataType == Data.Error)
            {
                return null;
            }
            if (expression.DataType != Data.Boolean)
            {
                Errors.AddIncompatibleTypesError(expression.Bounds, Data.Boolean, expression.DataType);
            }
            else if (value == null)
            {
                Errors.AddConstantValueExpectedError(expression.Bounds);
            }
            else if (!SchedulerDeclarations.SupportedSchedulerDirectives.ContainsKey(name))
            {
                Errors.AddSchedulerDeclarationNotSupportedWarning(directiveDeclaration.Name.Bounds, name);
            }
            else if (Environment.SchedulerDeclarations.IsDefined(name))
            {
                Errors.AddSchedulerDeclarationAlreadyDefinedWarning(directiveDeclaration.Name.Bounds, name);
            }
            else
            {
                Environment.SchedulerDeclarations.Add(name, value);
            }
            return null;
        }

        /// <summary>
        /// As in VisitModule, every procedure of the section is declared, and its heading checked,
        /// before any body.
        /// </summary>
        public object VisitProcedureDeclarationSection(ProcedureDeclarationSection declaration, object argument)
        {
            DeclareProcedures(declaration.ProcedureDeclarations.List);
            declaration.ProcedureDeclarations.Visit(this);
            return null;
        }

        /// <summary>
        /// Saves every field of the current routine. A procedure declared inside another's
        /// declaration section would otherwise overwrite them, and the outer routine's CheckReturn
        /// would see the wrong body, returns and return type.
        /// </summary>
        public object VisitProcedureDeclaration(ProcedureDeclaration declaration, object argument)
        {
            ProcedureDeclaration outerProcedure = procedure;
            string outerPrefix = prefix;
            string outerReturnType = returnType;
            StatementBody outerBody = body;
            List<ReturnStatement> outerReturns = returns;
            HashSet<StorageLocationDeclaration> outerLocals = locals;

            procedure = declaration;
            // Qualified names accumulate: a procedure Inner inside Outer of module M gives the
            // prefix "M.Outer.Inner.".
            prefix = prefix + declaration.Heading.Name.String + ".";
            // The return type is read from OptionalReturnType.DataType, which VisitHeading filled
            // when DeclareProcedures ran. The section must therefore be declared before its
            // procedures are visited.
            returnType = declaration.Heading.IsFunction ? declaration.Heading.OptionalReturnType.DataType : null;
            body = declaration.StatementBody;
            returns = new List<ReturnStatement>();
            // A fresh set, so only this routine's uninitialized variables are checked for use
            // before assignment.
            locals = new HashSet<StorageLocationDeclaration>();
            symbols.Open();
            // The parameters were given their descriptions and qualified names while the heading
            // was checked, in a scope DeclareProcedures has since closed. They are declared again
            // here in the body's scope, keeping those descriptions.
            foreach (FormalParameterDeclaration parameter in declaration.Heading.FormalParameterSection.FormalParameters.List)
            {
                if (!symbols.Declare(parameter.Name.String, parameter))
                {
                    Errors.AddAlreadyDeclaredError(parameter.Name.Bounds, parameter.Name.String);
                }
            }
            VisitOptional(declaration.DeclarationSection);
            declaration.StatementBody.Visit(this);
            // Runs after the body, so every return of this procedure has been collected.
            CheckReturn(declaration.Heading.Name.Bounds);
            symbols.Close();

            // Restores the enclosing routine, so the rest of its body and its CheckReturn work on
            // its own state.
            procedure = outerProcedure;
            prefix = outerPrefix;
            returnType = outerReturnType;
            body = outerBody;
            returns = outerReturns;
            locals = outerLocals;
            return null;
        }

        /// <summary>The return type and the parameters; the procedure's prefix is set by the caller.</summary>
        public object VisitHeading(Heading heading, object argument)
        {
            if (heading.IsFunction)
            {
                // Resolves the return type into OptionalReturnType.DataType, where
                // VisitProcedureDeclaration and ResolveCall read it.
                ResolveType(heading.OptionalReturnType);
            }
            heading.FormalParameterSection.Visit(this);
            return null;
        }

        public object VisitFormalParameterSection(FormalParameterSection parameterSection, object argument)
        {
            parameterSection.FormalParameters.Visit(this);
            return null;
        }

        public object VisitFormalParameterDeclaration(FormalParameterDeclaration declaration, object argument)
        {
            // For a parameter whose type names a declared type, that type's range and set apply
            // unless the parameter gives its own. The parameter keeps them for CheckDefault,
            // argument checks and RangeOf.
            string type = ResolveType(declaration.TypeDenoter);
            TypeDenoter alias;
            if (aliases.TryGetValue(declaration.TypeDenoter, out alias))
            {
                declaration.OptionalRange = declaration.OptionalRange ?? alias.OptionalRange;
                declaration.OptionalSet = declaration.OptionalSet ?? alias.OptionalSet;
            }
            CheckCamelCase(declaration.Name);
            Expression initializer = declaration.OptionalInitializer;
            if (initializer != null)
            {
                initializer.Visit(this);
                // An object parameter may only default to none.
                if (Type.IsObjectType(type) && initializer.DataType != Data.None)
                {
                    Errors.AddDefaultValueError(initializer.Bounds, type);
                }
                else if (initializer.DataType != Data.Enumeration || ResolveEnumeration(initializer, declaration.OptionalSet))
                {
                    // No type denoter is passed, so CheckInitializer checks only type and
                    // constancy, and CheckDefault then applies the parameter's own range and set.
                    // The converted value, such as 3.0 for an Integer default of a Float
                    // parameter, is written back into the initializer.
                    initializer.Value = CheckInitializer(initializer, type, null);
                    CheckDefault(declaration, initializer);
                }
            }
            Declare(declaration, type, declaration.IsMandatory);
            // Parameters always count as assigned, since the caller or the default provides them.
            assigned.Add(declaration);
            return null;
        }

        public object VisitRange(Range range, object argument)
        {
            // Only the bounds are visited here; CheckRange judges them against the base type.
            range.LowExpression.Visit(this);
            range.HighExpression.Visit(this);
            return null;
        }

        public object VisitSet(Set set, object argument)
        {
            set.Elements.Visit(this);
            return null;
        }

        public object VisitSetElement(SetElement element, object argument)
        {
            element.Expression.Visit(this);
            return null;
        }

        #endregion

        #region Statements

        /// <summary>
        /// Visits the elements in source order, which the assignment tracking and the overlap
        /// counters depend on.
        /// </summary>
        public object VisitListNode<TElement>(ListNode<TElement> list, object argument) where TElement : Node
        {
            foreach (TElement node in list.List)
            {
                node.Visit(this);
            }
            return null;
        }

        public object VisitStatementBody(StatementBody statementBody, object argument)
        {
            statementBody.Statements.Visit(this);
            return null;
        }

        public object VisitCall(Call call, object statement)
        {
            // A call used as a statement; ResolveCall warns when a function's result is discarded.
            ResolveCall(call, true);
            return null;
        }

        public object VisitAssignement(Assignment assignment, object argument)
        {
            // The expression is visited before the target is marked assigned. In x := x + 1, a
            // read of an uninitialized local x is therefore still reported.
            assignment.Expression.Visit(this);
            var declaration = (StorageLocationDeclaration)assignment.Variable.Visit(this);
            if (declaration == null)
            {
                // The target did not resolve, and VisitVariable has already reported it.
                return null;
            }
            string target = TypeOf(declaration);
            if (!IsAssignable(target, assignment.Expression.DataType))
            {
                Errors.AddIncompatibleTypesError(assignment.Expression.Bounds, target, assignment.Expression.DataType);
            }
            else if (assignment.Expression.Value != null && assignment.Expression.DataType != Data.Error)
            {
                Range range = RangeOf(declaration);
                Set set = SetOf(declaration);
                if (range != null && IsUsable(range) && !range.IsInRange(assignment.Expression.Value))
                {
                    Errors.AddOverflowError(assignment.Expression.Bounds, assignment.Expression.ValueToString(), range.LowExpression.ValueToString(), range.HighExpression.ValueToString());
                }
                // Set membership is not checked for object types.
                if (set != null && !Type.IsObjectType(target) && set.FindAll(assignment.Expression).Count == 0)
                {
                    Errors.AddValueNotInSetError(assignment.Expression.Bounds, assignment.Expression.ValueToString(), SetText(set));
                }
            }
            // The target counts as assigned even when its type check failed, so later reads raise
            // no second error.
            assigned.Add(declaration);
            return null;
        }

        /// <summary>Resolves an assignment target; returns its declaration, or null when there is none to assign.</summary>
        public object VisitVariable(Variable variable, object argument)
        {
            string name = variable.Name.String;
            Node node = symbols.Lookup(name);
            if (node == null)
            {
                Errors.AddCannotResolveSymbolError(variable.Bounds, name);
                return null;
            }
            if (!(node is VariableDeclaration) && !(node is FormalParameterDeclaration))
            {
                Errors.AddCannotBeUsedAsAnAssignmentTargetError(variable.Bounds, name);
                return null;
            }
            variable.Declaration = (StorageLocationDeclaration)node;
            return variable.Declaration;
        }

        public object VisitForStatement(ForStatement forStatement, object argument)
        {
            // Visiting the control assignment marks the loop variable as assigned.
            forStatement.Assignement.Visit(this);
            forStatement.HighExpression.Visit(this);
            if (forStatement.Assignement.Variable.Declaration != null)
            {
                // Skipped when the variable did not resolve, since that was already reported.
                ExpectType(forStatement.Assignement.Variable.Bounds, TypeOf(forStatement.Assignement.Variable.Declaration), Data.Integer);
            }
            ExpectType(forStatement.Assignement.Expression.Bounds, forStatement.Assignement.Expression.DataType, Data.Integer);
            ExpectType(forStatement.HighExpression.Bounds, forStatement.HighExpression.DataType, Data.Integer);
            int step = 1;
            Expression stepExpression = forStatement.OptionalStepExpression;
            if (stepExpression != null)
            {
                stepExpression.Visit(this);
                step = stepExpression.Value is int ? (int)stepExpression.Value : 0;
                if (ExpectType(stepExpression.Bounds, stepExpression.DataType, Data.Integer) && step == 0)
                {
                    Errors.AddForLoopStepValueZeroError(stepExpression.Bounds);
                }
            }
            object start = forStatement.Assignement.Expression.Value;
            object end = forStatement.HighExpression.Value;
            // Warns when a constant range cannot run. From 5 to 1 with step 1 gives 5 > 1, a
            // warning; from 1 to 5 with step -1 gives 1 < 5, a warning. A zero step is left out
            // here, having its own error.
            if (step != 0 && start is int && end is int && (step > 0 ? (int)start > (int)end : (int)start < (int)end))
            {
                Errors.AddForLoopNonExecutionWarning(forStatement.Bounds, (int)start, (int)end, step);
            }
            forStatement.Statements.Visit(this);
            return null;
        }

        public object VisitIfStatement(IfStatement ifStatement, object argument)
        {
            ifStatement.GuardExpression.Visit(this);
            // The guard must be Boolean; a guard of type Error passes without a second message.
            ExpectType(ifStatement.GuardExpression.Bounds, ifStatement.GuardExpression.DataType, Data.Boolean);
            ifStatement.ThenStatements.Visit(this);
            VisitOptional(ifStatement.OptionalElseStatements);
            return null;
        }

        /// <summary>
        /// Only a routine with a return type returns, and only as the last statement of its body,
        /// where the runners read the value.
        /// </summary>
        public object VisitReturnStatement(ReturnStatement returnStatement, object argument)
        {
            // The expression is visited even where returns are not allowed, so its own errors are
            // still reported.
            returnStatement.Expression.Visit(this);
            if (returnType == null)
            {
                Errors.AddReturnStatementNotAllowedError(returnStatement.Bounds);
                return null;
            }
            // Recorded before the type check, so CheckReturn sees every return of the routine.
            returns.Add(returnStatement);
            if (!IsAssignable(returnType, returnStatement.Expression.DataType))
            {
                Errors.AddIncompatibleTypesError(returnStatement.Expression.Bounds, returnType, returnStatement.Expression.DataType);
            }
            return null;
        }

        public object VisitRaiseStatement(RaiseStatement raiseStatement, object argument)
        {
            // Compared with the exact, case-sensitive identifier.
            if (!RaisableExceptions.Contains(raiseStatement.Identifier.String))
            {
                Errors.AddCannotResolveSymbolError(raiseStatement.Identifier.Bounds, raiseStatement.Identifier.String);
            }
            return null;
        }

        public object VisitEmptyStatement(EmptyStatement emptyStatement, object argument)
        {
            return null;
        }

        public object VisitBlockStatement(BlockStatement blockStatement, object argument)
        {
            // The handlers are visited after the guarded statements, so assignments made in the
            // block count as done inside the handlers.
            blockStatement.Statements.Visit(this);
            blockStatement.ExceptionHandlers.Visit(this);
            VisitOptional(blockStatement.CommonExceptionHandler);
            return null;
        }

        public object VisitExceptionHandler(ExceptionHandler handler, object argument)
        {
            handler.Statements.Visit(this);
            return null;
        }

        public object VisitArgument(Argument singleArgument, object argument)
        {
            singleArgument.ArgumentExpression.Visit(this);
            return null;
        }

        #endregion

        #region Expressions

        /// <summary>
        /// A storage declaration gives the expression its type from the description. Only constants
        /// give a value, so an initialized variable is never folded.
        /// </summary>
        public object VisitIdentifierExpression(IdentifierExpression expression, object argument)
        {
            string name = expression.Identifier.String;
            Node node = symbols.Lookup(name);
            var declaration = node as StorageLocationDeclaration;
            if (declaration != null)
            {
                expression.Declaration = declaration;
                expression.DataType = TypeOf(declaration);
                expression.Value = declaration is ConstantDeclaration ? declaration.Value : null;
                // Reports a read of an uninitialized local that has not yet been assigned in
                // visiting order.
                CheckAssigned(declaration, expression.Bounds);
                return null;
            }
            // Not a storage declaration: the name may still be a type name, such as the right side
            // of 'is'. A procedure name, or an unknown one, resolves to no type and is reported.
            string type = TypeName(name, node);
            if (type == null)
            {
                Errors.AddCannotResolveSymbolError(expression.Bounds, name);
                expression.DataType = Data.Error;
                return null;
            }
            // A type name is a value of type DataType (the right side of 'is'); the runners read
            // it from its declaration.
            expression.Declaration = new ConstantDeclaration { Name = expression.Identifier, Value = type };
            // A type name as a value has type DataType and its data type name as value, which the
            // 'is' rule in OperationTypeChecker requires on the right.
            expression.DataType = Data.DataType;
            expression.Value = type;
            return null;
        }

        public object VisitQualifiedIdentifierExpression(QualifiedIdentifierExpression expression, object argument)
        {
            // Only the first identifier is looked up in scope; each following one narrows the type
            // through MemberType.
            Identifier first = expression.IdentifierList.List[0];
            var declaration = symbols.Lookup(first.String) as StorageLocationDeclaration;
            if (declaration == null)
            {
                Errors.AddCannotResolveSymbolError(first.Bounds, first.String);
                expression.DataType = Data.Error;
                return null;
            }
            expression.Declaration = declaration;
            CheckAssigned(declaration, first.Bounds);
            string type = TypeOf(declaration);
            foreach (Identifier member in expression.IdentifierList.List.Skip(1))
            {
                // For a vector v, v.X gives Float and v.W gives null, reported as no such member.
                // An object member that is none of the known parameters is taken as a child
                // object.
                type = MemberType(type, member.String);
                if (type == null)
                {
                    Errors.AddNoSuchMemberError(member.Bounds, member.String);
                    expression.DataType = Data.Error;
                    return null;
                }
            }
            // No value is set, so member access is never folded.
            expression.DataType = type;
            return null;
        }

        /// <summary>
        /// Literal nodes are left as they are; this visitor sets neither their type nor their
        /// value.
        /// </summary>
        public object VisitIntegerLiteralExpression(IntegerLiteralExpression expression, object argument)
        {
            return null;
        }

        public object VisitFloatLiteralExpression(FloatLiteralExpression expression, object argument)
        {
            return null;
        }

        public object VisitBooleanLiteralExpression(BooleanLiteralExpression expression, object argument)
        {
            return null;
        }

        public object VisitEnumerationLiteralExpression(EnumerationLiteralExpression expression, object argument)
        {
            return null;
        }

        public object VisitStringLiteralExpression(StringLiteralExpression expression, object argument)
        {
            return null;
        }

        public object VisitQuantityLiteralExpression(QuantityLiteralExpression expression, object argument)
        {
            // A null data type marks a unit symbol that did not resolve; the error is placed at
            // the unit.
            if (expression.DataType == null)
            {
                Errors.AddCannotResolveSymbolError(expression.Unit.Bounds, expression.Unit.Symbol);
                expression.DataType = Data.Error;
            }
            return null;
        }

        public object VisitVectorLiteralExpression(VectorLiteralExpression expression, object argument)
        {
            var members = new[] { expression.X, expression.Y, expression.Z };
            bool valid = true;
            foreach (Expression member in members)
            {
                member.Visit(this);
                if (member.DataType != Data.Error && !Type.IsNumericType(member.DataType))
                {
                    Errors.AddWrongTypeError(member.Bounds, member.DataType, new[] { Data.Integer, Data.Float });
                    valid = false;
                }
                else if (member.Value == null)
                {
                    Errors.AddConstantValueExpectedError(member.Bounds);
                    valid = false;
                }
            }
            if (valid)
            {
                expression.Value = new Vector(ToDouble(expression.X.Value), ToDouble(expression.Y.Value), ToDouble(expression.Z.Value));
            }
            return null;
        }

        /// <summary>An object literal names a machine object; 'none' is the object literal without a name.</summary>
        public object VisitObjectLiteralExpression(ObjectLiteralExpression expression, object argument)
        {
            // The unnamed literal is none. It keeps the data type and value it already has.
            if (expression.Name == null)
            {
                return null;
            }
            string name = expression.Name.String;
            // Without machine access the name cannot be checked. It gets the generic object type
            // and only a warning, and no value.
            if (Machine == null)
            {
                Errors.AddObjectNotFoundWarning(expression.Bounds, name);
                expression.DataType = ObjectType;
                return null;
            }
            IMachineObjectData data = Machine.GetMachineObjectByName(name);
            if (data == null)
            {
                Errors.AddNoSuchMachineObjectError(expression.Bounds, name);
                expression.DataType = Data.Error;
                return null;
            }
            expression.ObjectData = data;
            // The reference built from the machine data becomes the constant value, and the type
            // comes from the object's description name.
            expression.Value = MachineObjectReference.FromObject(data.Name, data.MachineObjectDescription.Name, data.ObjectId);
            expression.DataType = Type.GetScriptObjectTypeDenoter(data.MachineObjectDescription.Name);
            return null;
        }

        public object VisitBinaryExpression(BinaryExpression expression, object argument)
        {
            expression.LeftOperand.Visit(this);
            expression.RightOperand.Visit(this);
            string leftType = expression.LeftOperand.DataType;
            string rightType = expression.RightOperand.DataType;
            // The right value is kept apart, because an enumeration may replace it with its set
            // element's value below.
            object rightValue = expression.RightOperand.Value;

            // An enumeration on the right names an element of the set of the parameter on the left.
            var left = expression.LeftOperand as IdentifierExpression;
            // Only an identifier on the left that resolves to a formal parameter with a set lets
            // an enumeration on the right be resolved. With set elements fast = 1 and slow = 2,
            // mode = slow is typed and folded as mode = 2.
            var parameter = left == null ? null : left.Declaration as FormalParameterDeclaration;
            if (rightType == Data.Enumeration && parameter != null && parameter.OptionalSet != null)
            {
                SetElement element = FindElement(parameter.OptionalSet, (string)rightValue);
                if (element == null)
                {
                    Errors.AddNotInSetError(expression.RightOperand.Bounds, (string)rightValue);
                    expression.DataType = Data.Error;
                    return null;
                }
                rightType = element.Expression.DataType;
                rightValue = element.Expression.Value;
            }

            // An operand of type Error was already reported, so the expression takes Error without
            // another message.
            if (leftType == Data.Error || rightType == Data.Error)
            {
                expression.DataType = Data.Error;
                return null;
            }
            expression.DataType = OperationTypeChecker.GetExpectedResultType(expression.Operation, leftType, rightType);
            if (expression.DataType == Data.Error)
            {
                // For 'is', a type name on the left such as "Float is Float" reports that an
                // expression was expected there; otherwise, as in "x is 3", the right side is
                // reported as not a type.
                if (expression.Operation != Operation.Is)
                {
                    Errors.AddOperatorNotApplicableError(expression.Bounds, expression.OperatorLiteral, leftType, rightType);
                }
                else if (leftType == Data.DataType)
                {
                    Errors.AddExpressionExpectedError(expression.LeftOperand.Bounds);
                }
                else
                {
                    Errors.AddTypeExpectedError(expression.RightOperand.Bounds);
                }
                return null;
            }
            // Folds only when both operands are constants. Fold returns null after reporting
            // division by zero or overflow, so the expression then has no value.
            if (expression.LeftOperand.Value != null && rightValue != null)
            {
                expression.Value = Fold(expression, expression.LeftOperand.Value, rightValue);
            }
            return null;
        }

        public object VisitUnaryExpression(UnaryExpression expression, object argument)
        {
            expression.Operand.Visit(this);
            if (expression.Operand.DataType == Data.Error)
            {
                expression.DataType = Data.Error;
                return null;
            }
            // The operand's type is checked as for a binary expression. A constant operand is
            // folded directly, without the division and overflow checks of Fold.
            expression.DataType = OperationTypeChecker.GetExpectedResultType(expression.Operation, expression.Operand.DataType);
            if (expression.DataType == Data.Error)
            {
                Errors.AddOperatorNotApplicableError(expression.Bounds, expression.OperatorLiteral, expression.Operand.DataType);
            }
            else if (expression.Operand.Value != null)
            {
                expression.Value = OperationExecutor.Do(expression.Operation, expression.Operand.Value);
            }
            return null;
        }

        public object VisitPrimaryExpression(PrimaryExpression expression, object argument)
        {
            // Passes the inner expression's type and value through unchanged.
            expression.Expression.Visit(this);
            expression.DataType = expression.Expression.DataType;
            expression.Value = expression.Expression.Value;
            return null;
        }

        /// <summary>The value of a scheduler declaration bound to a variable or parameter.</summary>
        public object VisitVariableExpression(VariableExpression expression, object argument)
        {
            // Used for scheduler directives: it resolves the declaration and its type, but neither
            // checks assignment nor sets a value, so VisitSchedulerDeclaration stores the
            // declaration itself.
            var declaration = symbols.Lookup(expression.Name.String) as StorageLocationDeclaration;
            if (declaration == null)
            {
                Errors.AddCannotResolveSymbolError(expression.Bounds, expression.Name.String);
                expression.DataType = Data.Error;
                return null;
            }
            expression.Declaration = declaration;
            expression.DataType = TypeOf(declaration);
            return null;
        }

        public object VisitArrayElementExpression(ArrayElementExpression expression, object argument)
        {
            Expression index = expression.IndexExpression;
            index.Visit(this);
            ExpectType(index.Bounds, index.DataType, Data.Integer);
            // A constant index must lie from 1 to 10000: 0 and 10001 are reported, while 1 and
            // 10000 pass. A non-constant index is not checked here.
            if (index.Value is int && ((int)index.Value < 1 || 10000 < (int)index.Value))
            {
                Errors.AddArrayIndexOutOfRangeError(index.Bounds, index.Value, 1, 10000);
            }

            string arrayType;
            var identifier = expression.Array as Identifier;
            if (identifier != null)
            {
                var declaration = symbols.Lookup(identifier.String) as StorageLocationDeclaration;
                if (declaration == null)
                {
                    Errors.AddCannotResolveSymbolError(identifier.Bounds, identifier.String);
                    expression.DataType = Data.Error;
                    return null;
                }
                expression.ArrayDeclaration = declaration;
                CheckAssigned(declaration, identifier.Bounds);
                arrayType = TypeOf(declaration);
            }
            else
            {
                // Any array that is not an identifier is taken to be an object literal.
                var literal = (ObjectLiteralExpression)expression.Array;
                literal.Visit(this);
                arrayType = literal.DataType;
                // The parent object's machine data is kept for the runners; it stays null when the
                // object was not found or there is no machine access.
                expression.ValidVolatileVialParent = literal.ObjectData;
            }
            if (arrayType == Data.Error)
            {
                expression.DataType = Data.Error;
                return null;
            }
            // The capabilities are checked only when a description is found. Without machine
            // access, or for an unknown description, any object type counts as indexable.
            IMachineObjectDescription description = Machine != null && Type.IsObjectType(arrayType) ? Machine.GetMachineObjectDescription(arrayType) : null;
            if (!Type.IsObjectType(arrayType) || (description != null && !description.Capabilities.Any(IndexableCapabilities.Contains)))
            {
                Errors.AddNotAnIndexableType(expression.Bounds, arrayType);
                expression.DataType = Data.Error;
                return null;
            }
            // An element is always of the generic object type, whatever the array's type.
            expression.DataType = ObjectType;
            return null;
        }

        public object VisitFunctionCall(FunctionCallExpression expression, object argument)
        {
            // A call without a result yields null here. ResolveCall has already reported that it
            // does not return a value, and the expression takes type Error.
            expression.DataType = ResolveCall(expression.Call, false) ?? Data.Error;
            return null;
        }

        public object VisitSchedulerDirectiveLiteralExpression(SchedulerDirectiveLiteralExpression expression, object argument)
        {
            // The identifiers are joined with dots: A and B give "A.B", reported as "$A.B" when
            // the directive is not supported.
            string name = string.Join(".", expression.Literal.Select(i => i.String));
            expression.DataType = Data.Boolean;
            if (!SchedulerDeclarations.SupportedSchedulerDirectives.ContainsKey(name))
            {
                Errors.AddSchedulerLiteralExpressionNotSupportedError(expression.Bounds, "$" + name);
                expression.DataType = Data.Error;
            }
            return null;
        }

        public object VisitEqualityExpression(BinaryExpression expression, object argument)
        {
            return VisitBinaryExpression(expression, argument);
        }

        public object VisitIdentifier(Identifier literal, object argument)
        {
            // The visitors for identifiers, enumeration literals and units only return the text or
            // symbol, for callers that need it.
            return literal.String;
        }

        public object VisitEnumerationLiteral(EnumerationLiteral literal, object argument)
        {
            return literal.String;
        }

        public object VisitPhysicalUnitLiteral(PhysicalUnit literal, object argument)
        {
            return literal.Symbol;
        }

        public object VisitPhysicalUnit(PhysicalUnit literal, object argument)
        {
            return literal.Symbol;
        }

        #endregion

        #region Calls

        /// <summary>
        /// Resolves a call to a built-in, a procedure or function, or an activity, binds its
        /// arguments and returns its result type: null when it returns nothing, Error when it is
        /// unknown.
        /// </summary>
        private string ResolveCall(Call call, bool isStatement)
        {
            // Resolution order: Invoke, then overlap or listed built-ins, then a procedure in
            // scope, then the program's own name, then an activity through machine access, and
            // otherwise an unknown activity. A procedure therefore hides an activity of the same
            // name; DeclareProcedures reports that clash.
            string name = call.Identifier.String;
            string result;
            ProcedureDeclaration callee;
            IActivityDescriptionData activity;
            if (name == "Invoke")
            {
                call.Type = CallType.BuiltIn;
                // Invoke's arguments are not visited up front: CheckInvoke resolves its activity
                // argument as a call of its own.
                result = CheckInvoke(call);
            }
            else if (call.OverlapInfo != null || BuiltIns.Contains(name))
            {
                VisitArguments(call);
                call.Type = CallType.BuiltIn;
                result = CheckBuiltIn(call);
            }
            else if ((callee = symbols.Lookup(name) as ProcedureDeclaration) != null)
            {
                VisitArguments(call);
                // A function is flagged as both procedure and function, so the statement check
                // below can tell a discarded result.
                call.Type = callee.Heading.IsFunction ? CallType.Procedure | CallType.Function : CallType.Procedure;
                call.ProcedureDeclaration = callee;
                // Recorded with the current procedure as caller, null in a main body, for the
                // recursion check in Complete.
                procedureCalls.Add(new KeyValuePair<ProcedureDeclaration, Call>(procedure, call));
                List<FormalParameterDeclaration> parameters = callee.Heading.FormalParameterSection.FormalParameters.List;
                // A parameter is required when it is mandatory or has no default; positional
                // arguments are allowed.
                Bind(call, parameters.Select(p => p.Name.String).ToList(),
                     parameters.Where(p => p.IsMandatory || p.OptionalInitializer == null).Select(p => p.Name.String),
                     true, (a, i) => CheckProcedureArgument(call, a, parameters[i]));
                result = callee.Heading.IsFunction ? callee.Heading.OptionalReturnType.DataType : null;
            }
            else if (name == programName)
            {
                VisitArguments(call);
                Errors.AddProgramNotCallableError(call.Identifier.Bounds);
                result = Data.Error;
            }
            else if (Machine != null && (activity = Machine.GetActivityDescription(name)) != null)
            {
                VisitArguments(call);
                call.Type = CallType.Activity;
                call.ActivityDescription = activity;
                List<IParameterDescription> parameters = activity.ParameterDescriptions.Where(p => p.Direction == ParameterDirection.Input).ToList();
                Bind(call, parameters.Select(p => p.Name).ToList(), parameters.Where(p => p.IsMandatory).Select(p => p.Name),
                     true, (a, i) => CheckActivityArgument(a, parameters[i]));
                IParameterDescription output = activity.ParameterDescriptions.FirstOrDefault(p => p.Direction == ParameterDirection.Output);
                result = output == null ? null : Type.ToDataType(output);
            }
            else
            {
                VisitArguments(call);
                Errors.AddUnknownActivityError(call.Identifier.Bounds, name);
                result = Data.Error;
            }

            // The runners get null for both no result and an unknown call, but the result returned
            // here keeps Error, so an unknown call in an expression gets no second error.
            call.ReturnDataType = result == Data.Error ? null : result;
            // At most one of these is reported: a function result discarded by a statement is a
            // warning; CompareStr as a statement is an error; a call without result inside an
            // expression is an error.
            if (isStatement && call.Type == (CallType.Procedure | CallType.Function))
            {
                Errors.AddReturnValueUnusedWarning(call.Bounds, name);
            }
            else if (isStatement && name == "CompareStr")
            {
                Errors.AddStatementRequiredError(call.Bounds);
            }
            else if (!isStatement && result == null)
            {
                Errors.AddDoesNotReturnAValue(call.Bounds);
            }
            return result;
        }

        private void VisitArguments(Call call)
        {
            // Visits every argument for its type and value, without binding any parameter.
            foreach (Argument argument in call.Arguments.List)
            {
                argument.Visit(this);
            }
        }

        /// <summary>
        /// Binds the arguments to the parameters: positional ones in order (they get the parameter's
        /// name), then named ones; each parameter once; the required ones present.
        /// </summary>
        private void Bind(Call call, IList<string> names, IEnumerable<string> required, bool positionalAllowed, Action<Argument, int> check)
        {
            // Each parameter can be used by one argument only. Positional arguments fill
            // parameters in order and must come before any named one. For names resource and
            // position, Release(r, position = 2, 3) binds r to resource and 2 to position, and
            // reports 3 because it follows a named argument.
            string callName = call.Identifier.String;
            var used = new Dictionary<string, Argument>();
            bool namedFound = false;
            int position = 0;
            foreach (Argument argument in call.Arguments.List)
            {
                int index;
                if (argument.IsNamedArgument())
                {
                    namedFound = true;
                    // Named arguments are matched by exact name. An unknown name is reported and
                    // its argument skipped, so its check callback never runs.
                    index = names.IndexOf(argument.ParameterName.String);
                    if (index < 0)
                    {
                        if (callName == "Invoke")
                        {
                            Errors.AddInvokeInvalidArgumentError(argument.ParameterName.Bounds, argument.ParameterName.String);
                        }
                        else
                        {
                            Errors.AddNoSuchParameterError(argument.ParameterName.Bounds, callName, argument.ParameterName.String);
                        }
                        continue;
                    }
                }
                else
                {
                    // A positional argument is rejected when positions are not allowed, when a
                    // named one came before it, or when every parameter already has a position.
                    if (!positionalAllowed || namedFound || position >= names.Count)
                    {
                        Errors.AddNamedArgumentExpectedError(argument.Bounds);
                        continue;
                    }
                    index = position++;
                    // The positional argument gets the parameter's name, so later code reading
                    // ParameterName sees which parameter it fills.
                    argument.ParameterName = new Identifier { Token = new Token(names[index]), Bounds = argument.Bounds };
                }
                Argument previous;
                // A second argument for the same parameter is reported and not checked again. The
                // message depends on how the first one was given.
                if (used.TryGetValue(names[index], out previous))
                {
                    if (previous.IsNamedArgument())
                    {
                        Errors.AddDuplicateNamedArgumentError(argument.Bounds);
                    }
                    else
                    {
                        Errors.AddMultipleUsedParameterError(argument.Bounds, names[index]);
                    }
                    continue;
                }
                used.Add(names[index], argument);
                check(argument, index);
            }
            // Missing required parameters are reported at the call's bounds, one error per
            // parameter.
            foreach (string name in required.Where(n => !used.ContainsKey(n)))
            {
                Errors.AddNoArgumentForMandatoryParameterError(call.Bounds, callName, name);
            }
        }

        private void CheckProcedureArgument(Call call, Argument argument, FormalParameterDeclaration parameter)
        {
            // The argument is linked to its parameter before any check, even one that fails.
            argument.Parameter = parameter;
            Expression expression = argument.ArgumentExpression;
            string type = parameter.DataType;
            // An enumeration argument is valid only as the name of an element in the parameter's
            // set. Its type is not compared further.
            if (expression.DataType == Data.Enumeration)
            {
                if (parameter.OptionalSet == null)
                {
                    Errors.AddIncompatibleTypesError(expression.Bounds, type, expression.DataType, parameter.Name.String);
                }
                else if (FindElement(parameter.OptionalSet, (string)expression.Value) == null)
                {
                    Errors.AddNotInSetError(expression.Bounds, (string)expression.Value);
                }
                return;
            }
            // A plain number for a quantity parameter other than a percentage only earns a warning
            // naming the SI unit it will be read in, and no range or set check.
            if (Type.IsNumericType(expression.DataType) && Type.IsQuantityType(type) && type != Data.Percentage)
            {
                Errors.AddUnitUsedImplicitlyWarning(expression.Bounds, Type.GetSIUnitSymbol(type));
                return;
            }
            if (!IsAssignable(type, expression.DataType))
            {
                Errors.AddIncompatibleTypesError(expression.Bounds, type, expression.DataType, parameter.Name.String);
                return;
            }
            // Range and set are checked only for constant arguments.
            if (expression.Value == null || expression.DataType == Data.Error)
            {
                return;
            }
            Range range = parameter.OptionalRange;
            if (range != null && IsUsable(range) && !range.IsInRange(expression.Value))
            {
                Errors.AddArgumentOutOfRangeError(expression.Bounds, false, call.Identifier.String, parameter.Name.String, expression.ValueToString(),
                                                  range.LowExpression.ValueToString(), range.HighExpression.ValueToString());
            }
            if (parameter.OptionalSet != null && !Type.IsObjectType(type) && parameter.OptionalSet.FindAll(expression).Count == 0)
            {
                Errors.AddValueNotInSetError(expression.Bounds, expression.ValueToString(), SetText(parameter.OptionalSet));
            }
        }

        private void CheckActivityArgument(Argument argument, IParameterDescription parameter)
        {
            Expression expression = argument.ArgumentExpression;
            string type = Type.ToDataType(parameter);
            if (expression.DataType == Data.Error)
            {
                return;
            }
            if (type == Data.Set)
            {
                // A set parameter takes one of its option names, or a value of its value type
                // that one of its options has; a string always names an option.
                List<string> names = parameter.EnumValues.OptionNames.ToList();
                // The argument names an option when it is an enumeration or when the values are
                // strings. Otherwise it must equal the value of some option, compared with the
                // language's own equality: with options whose values are 1 and 2, argument 2
                // passes and 3 is reported as not in the set.
                bool byName = expression.DataType == Data.Enumeration || parameter.ValueType == typeof(string);
                // For a set, the type to assign to is replaced by the argument's own type when
                // naming an option, or by the options' value type, before the general check below.
                type = byName ? expression.DataType : ValueDataType(parameter.ValueType);
                if (byName && expression.DataType != Data.Enumeration && expression.DataType != Data.String)
                {
                    Errors.AddIncompatibleTypesError(expression.Bounds, new[] { Data.Enumeration, Data.String }, expression.DataType, parameter.Name);
                }
                else if (byName && expression.Value != null && !names.Contains((string)expression.Value))
                {
                    Errors.AddNotInSetError(expression.Bounds, (string)expression.Value);
                }
                else if (!byName && IsAssignable(type, expression.DataType) && expression.Value != null &&
                         !names.Any(n => Equals(OperationExecutor.Do(Operation.Equal, parameter.EnumValues.GetValueByOptionName(n), expression.Value), true)))
                {
                    Errors.AddValueNotInSetError(expression.Bounds, expression.ValueToString(), "(" + string.Join(", ", names) + ")");
                }
            }
            // The unit warning uses the parameter's own SI unit symbol.
            if (Type.IsNumericType(expression.DataType) && Type.IsQuantityType(type) && type != Data.Percentage)
            {
                Errors.AddUnitUsedImplicitlyWarning(expression.Bounds, parameter.Unit.SIUnitSymbol);
            }
            else if (!IsAssignable(type, expression.DataType))
            {
                Errors.AddIncompatibleTypesError(expression.Bounds, type, expression.DataType, parameter.Name);
            }
        }

        /// <summary>
        /// The built-ins: Allocate(resource), Release(resource, position), SetBusy(resource, time),
        /// WaitOverlap(time, maxTime), SetStatus, CompareStr, WaitForCdsReady, ChangeLiquid.
        /// </summary>
        private string CheckBuiltIn(Call call)
        {
            // In each BindBuiltIn call the count gives how many leading names are required:
            // Allocate needs resource, Release needs both, SetBusy needs resource, WaitOverlap
            // needs none, and CompareStr needs the two strings and takes named arguments only.
            switch (call.Identifier.String)
            {
                case "Allocate":
                    BindBuiltIn(call, new[] { "resource" }, new[] { ObjectType }, 1, true);
                    CheckOverlapArguments(call);
                    // Every Allocate is counted, whether or not its arguments passed.
                    allocations.Add(call);
                    return Data.Integer;
                case "Release":
                    BindBuiltIn(call, new[] { "resource", "position" }, new[] { ObjectType, Data.Integer }, 2, true);
                    CheckOverlapArguments(call);
                    // CheckRelease compares with the allocations seen so far, so a Release visited
                    // before its Allocate is reported as missing one.
                    CheckRelease(call);
                    return null;
                case "SetBusy":
                    BindBuiltIn(call, new[] { "resource", "time" }, new[] { ObjectType, "Time" }, 1, true);
                    CheckOverlapArguments(call);
                    if (setBusyFound)
                    {
                        Errors.AddOverlapTooManySetBusy(call.Bounds);
                    }
                    setBusyFound = true;
                    return null;
                case "WaitOverlap":
                    BindBuiltIn(call, new[] { "time", "maxTime" }, new[] { "Time", "Time" }, 0, true);
                    return null;
                case "CompareStr":
                    BindBuiltIn(call, new[] { "string1", "string2", "caseSensitive", "trimBlanks" }, new[] { Data.String, Data.String, Data.Boolean, Data.Boolean }, 2, false);
                    return Data.Integer;
                case "SetStatus":
                    CheckSetStatus(call);
                    return null;
                case "ChangeLiquid":
                    // Its arguments go to the machine as they are.
                    return null;
                default:
                    BindBuiltIn(call, new string[0], new string[0], 0, true);
                    return null;
            }
        }

        /// <summary>
        /// "Time" is not a language type name: a plain number for it draws a warning that seconds
        /// are assumed, and other values must be assignable to it.
        /// </summary>
        private void BindBuiltIn(Call call, string[] names, string[] types, int requiredCount, bool positionalAllowed)
        {
            Bind(call, names, names.Take(requiredCount), positionalAllowed, (argument, index) =>
            {
                Expression expression = argument.ArgumentExpression;
                if (types[index] == "Time" && Type.IsNumericType(expression.DataType))
                {
                    Errors.AddUnitUsedImplicitlyWarning(expression.Bounds, "s");
                }
                else if (!IsAssignable(types[index], expression.DataType))
                {
                    Errors.AddIncompatibleTypesError(expression.Bounds, types[index], expression.DataType, names[index]);
                }
            });
        }

        /// <summary>SetStatus takes a named key and duration, and any positional arguments for the text.</summary>
        private void CheckSetStatus(Call call)
        {
            // No binding is done: key and duration are found by name, and positional arguments
            // form the text and are not checked.
            Argument key = call.GetArgument("key");
            if (key == null)
            {
                Errors.AddNoArgumentForMandatoryParameterError(call.Bounds, call.Identifier.String, "key");
            }
            else if (!IsAssignable(Data.String, key.ArgumentExpression.DataType))
            {
                Errors.AddIncompatibleTypesError(key.ArgumentExpression.Bounds, Data.String, key.ArgumentExpression.DataType, "key");
            }
            Argument duration = call.GetArgument("duration");
            if (duration != null && !IsAssignable("Time", duration.ArgumentExpression.DataType))
            {
                Errors.AddIncompatibleTypesError(duration.ArgumentExpression.Bounds, "Time", duration.ArgumentExpression.DataType, "duration");
            }
            // Any other named argument is reported.
            foreach (Argument argument in call.Arguments.List.Where(a => a.IsNamedArgument() && a.ParameterName.String != "key" && a.ParameterName.String != "duration"))
            {
                Errors.AddPositionalArgumentExpectedError(argument.Bounds);
            }
        }

        /// <summary>
        /// Invoke(activity = A(...), signal = @S, time = 5 s): the activity (or SetStatus) runs at
        /// the signal plus the time. The Invoke call carries the invoked activity's description.
        /// </summary>
        private string CheckInvoke(Call call)
        {
            // Only the activity argument is required. Arguments the binding rejects are never
            // visited, since expressions are visited only inside this callback.
            Bind(call, new[] { "activity", "signal", "time" }, new[] { "activity" }, true, (argument, index) =>
            {
                Expression expression = argument.ArgumentExpression;
                var invoked = expression as FunctionCallExpression;
                if (index == 0 && invoked == null)
                {
                    // A non-call is still visited, so that it gets a type and its own errors.
                    expression.Visit(this);
                    Errors.AddInvokeInvalidActivityCallError(expression.Bounds, expression.String);
                }
                else if (index == 0)
                {
                    // The invoked call is resolved as a statement, which binds its own arguments.
                    // A call without a result gives the argument type None instead of Error.
                    invoked.DataType = ResolveCall(invoked.Call, true) ?? Data.None;
                    call.ActivityDescription = invoked.Call.ActivityDescription;
                    // Activities and SetStatus may be invoked. A call whose type stays None
                    // passes, while procedures, functions and other built-ins are reported.
                    if (invoked.Call.Type != CallType.Activity && invoked.Call.Type != CallType.None && invoked.Call.Identifier.String != "SetStatus")
                    {
                        Errors.AddInvokeActivityNotInvokableError(expression.Bounds, invoked.Call.Identifier.String);
                    }
                }
                else
                {
                    expression.Visit(this);
                    if (expression.DataType == Data.Error)
                    {
                        return;
                    }
                    // The signal must be an object, and the time assignable to Time.
                    if (index == 1 && !Type.IsObjectType(expression.DataType))
                    {
                        Errors.AddInvokeInvalidSignalArgumentError(expression.Bounds, expression.ValueToString());
                    }
                    if (index == 2 && !IsAssignable("Time", expression.DataType))
                    {
                        Errors.AddInvokeInvalidTimeArgumentError(expression.Bounds, expression.ValueToString());
                    }
                }
            });
            return null;
        }

        /// <summary>The resource and position of an overlap call are variables or constants.</summary>
        private void CheckOverlapArguments(Call call)
        {
            // Every argument of Allocate, Release and SetBusy must be an identifier or a constant.
            // Arguments already of type Error are not reported again.
            foreach (Expression expression in call.Arguments.List.Select(a => a.ArgumentExpression))
            {
                if (!(expression is IdentifierExpression) && expression.Value == null && expression.DataType != Data.Error)
                {
                    Errors.AddOverlapParameterIsExpression(expression.Bounds, call.Identifier.String);
                }
            }
        }

        /// <summary>A release follows an allocation of the same resource.</summary>
        private void CheckRelease(Call call)
        {
            Argument resource = call.GetArgument("resource");
            // Counts only: a second Release after one Allocate is reported as missing an
            // allocation.
            if (allocations.Count <= releases)
            {
                Errors.AddOverlapMissingAllocationError(call.Bounds);
            }
            else if (resource != null && !allocations.Any(a => a.GetArgument("resource") != null &&
                                                              a.GetArgument("resource").ArgumentExpression.String == resource.ArgumentExpression.String))
            {
                Errors.AddOverlapWrongIncubator(resource.ArgumentExpression.Bounds, resource.ArgumentExpression.String);
            }
            releases++;
        }

        #endregion

        #region Helpers

        private object VisitSingleCallScript(Identifier name, VariableStructure variables, SingleCallStatementBody singleCallBody)
        {
            // A single-call script has its own scope with its variables, then only the arguments
            // of its one call.
            CheckPascalCase(name);
            symbols.Open();
            VisitOptional(variables);
            singleCallBody.Visit(this);
            symbols.Close();
            return null;
        }

        private void VisitOptional(Node node)
        {
            if (node != null)
            {
                node.Visit(this);
            }
        }

        /// <summary>
        /// Declares the procedures of one section before any body is checked, so that they may call
        /// each other, and checks their headings.
        /// </summary>
        private void DeclareProcedures(IEnumerable<ProcedureDeclaration> procedures)
        {
            // Each heading is checked with the prefix set to its procedure and inside a scope of
            // its own. Its parameters get qualified names under the procedure, and the scope is
            // then closed so they stay invisible outside it.
            string outerPrefix = prefix;
            foreach (ProcedureDeclaration declaration in procedures)
            {
                Identifier name = declaration.Heading.Name;
                CheckPascalCase(name);
                if (!symbols.Declare(name.String, declaration))
                {
                    Errors.AddAlreadyDeclaredError(name.Bounds, name.String);
                }
                // Without machine access this clash cannot be detected.
                if (Machine != null && Machine.GetActivityDescription(name.String) != null)
                {
                    Errors.AddActivityAndProcedureExistError(name.Bounds);
                }
                prefix = outerPrefix + name.String + ".";
                symbols.Open();
                declaration.Heading.Visit(this);
                symbols.Close();
                prefix = outerPrefix;
            }
        }

        /// <summary>A routine with a return type ends with a return statement, its only one.</summary>
        private void CheckReturn(ISourceBounds headingBounds)
        {
            // A routine without return type is left alone; VisitReturnStatement has already
            // rejected any return in it.
            if (returnType == null)
            {
                return;
            }
            Statement last = body.Statements.List.LastOrDefault();
            if (returns.Count == 0)
            {
                Errors.AddMandatoryReturnStatementMissingError(headingBounds);
            }
            else if (!(last is ReturnStatement))
            {
                // Reported at the last statement, or at the body when it is empty.
                Errors.AddLastStatementIsNotAReturnStatementError(last == null ? body.Bounds : last.Bounds);
            }
            // Excess returns are judged only when the body ends with a return. Every other return
            // collected, such as one inside an if branch, is then reported.
            foreach (ReturnStatement excess in returns.Where(r => r != last && last is ReturnStatement))
            {
                Errors.AddExcessReturnStatementFoundError(excess.Bounds);
            }
        }

        /// <summary>
        /// The data type a type denoter names: a language type, a declared type (whose range and
        /// set then apply) or a machine object type; range and set are checked.
        /// </summary>
        private string ResolveType(TypeDenoter type)
        {
            // A declared type is found first, so a type declaration hides a built-in, quantity or
            // object type of the same name.
            string name = type.Name.String;
            var declared = symbols.Lookup(name) as TypeDeclaration;
            if (declared != null)
            {
                aliases[type] = declared.TypeDenoter;
                // The declared type's denoter was resolved when its declaration was visited, so
                // its DataType is already set.
                type.DataType = declared.TypeDenoter.DataType;
            }
            else if (ValueTypes.Contains(name) || Type.IsQuantityType(name) || Machine == null || Machine.GetMachineObjectDescription(name) != null)
            {
                type.DataType = name;
            }
            else
            {
                Errors.AddUnknownDataTypeError(type.Name.Bounds, name);
                type.DataType = Data.Error;
            }
            // Range and set are checked against the resolved type, and skipped when the type is
            // Error.
            if (type.OptionalRange != null && type.DataType != Data.Error)
            {
                CheckRange(type.OptionalRange, type.DataType);
            }
            if (type.OptionalSet != null && type.DataType != Data.Error)
            {
                CheckSet(type.OptionalSet, type.DataType);
            }
            return type.DataType;
        }

        private void CheckRange(Range range, string baseType)
        {
            // Only the first failed condition is reported. Bounds 1 and 2.0 differ in type, and an
            // Integer range 10 to 1 is reported as invalid bounds.
            range.Visit(this);
            Expression low = range.LowExpression;
            Expression high = range.HighExpression;
            if (!Type.IsNumericType(baseType) && !Type.IsQuantityType(baseType))
            {
                Errors.AddInvalidRangeBaseType(range.Bounds, baseType);
            }
            else if (low.Value == null || high.Value == null)
            {
                Errors.AddConstantValueExpectedError(low.Value == null ? low.Bounds : high.Bounds);
            }
            else if (low.DataType != high.DataType)
            {
                Errors.AddRangeBoundTypeError(range.Bounds, low.DataType, high.DataType);
            }
            else if (!IsAssignable(baseType, low.DataType))
            {
                Errors.AddTypeIncompatibleWithTypeError(range.Bounds, baseType, low.DataType);
            }
            else if ((bool)OperationExecutor.Do(Operation.Greater, low.Value, high.Value))
            {
                Errors.AddInvalidRangeBoundsError(range.Bounds, low.ValueToString(), high.ValueToString());
            }
        }

        private void CheckSet(Set set, string baseType)
        {
            // The first element decides whether the elements must be named. The others must match
            // it, or get an error each.
            bool named = set.Elements.List[0].OptionalName != null;
            var checkedElements = new List<SetElement>();
            foreach (SetElement element in set.Elements.List)
            {
                element.Visit(this);
                Expression expression = element.Expression;
                if ((element.OptionalName != null) != named)
                {
                    Errors.AddNoneOrAllSetMembersWithIdentifierError(element.Bounds);
                }
                else if (expression.Value == null)
                {
                    Errors.AddConstantValueExpectedError(expression.Bounds);
                }
                else if (!IsAssignable(baseType, expression.DataType))
                {
                    Errors.AddTypeIncompatibleWithTypeError(expression.Bounds, baseType, expression.DataType);
                }
                else if (checkedElements.Any(e => Equals(OperationExecutor.Do(Operation.Equal, e.Expression.Value, expression.Value), true) ||
                                                  (named && Equals(e.OptionalName.Value, element.OptionalName.Value))))
                {
                    Errors.AddDuplicateSetElementError(element.Bounds);
                }
                else
                {
                    checkedElements.Add(element);
                }
            }
        }

        /// <summary>
        /// An initializer is constant and of the declared type; returns its value in that type
        /// (an integer for a float becomes a double), or null.
        /// </summary>
        private object CheckInitializer(Expression initializer, string type, TypeDenoter typeDenoter)
        {
            // Returns null silently when either side is Error, since that was already reported.
            if (initializer.DataType == Data.Error || type == Data.Error)
            {
                return null;
            }
            if (!IsAssignable(type, initializer.DataType))
            {
                Errors.AddIncompatibleTypesError(initializer.Bounds, type, initializer.DataType);
                return null;
            }
            if (initializer.Value == null)
            {
                // A none initializer passes without a value; any other expression that is not
                // constant is reported.
                if (initializer.DataType != Data.None)
                {
                    Errors.AddInitializerNotConstantError(initializer.Bounds);
                }
                return null;
            }
            Range range = typeDenoter == null ? null : RangeOf(typeDenoter);
            Set set = typeDenoter == null ? null : SetOf(typeDenoter);
            if (range != null && IsUsable(range) && !range.IsInRange(initializer.Value))
            {
                Errors.AddOverflowError(initializer.Bounds, initializer.ValueToString(), range.LowExpression.ValueToString(), range.HighExpression.ValueToString());
            }
            if (set != null && !Type.IsObjectType(type) && set.FindAll(initializer).Count == 0)
            {
                Errors.AddValueNotInSetError(initializer.Bounds, initializer.ValueToString(), SetText(set));
            }
            // Values are widened for Float and Percentage: 3 for a Float gives 3.0.
            return (type == Data.Float || type == Data.Percentage) ? OperationTypeChecker.ConvertToFloat(initializer.Value) : initializer.Value;
        }

        private void CheckDefault(FormalParameterDeclaration declaration, Expression initializer)
        {
            // Range and set are checked only for a constant default.
            if (initializer.Value == null)
            {
                return;
            }
            Range range = declaration.OptionalRange;
            if (range != null && IsUsable(range) && !range.IsInRange(initializer.Value))
            {
                Errors.AddDefaultValueOutOfRangeError(initializer.Bounds, initializer.ValueToString(), range.LowExpression.ValueToString(), range.HighExpression.ValueToString());
            }
            if (declaration.OptionalSet != null && !Type.IsObjectType(declaration.DataType) && declaration.OptionalSet.FindAll(initializer).Count == 0)
            {
                Errors.AddValueNotInSetError(initializer.Bounds, initializer.ValueToString(), SetText(declaration.OptionalSet));
            }
        }

        /// <summary>An enumeration default takes the value and type of its set element.</summary>
        private bool ResolveEnumeration(Expression expression, Set set)
        {
            // A missing set gives the same not-in-set error as an unknown name.
            SetElement element = set == null ? null : FindElement(set, (string)expression.Value);
            if (element == null)
            {
                Errors.AddNotInSetError(expression.Bounds, (string)expression.Value);
                return false;
            }
            // The expression is rewritten in place with the element's value and type, and later
            // checks see those.
            expression.Value = element.Expression.Value;
            expression.DataType = element.Expression.DataType;
            return true;
        }

        private static string SetText(Set set)
        {
            // The elements' source texts joined as "(a, b)", for error messages.
            return "(" + string.Join(", ", set.Elements.List.Select(e => e.String)) + ")";
        }

        private static SetElement FindElement(Set set, string name)
        {
            // Matches names only; a set without names never yields an element.
            return set.Elements.List.FirstOrDefault(e => e.OptionalName != null && (string)e.OptionalName.Value == name);
        }

        /// <summary>Folds a constant binary expression; division by zero and integer overflow are errors.</summary>
        private object Fold(BinaryExpression expression, object left, object right)
        {
            Operation operation = expression.Operation;
            // A zero divisor is tested as a double, and a quantity by its SI value, so 0, 0.0 and
            // a zero quantity all count.
            if (operation == Operation.Division && (right is int || right is double || right is Quantity) && ToDouble(right) == 0)
            {
                Errors.AddDivisionByConstantZeroError(expression.Bounds);
                return null;
            }
            if (left is int && right is int && operation <= Operation.Multiplication)
            {
                // Computed in long so the true result is seen before it is narrowed: int.MaxValue
                // + 1 gives 2147483648, above int.MaxValue, which is reported and leaves no value.
                long l = (int)left, r = (int)right;
                long result = operation == Operation.Addition ? l + r : operation == Operation.Subtraction ? l - r : l * r;
                if (result < int.MinValue || int.MaxValue < result)
                {
                    Errors.AddOperationOverflowsAtValidationTimeError(expression.Bounds);
                    return null;
                }
            }
            object value = OperationExecutor.Do(operation, left, right);
            // A double result that becomes infinite, such as 1e308 * 10, is reported as an
            // overflow in the same way.
            if (value is double && double.IsInfinity((double)value))
            {
                Errors.AddOperationOverflowsAtValidationTimeError(expression.Bounds);
                return null;
            }
            return value;
        }

        private void Declare(StorageLocationDeclaration declaration, string type, bool isMandatory)
        {
            // The qualified name and description are set before the scope check, so a duplicate
            // declaration still gets both, and TypeOf can read its type.
            string name = declaration.Name.String;
            declaration.QualifiedName = prefix + name;
            declaration.Description = CreateDescription(name, declaration.QualifiedName, type, isMandatory);
            if (!symbols.Declare(name, declaration))
            {
                Errors.AddAlreadyDeclaredError(declaration.Name.Bounds, name);
            }
        }

        /// <summary>The description the runners keep the value under: value type, SI unit, qualified name.</summary>
        private static IScriptParameterDescription CreateDescription(string name, string qualifiedName, string type, bool isMandatory)
        {
            // The CLR type under which the value is kept follows the data type. A quantity keeps a
            // double with its SI unit; Float keeps a double with the unit only when
            // GetSIUnitSymbol has one; a percentage keeps a plain double.
            if (type == Data.Integer)
            {
                return Describe<int>(name, qualifiedName, type, isMandatory, null);
            }
            if (type == Data.Boolean)
            {
                return Describe<bool>(name, qualifiedName, type, isMandatory, null);
            }
            if (type == Data.String)
            {
                return Describe<string>(name, qualifiedName, type, isMandatory, null);
            }
            if (type == Data.Vector)
            {
                return Describe<Vector>(name, qualifiedName, type, isMandatory, null);
            }
            if (type == Data.Float || Type.IsQuantityType(type))
            {
                string unit = Type.GetSIUnitSymbol(type);
                return Describe<double>(name, qualifiedName, type, isMandatory, unit == null || type == Data.Percentage ? null : UnitPool.GetUnit(unit));
            }
            // Every other type, object types among them, is described as a machine object
            // reference.
            return Describe<MachineObjectReference>(name, qualifiedName, type, isMandatory, null);
        }

        private static IScriptParameterDescription Describe<T>(string name, string qualifiedName, string type, bool isMandatory, IUnit unit) where T : IComparable<T>, IEquatable<T>
        {
            return new ScriptParameterDescription<T>(name) { QualifiedName = qualifiedName, BaseType = type, IsMandatory = isMandatory, Unit = unit };
        }

        private static string TypeOf(StorageLocationDeclaration declaration)
        {
            // The data type is read back from the description, so a declaration must have passed
            // through Declare before any of its uses.
            return declaration.Description.BaseType;
        }

        /// <summary>The data type a type name stands for, or null when it names none.</summary>
        private string TypeName(string name, Node declaration)
        {
            // A declared type stands for its resolved data type; other names must be language,
            // quantity or known machine object types. Without machine access no object type name
            // counts here.
            var type = declaration as TypeDeclaration;
            if (type != null)
            {
                return type.TypeDenoter.DataType;
            }
            if (ValueTypes.Contains(name) || Type.IsQuantityType(name) || (Machine != null && Machine.GetMachineObjectDescription(name) != null))
            {
                return name;
            }
            return null;
        }

        /// <summary>The type of a member: a vector's X, Y, Z; an object's parameter or child object.</summary>
        private string MemberType(string type, string member)
        {
            if (type == Data.Vector)
            {
                return member == "X" || member == "Y" || member == "Z" ? Data.Float : null;
            }
            if (!Type.IsObjectType(type))
            {
                return null;
            }
            // Without machine access, or without a matching parameter, the member is taken to be a
            // child object and gets the generic object type.
            IMachineObjectDescription description = Machine == null ? null : Machine.GetMachineObjectDescription(type);
            IParameterDescription parameter = description == null ? null : description.ParameterDescriptions.FirstOrDefault(p => p.Name == member);
            return parameter == null ? ObjectType : Type.ToDataType(parameter);
        }

        private static string ValueDataType(System.Type valueType)
        {
            // Any value type other than int, double or bool maps to String.
            return valueType == typeof(int) ? Data.Integer : valueType == typeof(double) ? Data.Float : valueType == typeof(bool) ? Data.Boolean : Data.String;
        }

        private Range RangeOf(StorageLocationDeclaration declaration)
        {
            var parameter = declaration as FormalParameterDeclaration;
            // A parameter carries its range and set itself, already merged with its alias's; other
            // declarations take them from their type denoter.
            return parameter != null ? parameter.OptionalRange : declaration.TypeDenoter == null ? null : RangeOf(declaration.TypeDenoter);
        }

        private Set SetOf(StorageLocationDeclaration declaration)
        {
            var parameter = declaration as FormalParameterDeclaration;
            return parameter != null ? parameter.OptionalSet : declaration.TypeDenoter == null ? null : SetOf(declaration.TypeDenoter);
        }

        private Range RangeOf(TypeDenoter type)
        {
            TypeDenoter alias;
            // A range given at the use site wins over the declared type's.
            return type.OptionalRange ?? (aliases.TryGetValue(type, out alias) ? alias.OptionalRange : null);
        }

        private Set SetOf(TypeDenoter type)
        {
            TypeDenoter alias;
            return type.OptionalSet ?? (aliases.TryGetValue(type, out alias) ? alias.OptionalSet : null);
        }

        private static bool IsUsable(Range range)
        {
            // Unless both bounds are constants, the range cannot be tested and is ignored.
            return range.LowExpression.Value != null && range.HighExpression.Value != null;
        }

        private static bool IsAssignable(string target, string source)
        {
            // Error on either side counts as assignable, so that one mistake does not produce a
            // chain of type errors.
            return target == Data.Error || source == Data.Error || HelperMethods.IsAssignable(target, source);
        }

        /// <summary>False (and an error) when the type is not the expected one.</summary>
        private bool ExpectType(ISourceBounds bounds, string type, string expected)
        {
            // A type of Error passes and returns true, keeping callers from adding further
            // messages.
            if (type != expected && type != Data.Error)
            {
                Errors.AddWrongTypeError(bounds, type, expected);
                return false;
            }
            return true;
        }

        /// <summary>A variable of the current routine is read only after it was assigned.</summary>
        private void CheckAssigned(StorageLocationDeclaration declaration, ISourceBounds bounds)
        {
            // Parameters, initialized variables and outer routines' variables are not in locals
            // and are never reported here.
            if (locals.Contains(declaration) && !assigned.Contains(declaration))
            {
                Errors.AddUseOfUnassignedVariableError(bounds, declaration.Name.String);
            }
        }

        private void CheckCamelCase(Identifier name)
        {
            // Only the first character is tested: a leading upper-case letter draws the warning.
            if (char.IsUpper(name.String[0]))
            {
                Errors.AddCamelCaseWarning(name.Bounds, name.String);
            }
        }

        private void CheckPascalCase(Identifier name)
        {
            // A leading lower-case letter draws the warning.
            if (char.IsLower(name.String[0]))
            {
                Errors.AddPascalCaseWarning(name.Bounds, name.String);
            }
        }

        private bool Reaches(ProcedureDeclaration from, ProcedureDeclaration to, HashSet<ProcedureDeclaration> seen)
        {
            // Depth-first search over the recorded calls from the given procedure. A procedure
            // already in seen is not followed again, so cycles that do not pass through the target
            // end the search.
            if (from == to)
            {
                return true;
            }
            return seen.Add(from) && procedureCalls.Any(c => c.Key == from && Reaches(c.Value.ProcedureDeclaration, to, seen));
        }

        private static double ToDouble(object value)
        {
            var quantity = value as Quantity;
            // A quantity gives its SI value; anything else is converted with the invariant
            // culture.
            return quantity != null ? quantity.ValueSI : Convert.ToDouble(value, CultureInfo.InvariantCulture);
        }

        #endregion
    }
}
