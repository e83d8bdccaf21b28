/*
 * Turns a syntax tree back into script text by writing straight to the supplied TextWriter. Each
 * node method describes its output as a sequence of parts handed to Print. Print writes strings,
 * recurses into nested part arrays built by Optional and visits child nodes; Line wraps that in
 * indentation and a newline. The indentation field is the only state, and Block, Section and
 * EndBlock raise and lower it around nested lists. Statements get their trailing ';' or newline
 * from the list that holds them, not from their own visit.
 */
using System.IO;
using System.Linq;
using Telbezo.Palplus.SampleLibrary.AbstractSyntaxTree;

namespace Telbezo.Palplus.SampleLibrary.Visitors
{
    /// <summary>
    /// Writes a syntax tree as script text, one declaration or statement a line, indented by four
    /// spaces a level. The text parses again to a tree with the same print.
    /// </summary>
    public class PrinterVisitor : IVisitor
    {
        private readonly TextWriter writer;
        /// <summary>
        /// Current nesting depth. Indent writes four spaces per level, so depth 2 gives eight
        /// spaces.
        /// </summary>
        private int indentation;

        public PrinterVisitor(TextWriter writer)
        {
            this.writer = writer;
        }

        public object VisitHeading(Heading heading, object argument)
        {
            // Example: a function f with one parameter and a return type prints as 'function f(p :
            // T) : R;'. A procedure with no parameters and no return type prints 'procedure f;',
            // because the empty parameter section writes nothing and Optional drops the missing
            // return type.
            this.Line(heading.IsFunction ? "function " : "procedure ", heading.Name, heading.FormalParameterSection,
                      Optional(" : ", heading.OptionalReturnType), ";");
            return null;
        }

        public object VisitProcedureDeclarationSection(ProcedureDeclarationSection declaration, object argument)
        {
            return declaration.ProcedureDeclarations.Visit(this);
        }

        public object VisitProcedureDeclaration(ProcedureDeclaration procedure, object argument)
        {
            // The heading writes its own line, then the declarations follow, then the begin/end
            // body. Print skips any part that is null.
            this.Print(procedure.Heading, procedure.DeclarationSection, procedure.StatementBody);
            return null;
        }

        public object VisitFormalParameterSection(FormalParameterSection parameterSection, object argument)
        {
            // An empty parameter list writes no parentheses at all, so a parameterless heading
            // ends right after the name.
            if (parameterSection.FormalParameters.List.Count > 0)
            {
                this.writer.Write("(");
                // This passes '; ' as the separator, overriding the ', ' that Print would use, so
                // parameters print as 'a : T; b : U'.
                parameterSection.FormalParameters.Visit(this, "; ");
                this.writer.Write(")");
            }
            return null;
        }

        public object VisitFormalParameterDeclaration(FormalParameterDeclaration declaration, object argument)
        {
            // A default value follows ' = ', unlike variable initializers, which follow ' := '.
            this.Print(declaration.IsMandatory ? "mandatory " : null, declaration.Name, " : ", declaration.TypeDenoter,
                       Optional(" = ", declaration.OptionalInitializer));
            return null;
        }

        public object VisitRange(Range range, object argument)
        {
            this.Print("range ", range.LowExpression, " .. ", range.HighExpression);
            return null;
        }

        public object VisitSet(Set set, object argument)
        {
            this.Print("set (", set.Elements, ")");
            return null;
        }

        public object VisitSetElement(SetElement element, object argument)
        {
            if (element.OptionalName != null)
            {
                // The name is printed from the literal itself rather than the expression. It
                // therefore appears without the '#' prefix that an enumeration literal expression
                // gets, and is followed by ': '.
                this.Print(((EnumerationLiteralExpression)element.OptionalName).Literal, ": ");
            }
            this.Print(element.Expression);
            return null;
        }

        public object VisitVariableStructure(VariableStructure variableStructure, object argument)
        {
            // This uses the same 'var' layout as VisitVariableDeclarationSection.
            return this.Section("var", variableStructure.VariableDeclarationGroups);
        }

