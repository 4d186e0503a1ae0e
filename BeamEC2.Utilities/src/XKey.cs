/*
 * Identifies a position along a length together with which side of the section at that point it
 * refers to, and orders such keys by rounded position and then Left before Middle before Right.
 * Equality and hashing use only the stored hash value, while ordering uses KeyString, X_Rounded
 * and the side. Operators compare keys with each other or with a bare Length.
 */
using System;
using System.Buffers.Text;
using System.Reflection.Metadata;
using System.Security.Cryptography;

using MathNet.Numerics;
using MathNet.Numerics.Differentiation;
using UnitsNet;

namespace BeamEC2.Utilities
{
    public readonly partial struct XKey: IComparable<XKey>, IEquatable<XKey>, IComparable
    {
        /// <summary>
        /// Equals and GetHashCode both rely only on this value, so two keys are equal exactly when
        /// it matches.
        /// </summary>
        private readonly int _hashCode;
        
        public static XKey Left(Length x) => new(x, SectionSide.Left);
        public static XKey Center(Length x) => new(x, SectionSide.Middle);
        public static XKey Right(Length x) => new(x, SectionSide.Right);
        public Length X { get; }
        public SectionSide SectionSide { get; }
        public string KeyString { get; }
        
        public Length X_Rounded { get; }

        public override bool Equals(object obj)
        {
            if (obj is XKey other)
                return Equals(other);

            return false;
        }

        public bool Equals(XKey other)
        {
            return _hashCode == other._hashCode;
        }

        public override int GetHashCode() => _hashCode;
        
        public int CompareTo(object obj)
        {
            // A null or non-XKey argument throws instead of returning a result.
            var other = (XKey) obj;
            return CompareTo(other);
        }
        
        public override string ToString() => KeyString;
        
        public int CompareTo(XKey other)
        {
            if (other.KeyString == KeyString)
                return 0;
            
            var xComp = X_Rounded.CompareTo(other.X_Rounded);

            if (xComp == 0)
            {
                if (SectionSide == other.SectionSide)
                    return 0;

                // Example: at the same rounded x, a Middle key compared with Left gives 1, and
                // compared with Right gives -1.
                return SectionSide switch
                {
                    SectionSide.Left => -1,
                    SectionSide.Middle => other.SectionSide == SectionSide.Left ? 1 : -1,
                    SectionSide.Right => 1,
                    _ => throw new ArgumentOutOfRangeException()
                };
            }

            return xComp;
        }




        public static bool operator < (XKey a, XKey b)
            => a.CompareTo(b) < 0;
        
        public static bool operator > (XKey a, XKey b)
            => a.CompareTo(b) > 0;

        public static bool operator <= (XKey a, XKey b)
            => a < b || a.CompareTo(b) == 0;
        
        public static bool operator >= (XKey a, XKey b)
            => a > b || a.CompareTo(b) == 0;
        
        
        /// <summary>
        /// Shifting keeps the side, e.g. Left(1 m) + 0.5 m is Left(1.5 m).
        /// </summary>
        public static XKey operator + (XKey a, Length dx)
            => new(a.X + dx, a.SectionSide);
        
        public static XKey operator - (XKey a, Length dx)
            => new(a.X - dx, a.SectionSide);
        
        
        public static bool operator < (XKey a, Length b)
            => a.X.Millimeters.AlmostEqual(b.Millimeters, 0.01) ? a.SectionSide == SectionSide.Left : a.X < b;
        
        public static bool operator > (XKey a, Length b)
            => a.X.Millimeters.AlmostEqual(b.Millimeters, 0.01) ? a.SectionSide == SectionSide.Right : a.X > b;

        public static bool operator <=(XKey a, Length b)
            => a < b || a.CompareTo(new XKey(b, SectionSide.Middle)) == 0;

        public static bool operator >=(XKey a, Length b)
            => a > b || a.CompareTo(new XKey(b, SectionSide.Middle)) == 0;
    }
}
