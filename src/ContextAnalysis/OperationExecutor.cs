using System;
using System.Globalization;
using Telbezo.Palplus.Base;
using Telbezo.Palplus.Base.Mathematics;
using Telbezo.Palplus.Base.Units;
using Telbezo.Palplus.SampleLibrary.AbstractSyntaxTree;
using Telbezo.Palplus.SampleLibrary.AbstractSyntaxTree.Helper;

namespace Telbezo.Palplus.SampleLibrary.ContextAnalysis
{
    /// <summary>
    /// Computes the operators on script values: int and double, quantities in SI units (a
    /// percentage as a number), strings, booleans, vectors and machine objects. An integer
    /// division by zero throws DivideByZeroException; a floating one gives infinity.
    /// </summary>
    public static class OperationExecutor
    {
        /// <summary>
        /// Comparisons and 'is' return before the null-to-empty-string step, so Equal still sees a
        /// null as null.
        /// </summary>
        public static object Do(Operation operation, object left, object right)
        {
            switch (operation)
            {
                case Operation.LogicalAnd:
                    // Both operands are already evaluated, so no script short-circuiting happens
                    // here; each must be a boxed bool or the cast throws.
                    return (bool)left && (bool)right;
                case Operation.LogicalOr:
                    return (bool)left || (bool)right;
                case Operation.Equal:
                    return AreEqual(left, right);
                case Operation.NotEqual:
                    return !AreEqual(left, right);
                case Operation.Less:
                    return Compare(left, right) < 0;
                case Operation.LessOrEqual:
                    return Compare(left, right) <= 0;
                case Operation.Greater:
                    return Compare(left, right) > 0;
                case Operation.GreaterOrEqual:
                    return Compare(left, right) >= 0;
                case Operation.Is:
                    // The right operand holds a type name: 3 is Integer gives true, but 3.0 is
                    // Integer gives false.
                    return DataTypeOf(left) == (string)right;
            }

            // The runner passes an empty string as null, so beside a string null is "".
            if (left is string || right is string)
            {
                left = left ?? string.Empty;
                right = right ?? string.Empty;
            }
            if (left is string && right is string && operation == Operation.Addition)
            {
                return (string)left + (string)right;
            }
            if (left is int && right is int)
            {
                // Two ints stay int, so 7 / 2 gives 3 and 7 / 0 throws.
                return Arithmetic(operation, (int)left, (int)right);
            }
            var leftVector = left as Vector;
            var rightVector = right as Vector;
            if (leftVector != null || rightVector != null)
            {
                // The operand that is not a vector is passed as the number; when both are vectors
                // it is ignored.
                return VectorArithmetic(operation, leftVector, rightVector, leftVector != null ? right : left);
            }
            var leftQuantity = left as Quantity;
            var rightQuantity = right as Quantity;
            // A percentage counts as a number (50 % is 0.5), except in a sum or difference of two percentages.
            if (!(IsPercentage(leftQuantity) && IsPercentage(rightQuantity) && operation <= Operation.Subtraction))
            {
                leftQuantity = IsPercentage(leftQuantity) ? null : leftQuantity;
                rightQuantity = IsPercentage(rightQuantity) ? null : rightQuantity;
            }
            double result = Arithmetic(operation, ToDouble(left), ToDouble(right));
            // Two real quantities multiplied or divided lose their units, so 6 m / 2 s gives the
            // plain double 3.
            if (leftQuantity != null && rightQuantity != null && (operation == Operation.Division || operation == Operation.Multiplication))
            {
                return result;
            }
            // The left operand's SI unit wins, then the right's, so the result is always in SI
            // rather than the written unit.
            var unit = leftQuantity != null ? leftQuantity.Unit.SIUnit : rightQuantity != null ? rightQuantity.Unit.SIUnit : null;
            // With no quantity involved, as in 1 + 2.5, the result is the plain double 3.5.
            return unit != null ? (object)new Quantity(result, unit) : result;
        }

