/*
 * Lists the operators stored in BinaryExpression.Operation; the members take implicit values from
 * 0 in declaration order, so reordering them changes those values.
 */
namespace Telbezo.Palplus.SampleLibrary.AbstractSyntaxTree
{
    /// <summary>
    /// The operators of expressions.
    /// </summary>
    public enum Operation
    {
        Addition,
        Subtraction,
        Multiplication,
        Division,
        Equal,
        NotEqual,
        Less,
        LessOrEqual,
        Greater,
        GreaterOrEqual,
        LogicalAnd,
        LogicalOr,
        LogicalNot,
        Negation,
        Is
    }
}
