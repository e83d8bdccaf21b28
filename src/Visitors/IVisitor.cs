/*
 * Declares the callbacks a syntax-tree walk needs, one for each node kind. Each callback takes the
 * node and an untyped argument and returns an untyped result, so a single walk can carry context
 * down and hand values back up. The contract gives neither the argument nor the result a fixed
 * meaning. PrinterVisitor implements it by writing text to a writer and reads the argument only as
 * a list separator.
 */
using Telbezo.Palplus.SampleLibrary.AbstractSyntaxTree;

namespace Telbezo.Palplus.SampleLibrary.Visitors
{
    /// <summary>
    /// A visitor of the syntax tree: one method for each kind of node; <see cref="Node.Visit(IVisitor, object)"/>
    /// calls the one for its node, and the argument is passed through.
    /// </summary>
    public interface IVisitor
    {
        /// <summary>
        /// PrinterVisitor prints the heading and its FormalParameterSection on one line, with the
        /// section visited as a child of the heading.
        /// </summary>
        object VisitHeading(Heading heading, object argument);

        object VisitProcedureDeclarationSection(ProcedureDeclarationSection declaration, object argument);

        object VisitProcedureDeclaration(ProcedureDeclaration procedure, object argument);

        /// <summary>
        /// The section wraps the list of FormalParameterDeclaration nodes. In PrinterVisitor it
        /// also decides whether parentheses are written at all.
        /// </summary>
        object VisitFormalParameterSection(FormalParameterSection parameterSection, object argument);

        object VisitFormalParameterDeclaration(FormalParameterDeclaration declaration, object argument);

        object VisitRange(Range range, object argument);

        object VisitSet(Set set, object argument);

        object VisitSetElement(SetElement element, object argument);

        object VisitVariableStructure(VariableStructure variableStructure, object argument);

        /// <summary>
        /// The method is generic so that one method serves lists of any node kind, and the
        /// constraint keeps each element visitable. PrinterVisitor treats a string argument here as
        /// the separator between elements.
        /// </summary>
        object VisitListNode<TElement>(ListNode<TElement> list, object argument)
            where TElement : Node;

        object VisitModule(Module module, object argument);

        object VisitProgram(Program program, object argument);

        object VisitScriptSample(ScriptSample sample, object argument);

        object VisitScriptMethod(ScriptMethod method, object argument);

        object VisitScriptCycle(ScriptCycle cycle, object argument);

        object VisitCycleBody(CycleBody body, object argument);

        object VisitTypeDeclaration(TypeDeclaration declaration, object argument);

        object VisitConstantDeclarationSection(ConstantDeclarationSection declaration, object argument);

        object VisitConstantDeclaration(ConstantDeclaration declaration, object argument);

        object VisitVariableDeclarationSection(VariableDeclarationSection declaration, object argument);

        object VisitVariableDeclarationGroup(VariableDeclarationGroup declaration, object argument);

        object VisitVariableDeclaration(VariableDeclaration declaration, object argument);

        object VisitDeclarationSection(DeclarationSection declaration, object argument);

        /// <summary>
        /// Despite the method name, the node type is SchedulerDirectiveDeclaration. The list that
        /// holds these goes to VisitSchedulerDeclarationSection.
        /// </summary>
        object VisitSchedulerDeclaration(SchedulerDirectiveDeclaration directiveDeclaration, object argument);

        object VisitSchedulerDeclarationSection(SchedulerDeclarationSection declaration, object argument);

        /// <summary>
        /// This takes the same node type as VisitVariableDeclaration. PrinterVisitor simply
        /// forwards to that method, so both produce the same output there.
        /// </summary>
        object VisitDeclaration(VariableDeclaration declaration, object argument);

        object VisitSingleCallStatementBody(SingleCallStatementBody body, object argument);

        object VisitStatementBody(StatementBody body, object argument);

        /// <summary>
        /// The second parameter is named statement but plays the role that argument plays in the
        /// other methods.
        /// </summary>
        object VisitCall(Call call, object statement);

        object VisitForStatement(ForStatement forStatement, object argument);

        object VisitIfStatement(IfStatement ifStatement, object argument);

        object VisitAssignement(Assignment assignment, object argument);

        object VisitReturnStatement(ReturnStatement returnStatement, object argument);

        object VisitRaiseStatement(RaiseStatement raiseStatement, object argument);

        object VisitEmptyStatement(EmptyStatement emptyStatement, object argument);

        /// <summary>
        /// The node parameter is named singleArgument so that it stays apart from the pass-through
        /// argument.
        /// </summary>
        object VisitArgument(Argument singleArgument, object argument);

        object VisitVariable(Variable variable, object argument);

        object VisitBlockStatement(BlockStatement blockStatement, object argument);

        object VisitExceptionHandler(ExceptionHandler handler, object argument);

        object VisitIdentifierExpression(IdentifierExpression expression, object argument);

        object VisitQualifiedIdentifierExpression(QualifiedIdentifierExpression expression, object argument);

        object VisitIntegerLiteralExpression(IntegerLiteralExpression expression, object argument);

        object VisitFloatLiteralExpression(FloatLiteralExpression expression, object argument);

        object VisitBooleanLiteralExpression(BooleanLiteralExpression expression, object argument);

        object VisitEnumerationLiteralExpression(EnumerationLiteralExpression expression, object argument);

        object VisitQuantityLiteralExpression(QuantityLiteralExpression expression, object argument);

        object VisitVectorLiteralExpression(VectorLiteralExpression expression, object argument);

        object VisitObjectLiteralExpression(ObjectLiteralExpression expression, object argument);

        object VisitStringLiteralExpression(StringLiteralExpression expression, object argument);

        object VisitBinaryExpression(BinaryExpression expression, object argument);

        object VisitUnaryExpression(UnaryExpression expression, object argument);

        object VisitPrimaryExpression(PrimaryExpression expression, object argument);

        object VisitVariableExpression(VariableExpression expression, object argument);

        object VisitArrayElementExpression(ArrayElementExpression expression, object argument);

        object VisitFunctionCall(FunctionCallExpression expression, object argument);

        object VisitSchedulerDirectiveLiteralExpression(SchedulerDirectiveLiteralExpression expression, object argument);

        /// <summary>
        /// This takes a plain BinaryExpression, like VisitBinaryExpression. PrinterVisitor forwards
        /// it there, so equality is written like any other binary operator.
        /// </summary>
        object VisitEqualityExpression(BinaryExpression expression, object argument);

        object VisitIdentifier(Identifier literal, object argument);

        object VisitEnumerationLiteral(EnumerationLiteral literal, object argument);

        /// <summary>
        /// Both this method and VisitPhysicalUnit take a PhysicalUnit. PrinterVisitor routes this
        /// one to VisitPhysicalUnit, which writes the unit symbol.
        /// </summary>
        object VisitPhysicalUnitLiteral(PhysicalUnit literal, object argument);

        object VisitPhysicalUnit(PhysicalUnit literal, object argument);

        object VisitTypeDenoter(TypeDenoter type, object argument);
    }
}
