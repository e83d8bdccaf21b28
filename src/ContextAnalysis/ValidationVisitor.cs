using System;
using Telbezo.Palplus.SampleLibrary.Visitors;
using Telbezo.Palplus.SampleLibrary.AbstractSyntaxTree;
using Range = Telbezo.Palplus.SampleLibrary.AbstractSyntaxTree.Range;

namespace Telbezo.Palplus.SampleLibrary.ContextAnalysis
{
    /// <summary>TEMPORARY SKELETON: replaced by the real validator.</summary>
    public class ValidationVisitor : IVisitor
    {
        public ValidationVisitor(VisitorEnvironment environment)
        {
            Environment = environment;
        }

        public VisitorEnvironment Environment { get; private set; }

        public object VisitListNode<TElement>(ListNode<TElement> list, object argument) where TElement : Node
        {
            throw new NotImplementedException();
        }

        public void Complete()
        {
        }

        public object VisitHeading(Heading heading, object argument)
        {
            throw new NotImplementedException();
        }

        public object VisitProcedureDeclarationSection(ProcedureDeclarationSection declaration, object argument)
        {
            throw new NotImplementedException();
        }

        public object VisitProcedureDeclaration(ProcedureDeclaration procedure, object argument)
        {
            throw new NotImplementedException();
        }

        public object VisitFormalParameterSection(FormalParameterSection parameterSection, object argument)
        {
            throw new NotImplementedException();
        }

        public object VisitFormalParameterDeclaration(FormalParameterDeclaration declaration, object argument)
        {
            throw new NotImplementedException();
        }

        public object VisitRange(Range range, object argument)
        {
            throw new NotImplementedException();
        }

        public object VisitSet(Set set, object argument)
        {
            throw new NotImplementedException();
        }

        public object VisitSetElement(SetElement element, object argument)
        {
            throw new NotImplementedException();
        }

        public object VisitVariableStructure(VariableStructure variableStructure, object argument)
        {
            throw new NotImplementedException();
        }

        public object VisitModule(Module module, object argument)
        {
            throw new NotImplementedException();
        }

        public object VisitProgram(Program program, object argument)
        {
            throw new NotImplementedException();
        }

        public object VisitScriptSample(ScriptSample sample, object argument)
        {
            throw new NotImplementedException();
        }

        public object VisitScriptMethod(ScriptMethod method, object argument)
        {
            throw new NotImplementedException();
        }

        public object VisitScriptCycle(ScriptCycle cycle, object argument)
        {
            throw new NotImplementedException();
        }

        public object VisitCycleBody(CycleBody body, object argument)
        {
            throw new NotImplementedException();
        }

        public object VisitTypeDeclaration(TypeDeclaration declaration, object argument)
        {
            throw new NotImplementedException();
        }

        public object VisitConstantDeclarationSection(ConstantDeclarationSection declaration, object argument)
        {
            throw new NotImplementedException();
        }

        public object VisitConstantDeclaration(ConstantDeclaration declaration, object argument)
        {
            throw new NotImplementedException();
        }

        public object VisitVariableDeclarationSection(VariableDeclarationSection declaration, object argument)
        {
            throw new NotImplementedException();
        }

        public object VisitVariableDeclarationGroup(VariableDeclarationGroup declaration, object argument)
        {
            throw new NotImplementedException();
        }

        public object VisitVariableDeclaration(VariableDeclaration declaration, object argument)
        {
            throw new NotImplementedException();
        }

        public object VisitDeclarationSection(DeclarationSection declaration, object argument)
        {
            throw new NotImplementedException();
        }

        public object VisitSchedulerDeclaration(SchedulerDirectiveDeclaration directiveDeclaration, object argument)
        {
            throw new NotImplementedException();
        }

        public object VisitSchedulerDeclarationSection(SchedulerDeclarationSection declaration, object argument)
        {
            throw new NotImplementedException();
        }

        public object VisitDeclaration(VariableDeclaration declaration, object argument)
        {
            throw new NotImplementedException();
        }

        public object VisitSingleCallStatementBody(SingleCallStatementBody body, object argument)
        {
            throw new NotImplementedException();
        }

        public object VisitStatementBody(StatementBody body, object argument)
        {
            throw new NotImplementedException();
        }