        /// <summary>
        /// With a separator as argument the elements are written on one line; a statement list is
        /// written one statement a line; other elements write their own lines.
        /// </summary>
        public object VisitListNode<TElement>(ListNode<TElement> list, object argument)
            where TElement : Node
        {
            // Only a string argument counts as a separator. Print passes ', ', while Block visits
            // lists without an argument, so those lists fall through to the line-per-element
            // branches.
            var separator = argument as string;
            for (int i = 0; i < list.List.Count; i++)
            {
                Node element = list.List[i];
                if (separator != null)
                {
                    // The separator goes before every element except the first: elements a, b, c
                    // with ', ' give 'a, b, c'.
                    this.Print(i > 0 ? separator : null, element);
                }
                else if (element is Statement)
                {
                    // A statement's visit writes no indentation or terminator of its own, so both
                    // are added here.
                    this.Indent();
                    element.Visit(this);
                    // These three statement kinds end their own text with 'end', so they get a
                    // bare newline. Every other statement gets ';', including an empty one, which
                    // prints as an indented line holding only ';'.
                    bool compound = element is IfStatement || element is ForStatement || element is BlockStatement;
                    this.writer.WriteLine(compound ? string.Empty : ";");
                }
                else
                {
                    // Declarations and handlers call Line themselves, so nothing is added around
                    // them.
                    element.Visit(this);
                }
            }
            return null;
        }

        public object VisitModule(Module module, object argument)
        {
            this.Line("module ", module.Name);
            this.Block(module.ProcedureDeclarationList);
            // The module's closing 'end' is written without a ';'.
            this.Line("end");
            return null;
        }

        public object VisitProgram(Program program, object argument)
        {
            this.Line("program ", program.Name, Optional(" : ", program.TypeDenoter), ";");
            this.Print(program.DeclarationSection, program.StatementBody);
            return null;
        }

        public object VisitScriptSample(ScriptSample sample, object argument)
        {
            this.Line("sample ", sample.Name, ";");
            this.Print(sample.VariableStructure, sample.Body);
            return null;
        }

        public object VisitScriptMethod(ScriptMethod method, object argument)
        {
            this.Line("method ", method.Name, ";");
            this.Print(method.VariableStructure, method.Body);
            return null;
        }

        public object VisitScriptCycle(ScriptCycle cycle, object argument)
        {
            this.Line("cycle ", cycle.Name, ";");
            return cycle.CycleBody.Visit(this);
        }

        public object VisitCycleBody(CycleBody body, object argument)
        {
            this.Print(body.DeclarationSection, body.StatementBody);
            return null;
        }

        public object VisitTypeDeclaration(TypeDeclaration declaration, object argument)
        {
            this.Line(declaration.Name, " = ", declaration.TypeDenoter, ";");
            return null;
        }

        public object VisitConstantDeclarationSection(ConstantDeclarationSection declaration, object argument)
        {
            return this.Section("const", declaration.ConstantDeclarations);
        }

        public object VisitConstantDeclaration(ConstantDeclaration declaration, object argument)
        {
            // Example: 'N : T = 3;' with a type, or 'N = 3;' when the type is absent.
            this.Line(declaration.Name, Optional(" : ", declaration.TypeDenoter), " = ", declaration.Initializer, ";");
            return null;
        }

        public object VisitVariableDeclarationSection(VariableDeclarationSection declaration, object argument)
        {
            return this.Section("var", declaration.VariableDeclarationGroups);
        }

        public object VisitVariableDeclarationGroup(VariableDeclarationGroup declaration, object argument)
        {
            // The names pass through Print as a list and so are joined with ', ', giving for
            // example 'a, b : T := 0;'.
            this.Line(declaration.VariableDeclarations, " : ", declaration.TypeDenoter,
                      Optional(" := ", declaration.OptionalInitializer), ";");
            return null;
        }

        public object VisitVariableDeclaration(VariableDeclaration declaration, object argument)
        {
            this.Print(declaration.Name);
            return null;
        }

        public object VisitDeclarationSection(DeclarationSection declaration, object argument)
        {
            this.Print(declaration.ConstantDeclarationSection);
            // Sections are written in the fixed order const, type, var, scheduler, procedures. The
            // type list is checked here because Section would visit it directly, whereas Print
            // already skips the other sections when they are null.
            if (declaration.TypeDeclarations != null)
            {
                this.Section("type", declaration.TypeDeclarations);
            }
            this.Print(declaration.VariableDeclarationSection, declaration.SchedulerDeclarationSection,
                       declaration.ProcedureDeclarationSection);
            return null;
        }

