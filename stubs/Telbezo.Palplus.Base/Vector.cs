// Stand-in for the product's base library (Telbezo.Palplus.Base.Mathematics): a 3D vector whose
// members X, Y and Z are read by name.
using System;
using System.Globalization;

namespace Telbezo.Palplus.Base.Mathematics
{
    public sealed class Vector : IComparable<Vector>, IEquatable<Vector>
    {
        public Vector(double x, double y, double z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public double X { get; private set; }
        public double Y { get; private set; }
        public double Z { get; private set; }

        public object GetMemberValue(string member)
        {
            switch (member)
            {
                case "X": return X;
                case "Y": return Y;
                case "Z": return Z;
            }
            throw new ArgumentException(string.Format(CultureInfo.InvariantCulture, "Vector has no member '{0}'.", member));
        }

        /// <summary>The script data type of a member: each one is a Float.</summary>
        public string GetMemberDataType(string member)
        {
            GetMemberValue(member);
            return "Float";
        }

        public int CompareTo(Vector other)
        {
            return other == null ? 1 : Length().CompareTo(other.Length());
        }

        private double Length() { return Math.Sqrt(X * X + Y * Y + Z * Z); }

        public bool Equals(Vector other) { return other != null && X == other.X && Y == other.Y && Z == other.Z; }
        public override bool Equals(object obj) { return Equals(obj as Vector); }
        public override int GetHashCode() { return X.GetHashCode() ^ Y.GetHashCode() ^ Z.GetHashCode(); }

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "({0}, {1}, {2})", X, Y, Z);
        }
    }
}