        public static object Do(Operation operation, object operand)
        {
            if (operation == Operation.LogicalNot)
            {
                return !(bool)operand;
            }
            if (operand is int)
            {
                return -(int)operand;
            }
            var quantity = operand as Quantity;
            if (quantity != null)
            {
                // Unlike the binary operators, negation keeps the written unit and the value in
                // that unit.
                return new Quantity(-quantity.ValueUnit, quantity.Unit);
            }
            var vector = operand as Vector;
            if (vector != null)
            {
                return new Vector(-vector.X, -vector.Y, -vector.Z);
            }
            // Doubles, numeric strings and null (read as 0) all end up here.
            return -ToDouble(operand);
        }

        /// <summary>The arithmetic operators on ints (a division by zero throws) or doubles.</summary>
        private static T Arithmetic<T>(Operation operation, T left, T right) where T : System.Numerics.INumber<T>
        {
            // Generic math lets one body serve int and double; int division truncates and throws
            // on zero, while double division gives infinity or NaN.
            switch (operation)
            {
                case Operation.Addition:
                    return left + right;
                case Operation.Subtraction:
                    return left - right;
                case Operation.Multiplication:
                    return left * right;
                case Operation.Division:
                    return left / right;
            }
            throw new InvalidOperationException(string.Format(CultureInfo.InvariantCulture, "'{0}' is no arithmetic operation.", operation));
        }

        private static Vector VectorArithmetic(Operation operation, Vector left, Vector right, object number)
        {
            if (left != null && right != null)
            {
                // Two vectors combine component by component: (1,2,3) * (2,2,2) gives (2,4,6).
                return new Vector(Arithmetic(operation, left.X, right.X), Arithmetic(operation, left.Y, right.Y), Arithmetic(operation, left.Z, right.Z));
            }
            Vector vector = left ?? right;
            double factor = ToDouble(number);
            // Each component is combined with the number's SI value as the second operand.
            return new Vector(Arithmetic(operation, vector.X, factor), Arithmetic(operation, vector.Y, factor), Arithmetic(operation, vector.Z, factor));
        }

        /// <summary>A number's value; a quantity's value in SI.</summary>
        private static double ToDouble(object value)
        {
            var quantity = value as Quantity;
            // Convert reads int, double, bool and numeric strings with the invariant culture, and
            // gives 0 for null.
            return quantity != null ? quantity.ValueSI : Convert.ToDouble(value, CultureInfo.InvariantCulture);
        }

        private static bool IsPercentage(Quantity quantity)
        {
            // A quantity counts as a percentage when the SI symbol of its unit is 1.
            return quantity != null && AbstractSyntaxTree.Type.GetQuantityType(quantity.Unit.Symbol) == Data.Percentage;
        }

        private static bool IsNumber(object value)
        {
            return value is int || value is double || value is Quantity;
        }

        private static bool AreEqual(object left, object right)
        {
            if (IsNumber(left) && IsNumber(right))
            {
                // Numbers compare by SI value whatever their type, so an int 2 equals a double
                // 2.0.
                return ToDouble(left) == ToDouble(right);
            }
            // Other values use object.Equals, so two nulls are equal and strings compare by
            // content.
            return Equals(left, right);
        }

        private static int Compare(object left, object right)
        {
            if (left is string)
            {
                // An ordinal comparison goes by character code, so "B" sorts before "a".
                return string.CompareOrdinal((string)left, (string)right);
            }
            return ToDouble(left).CompareTo(ToDouble(right));
        }

        /// <summary>The script data type of a value, as the right operand of 'is' names it.</summary>
        private static string DataTypeOf(object value)
        {
            if (value == null)
            {
                return Data.None;
            }
            if (value is int)
            {
                return Data.Integer;
            }
            if (value is double)
            {
                return Data.Float;
            }
            if (value is bool)
            {
                return Data.Boolean;
            }
            if (value is string)
            {
                return Data.String;
            }
            if (value is Vector)
            {
                return Data.Vector;
            }
            var quantity = value as Quantity;
            if (quantity != null)
            {
                // Returns the quantity type, e.g. Length for metres, or null for a unit not in the
                // pool.
                return AbstractSyntaxTree.Type.GetQuantityType(quantity.Unit.Symbol);
            }
            var reference = value as MachineObjectReference;
            return reference != null ? AbstractSyntaxTree.Type.GetScriptObjectTypeDenoter(reference.DescriptionName) : Data.Unknown;
        }
    }
}
