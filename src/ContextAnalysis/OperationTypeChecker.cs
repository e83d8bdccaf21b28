using System;
using System.Globalization;
using Telbezo.Palplus.SampleLibrary.AbstractSyntaxTree;
using Telbezo.Palplus.SampleLibrary.AbstractSyntaxTree.Helper;
using Type = Telbezo.Palplus.SampleLibrary.AbstractSyntaxTree.Type;

namespace Telbezo.Palplus.SampleLibrary.ContextAnalysis
{
    /// <summary>
    /// The result type of each operator on each data type of the language; Data.Error where the
    /// operator does not apply.
    /// </summary>
    public static class OperationTypeChecker
    {
        /// <summary>
        /// The result type of a binary operation. Integer with Integer stays Integer; a Float or
        /// Percentage operand makes a number a Float; quantities keep their type under addition
        /// and subtraction, and under multiplication or division by a number; a quantity divided
        /// by one of its own type is a Float. Comparisons give Boolean for operands of one kind,
        /// and = and &lt;&gt; also compare objects, enumerations and none.
        /// </summary>
        public static string GetExpectedResultType(Operation operation, string left, string right)
        {
            switch (operation)
            {
                case Operation.Addition:
                case Operation.Subtraction:
                    if (left == Data.String && right == Data.String)
                    {
                        return operation == Operation.Addition ? Data.String : Data.Error;
                    }
                    return Additive(left, right);
                case Operation.Multiplication:
                case Operation.Division:
                    return Multiplicative(operation, left, right);
                case Operation.Less:
                case Operation.LessOrEqual:
                case Operation.Greater:
                case Operation.GreaterOrEqual:
                    return IsNumber(left) && IsNumber(right) || (left == right && (left == Data.String || Type.IsQuantityType(left))) ||
                           (Type.IsQuantityType(left) && Type.IsQuantityType(right) && (left == Data.Quantity || right == Data.Quantity))
                               ? Data.Boolean : Data.Error;
                case Operation.Equal:
                case Operation.NotEqual:
                    return AreComparable(left, right) ? Data.Boolean : Data.Error;
                case Operation.LogicalAnd:
                case Operation.LogicalOr:
                    return left == Data.Boolean && right == Data.Boolean ? Data.Boolean : Data.Error;
                case Operation.Is:
                    return left != Data.DataType && right == Data.DataType ? Data.Boolean : Data.Error;
            }
            return Data.Error;
        }

        /// <summary>The result type of a unary operation: not on Boolean, negation on numbers, quantities and vectors.</summary>
        public static string GetExpectedResultType(Operation operation, string operand)
        {
            if (operation == Operation.LogicalNot)
            {
                return operand == Data.Boolean ? Data.Boolean : Data.Error;
            }
            if (operation == Operation.Negation && (IsNumber(operand) || Type.IsQuantityType(operand) || Type.IsVectorType(operand)))
            {
                return operand;
            }
            return Data.Error;
        }

        /// <summary>An Integer value as a Float; any other value as it is.</summary>
        public static object ConvertToFloat(object value)
        {
            return value is int ? (object)Convert.ToDouble(value, CultureInfo.InvariantCulture) : value;
        }

        /// <summary>
        /// The value in the wider type where the language widens: an Integer to a Float. Other
        /// values (a quantity, a Float already) are returned as they are.
        /// </summary>
        public static object ToSuperSetValue(System.Type superSetType, object value)
        {
            if (superSetType == typeof(double) && value is int)
            {
                return Convert.ToDouble(value, CultureInfo.InvariantCulture);
            }
            return value;
        }

        private static bool IsNumber(string type)
        {
            return Type.IsNumericType(type) || type == Data.Percentage;
        }

        private static string Additive(string left, string right)
        {
            if (left == Data.Integer && right == Data.Integer)
            {
                return Data.Integer;
            }
            if (IsNumber(left) && IsNumber(right))
            {
                return left == Data.Percentage && right == Data.Percentage ? Data.Percentage : Data.Float;
            }
            if (Type.IsQuantityType(left) && Type.IsQuantityType(right) && (left == right || left == Data.Quantity || right == Data.Quantity))
            {
                return left == Data.Quantity ? right : left;
            }
            return Type.IsVectorType(left) && Type.IsVectorType(right) ? Data.Vector : Data.Error;
        }

        private static string Multiplicative(Operation operation, string left, string right)
        {
            if (IsNumber(left) && IsNumber(right))
            {
                return left == Data.Integer && right == Data.Integer ? Data.Integer : Data.Float;
            }
            if (Type.IsQuantityType(left) && IsNumber(right))
            {
                return left;
            }
            if (IsNumber(left) && Type.IsQuantityType(right) && operation == Operation.Multiplication)
            {
                return right;
            }
            if (operation == Operation.Division && Type.IsQuantityType(left) && left == right && left != Data.Quantity)
            {
                return Data.Float;
            }
            if (Type.IsVectorType(left) && IsNumber(right) || IsNumber(left) && Type.IsVectorType(right) && operation == Operation.Multiplication)
            {
                return Data.Vector;
            }
            return Data.Error;
        }

        private static bool AreComparable(string left, string right)
        {
            return left == right && left != Data.DataType && left != Data.Error
                   || IsNumber(left) && IsNumber(right)
                   || Type.IsQuantityType(left) && Type.IsQuantityType(right) && (left == Data.Quantity || right == Data.Quantity)
                   || left == Data.None && (Type.IsObjectType(right) || right == Data.None)
                   || right == Data.None && Type.IsObjectType(left)
                   || Type.IsObjectType(left) && Type.IsObjectType(right);
        }
    }
}