        public object VisitCall(Call call, object statement)
        {
            throw new NotImplementedException();
        }

        public object VisitForStatement(ForStatement forStatement, object argument)
        {
            throw new NotImplementedException();
        }

        public object VisitIfStatement(IfStatement ifStatement, object argument)
        {
            throw new NotImplementedException();
        }

        public object VisitAssignement(Assignment assignment, object argument)
        {
            throw new NotImplementedException();
        }

        public object VisitReturnStatement(ReturnStatement returnStatement, object argument)
        {
            throw new NotImplementedException();
        }

        public object VisitRaiseStatement(RaiseStatement raiseStatement, object argument)
        {
            throw new NotImplementedException();
        }

        public object VisitEmptyStatement(EmptyStatement emptyStatement, object argument)
        {
            throw new NotImplementedException();
        }

        public object VisitArgument(Argument singleArgument, object argument)
        {
            throw new NotImplementedException();
        }

        public object VisitVariable(Variable variable, object argument)
        {
            throw new NotImplementedException();
        }

        public object VisitBlockStatement(BlockStatement blockStatement, object argument)
        {
            throw new NotImplementedException();
        }

        public object VisitExceptionHandler(ExceptionHandler handler, object argument)
        {
            throw new NotImplementedException();
        }

        public object VisitIdentifierExpression(IdentifierExpression expression, object argument)
        {
            throw new NotImplementedException();
        }

        public object VisitQualifiedIdentifierExpression(QualifiedIdentifierExpression expression, object argument)
        {
            throw new NotImplementedException();
        }

        public object VisitIntegerLiteralExpression(IntegerLiteralExpression expression, object argument)
        {
            throw new NotImplementedException();
        }

        public object VisitFloatLiteralExpression(FloatLiteralExpression expression, object argument)
        {
            throw new NotImplementedException();
        }

        public object VisitBooleanLiteralExpression(BooleanLiteralExpression expression, object argument)
        {
            throw new NotImplementedException();
        }

        public object VisitEnumerationLiteralExpression(EnumerationLiteralExpression expression, object argument)
        {
            throw new NotImplementedException();
        }

        public object VisitQuantityLiteralExpression(QuantityLiteralExpression expression, object argument)
        {
            throw new NotImplementedException();
        }

        public object VisitVectorLiteralExpression(VectorLiteralExpression expression, object argument)
        {
            throw new NotImplementedException();
        }

        public object VisitObjectLiteralExpression(ObjectLiteralExpression expression, object argument)
        {
            throw new NotImplementedException();
        }

        public object VisitStringLiteralExpression(StringLiteralExpression expression, object argument)
        {
            throw new NotImplementedException();
        }

        public object VisitBinaryExpression(BinaryExpression expression, object argument)
        {
            throw new NotImplementedException();
        }

        public object VisitUnaryExpression(UnaryExpression expression, object argument)
        {
            throw new NotImplementedException();
        }

        public object VisitPrimaryExpression(PrimaryExpression expression, object argument)
        {
            throw new NotImplementedException();
        }

        public object VisitVariableExpression(VariableExpression expression, object argument)
        {
            throw new NotImplementedException();
        }

        public object VisitArrayElementExpression(ArrayElementExpression expression, object argument)
        {
            throw new NotImplementedException();
        }

        public object VisitFunctionCall(FunctionCallExpression expression, object argument)
        {
            throw new NotImplementedException();
        }

        public object VisitSchedulerDirectiveLiteralExpression(SchedulerDirectiveLiteralExpression expression, object argument)
        {
            throw new NotImplementedException();
        }

        public object VisitEqualityExpression(BinaryExpression expression, object argument)
        {
            throw new NotImplementedException();
        }

        public object VisitIdentifier(Identifier literal, object argument)
        {
            throw new NotImplementedException();
        }

        public object VisitEnumerationLiteral(EnumerationLiteral literal, object argument)
        {
            throw new NotImplementedException();
        }

        public object VisitPhysicalUnitLiteral(PhysicalUnit literal, object argument)
        {
            throw new NotImplementedException();
        }

        public object VisitPhysicalUnit(PhysicalUnit literal, object argument)
        {
            throw new NotImplementedException();
        }

        public object VisitTypeDenoter(TypeDenoter type, object argument)
        {
            throw new NotImplementedException();
        }

    }
}