        public object VisitSchedulerDeclaration(SchedulerDirectiveDeclaration directiveDeclaration, object argument)
        {
            this.Line(directiveDeclaration.Name, " = ", directiveDeclaration.Expression, ";");
            return null;
        }

        public object VisitSchedulerDeclarationSection(SchedulerDeclarationSection declaration, object argument)
        {
            return this.Section("scheduler", declaration.SchedulerDeclarations);
        }

        public object VisitDeclaration(VariableDeclaration declaration, object argument)
        {
            return this.VisitVariableDeclaration(declaration, argument);
        }

        public object VisitSingleCallStatementBody(SingleCallStatementBody body, object argument)
        {
            // A single-call body still gets begin/end. Its call is written on its own line one
            // level deeper, with no trailing ';'.
            this.Line("begin");
            this.indentation++;
            this.Line(body.Call);
            this.indentation--;
            this.Line("end");
            return null;
        }

        public object VisitStatementBody(StatementBody body, object argument)
        {
            this.Line("begin");
            // Block visits the statements without a separator, so each goes on its own line with
            // its terminator.
            this.Block(body.Statements);
            this.Line("end");
            return null;
        }

        public object VisitCall(Call call, object statement)
        {
            this.Print(call.Identifier, "(", call.Arguments, ")");
            return null;
        }

        public object VisitForStatement(ForStatement forStatement, object argument)
        {
            // The header ends at 'do' with no newline; EndBlock ends the line. Example: 'for i :=
            // 1 to n step 2 do', with the ' step ...' part left out when there is no step
            // expression.
            this.Print("for ", forStatement.Assignement, " to ", forStatement.HighExpression,
                       Optional(" step ", forStatement.OptionalStepExpression), " do");
            this.EndBlock(forStatement.Statements);
            return null;
        }

        public object VisitIfStatement(IfStatement ifStatement, object argument)
        {
            this.Print("if ", ifStatement.GuardExpression, " then");
            // With an else branch, the then statements sit between 'then' and 'else' with no 'end'
            // of their own, and a single 'end' after the else statements closes the whole
            // statement. Without an else branch, EndBlock writes the then statements and that
            // closing 'end'.
            if (ifStatement.OptionalElseStatements != null)
            {
                this.writer.WriteLine();
                this.Block(ifStatement.ThenStatements);
                this.Indent();
                // 'else' is written without a newline; EndBlock supplies it.
                this.writer.Write("else");
                this.EndBlock(ifStatement.OptionalElseStatements);
            }
            else
            {
                this.EndBlock(ifStatement.ThenStatements);
            }
            return null;
        }

        public object VisitAssignement(Assignment assignment, object argument)
        {
            this.Print(assignment.Variable, " := ", assignment.Expression);
            return null;
        }

        public object VisitReturnStatement(ReturnStatement returnStatement, object argument)
        {
            this.Print("return ", returnStatement.Expression);
            return null;
        }

        public object VisitRaiseStatement(RaiseStatement raiseStatement, object argument)
        {
            // When a message is present, it is written between double quotes after a space;
            // otherwise only 'raise' and the identifier appear.
            this.Print("raise ", raiseStatement.Identifier, raiseStatement.Message == null ? null : " \"" + raiseStatement.Message.String + "\"");
            return null;
        }

        public object VisitEmptyStatement(EmptyStatement emptyStatement, object argument)
        {
            // Writes nothing; the enclosing statement list still adds the indentation and the ';'.
            return null;
        }

        public object VisitArgument(Argument singleArgument, object argument)
        {
            // Optional is called with the name first here, so a named argument prints 'p = expr'
            // and a positional one prints only its expression.
            this.Print(singleArgument.IsNamedArgument() ? Optional(singleArgument.ParameterName, " = ") : null, singleArgument.ArgumentExpression);
            return null;
        }

        public object VisitVariable(Variable variable, object argument)
        {
            this.Print(variable.Name);
            return null;
        }

        public object VisitBlockStatement(BlockStatement blockStatement, object argument)
        {
            // No indentation comes before 'begin' because the statement list has already indented
            // the line. A critical block opens with 'critical begin'.
            this.writer.WriteLine(blockStatement.Critical ? "critical begin" : "begin");
            this.Block(blockStatement.Statements);
            // The except part is written when there is at least one handler in the list or a
            // common handler.
            if (blockStatement.ExceptionHandlers.List.Count > 0 || blockStatement.CommonExceptionHandler != null)
            {
                this.Line("except");
                this.Block(blockStatement.ExceptionHandlers);
                // The common handler is raised one level by hand because Print, unlike Block, does
                // not change the indentation. Print also skips the handler when it is null.
                this.indentation++;
                this.Print(blockStatement.CommonExceptionHandler);
                this.indentation--;
            }
            this.Indent();
            // 'end' is left without a newline; the statement list that holds this block ends the
            // line.
            this.writer.Write("end");
            return null;
        }

        public object VisitExceptionHandler(ExceptionHandler handler, object argument)
        {
            // A handler with identifiers opens with 'on A, B do', the names joined by Print's ',
            // '. A handler without any opens with 'else'.
            if (handler.Identifiers.List.Count > 0)
            {
                this.Line("on ", handler.Identifiers, " do");
            }
            else
            {
                this.Line("else");
            }
            this.Block(handler.Statements);
            return null;
        }

        public object VisitIdentifierExpression(IdentifierExpression expression, object argument)
        {
            return expression.Identifier.Visit(this);
        }

        public object VisitQualifiedIdentifierExpression(QualifiedIdentifierExpression expression, object argument)
        {
            // The parts are joined with '.', as in 'a.b.c'.
            return expression.IdentifierList.Visit(this, ".");
        }

        public object VisitIntegerLiteralExpression(IntegerLiteralExpression expression, object argument)
        {
            // Integer, float and boolean literals are written from their stored source text, with
            // no reformatting.
            this.writer.Write(expression.Literal.String);
            return null;
        }

        public object VisitFloatLiteralExpression(FloatLiteralExpression expression, object argument)
        {
            this.writer.Write(expression.Literal.String);
            return null;
        }

        public object VisitBooleanLiteralExpression(BooleanLiteralExpression expression, object argument)
        {
            this.writer.Write(expression.Literal.String);
            return null;
        }

        public object VisitEnumerationLiteralExpression(EnumerationLiteralExpression expression, object argument)
        {
            // The '#' marks an enumeration literal in the text; a set element's name is written
            // without it.
            this.Print("#", expression.Literal);
            return null;
        }

        public object VisitQuantityLiteralExpression(QuantityLiteralExpression expression, object argument)
        {
            // The output is the number, a space, then the unit symbol; for example, number 5 and
            // symbol s give '5 s'.
            this.Print(expression.Number.String, " ", expression.Unit);
            return null;
        }

        public object VisitVectorLiteralExpression(VectorLiteralExpression expression, object argument)
        {
            this.Print("(", expression.X, ", ", expression.Y, ", ", expression.Z, ")");
            return null;
        }

        public object VisitObjectLiteralExpression(ObjectLiteralExpression expression, object argument)
        {
            // A missing name prints as the keyword 'none'; otherwise the name follows '@'.
            this.writer.Write(expression.Name == null ? "none" : "@" + expression.Name.String);
            return null;
        }

        public object VisitStringLiteralExpression(StringLiteralExpression expression, object argument)
        {
            this.writer.Write("\"" + expression.Literal.String + "\"");
            return null;
        }

        public object VisitBinaryExpression(BinaryExpression expression, object argument)
        {
            // Only spaces are added around the operator and no parentheses are written, so
            // grouping in the output comes only from PrimaryExpression nodes.
            this.Print(expression.LeftOperand, " " + expression.OperatorLiteral + " ", expression.RightOperand);
            return null;
        }

        public object VisitUnaryExpression(UnaryExpression expression, object argument)
        {
            // Only LogicalNot gets a space between operator and operand; any other unary operator
            // is written directly against its operand.
            this.Print(expression.OperatorLiteral, expression.Operation == Operation.LogicalNot ? " " : null, expression.Operand);
            return null;
        }

        public object VisitPrimaryExpression(PrimaryExpression expression, object argument)
        {
            this.Print("(", expression.Expression, ")");
            return null;
        }

        public object VisitVariableExpression(VariableExpression expression, object argument)
        {
            return expression.Name.Visit(this);
        }

        public object VisitArrayElementExpression(ArrayElementExpression expression, object argument)
        {
            this.Print(expression.Array, "[", expression.IndexExpression, "]");
            return null;
        }

        public object VisitFunctionCall(FunctionCallExpression expression, object argument)
        {
            return expression.Call.Visit(this);
        }

        public object VisitSchedulerDirectiveLiteralExpression(SchedulerDirectiveLiteralExpression expression, object argument)
        {
            // Example: identifiers a and b print as '$a.b'.
            this.writer.Write("$" + string.Join(".", expression.Literal.Select(i => i.String)));
            return null;
        }

        public object VisitEqualityExpression(BinaryExpression expression, object argument)
        {
            return this.VisitBinaryExpression(expression, argument);
        }

        public object VisitIdentifier(Identifier literal, object argument)
        {
            this.writer.Write(literal.String);
            return null;
        }

        public object VisitEnumerationLiteral(EnumerationLiteral literal, object argument)
        {
            this.writer.Write(literal.String);
            return null;
        }

        public object VisitPhysicalUnitLiteral(PhysicalUnit literal, object argument)
        {
            return this.VisitPhysicalUnit(literal, argument);
        }

        public object VisitPhysicalUnit(PhysicalUnit literal, object argument)
        {
            this.writer.Write(literal.Symbol);
            return null;
        }

        public object VisitTypeDenoter(TypeDenoter type, object argument)
        {
            // Example: a name T with a range prints as 'T range 1 .. 10'. A missing range or set
            // contributes nothing.
            this.Print(type.Name, Optional(" ", type.OptionalRange), Optional(" ", type.OptionalSet));
            return null;
        }

        /// <summary>
        /// The parts, or null when the node is null.
        /// </summary>
        private static object[] Optional(object first, object second)
        {
            // The result is an array that Print flattens, or null so that Print skips both parts.
            // For example, Optional(" : ", null) drops the label along with the missing node.
            return first == null || second == null ? null : new[] { first, second };
        }

        /// <summary>
        /// Writes text parts as they are and nodes (with ", " between list elements); skips nulls.
        /// </summary>
        private void Print(params object[] parts)
        {
            foreach (object part in parts)
            {
                // Every node is visited with ', ' as its argument. Only list nodes read it, so a
                // list written through Print comes out on one line joined by commas.
                if (part is Node)
                {
                    ((Node)part).Visit(this, ", ");
                }
                else if (part is object[])
                {
                    // Nested arrays, such as those built by Optional, are flattened by recursion.
                    this.Print((object[])part);
                }
                else if (part != null)
                {
                    // Any other non-null part, such as literal text, is written through the
                    // writer's Write(object).
                    this.writer.Write(part);
                }
            }
        }

        private void Line(params object[] parts)
        {
            this.Indent();
            this.Print(parts);
            this.writer.WriteLine();
        }

        private void Indent()
        {
            this.writer.Write(new string(' ', 4 * this.indentation));
        }

        /// <summary>
        /// The keyword on its own line, then the list one level deeper.
        /// </summary>
        private object Section(string keyword, Node list)
        {
            // Example: Section("var", groups) writes 'var' at the current depth and then each
            // group one level deeper.
            this.Line(keyword);
            this.Block(list);
            return null;
        }

        private void Block(Node list)
        {
            this.indentation++;
            // The list is visited without an argument, so it writes one element or statement per
            // line rather than a comma-joined line.
            list.Visit(this);
            this.indentation--;
        }

        /// <summary>
        /// Ends the current line, writes the statements one level deeper and then <c>end</c>.
        /// </summary>
        private void EndBlock(Node statements)
        {
            // This ends the header line that the caller left open, for example after 'do' or
            // 'else'.
            this.writer.WriteLine();
            this.Block(statements);
            this.Indent();
            // No newline or ';' follows 'end'; the enclosing statement list writes the newline.
            this.writer.Write("end");
        }
    }
}
