using System;
using System.Collections.Generic;

namespace Brimeto.faCADes_lib
{
    /// <summary>
    /// Values within 0.1 plus the extra tolerance compare as equal, so this order is not transitive
    /// across long chains of near values.
    /// </summary>
    public class DoubleComparer : IComparer<double>
    {
        private double extraTolerance = 0;

        public DoubleComparer() { }
        public DoubleComparer(double extraTolerance) {
            this.extraTolerance = extraTolerance;
        }

        public int Compare(double x, double y)
        {

            if (Utils.AreEqual(x, y, extraTolerance)) return 0;
            else if (Utils.IsLTE(x, y)) return -1;
            else return 1;

        }
    }

    public class DoubleEqualityComparer : IEqualityComparer<double>
    {
        public bool Equals(double x, double y)
        {
            // The hash rounds to one decimal, so values within 0.1 may still hash apart.
            return Utils.AreEqual(x, y, 0);
        }

        public int GetHashCode(double obj)
        {
            return Utils.GetHashCode(obj);
        }
    }

    public class Utils
    {

        /** Small amount used for comparing doubles. */
        public static readonly double ZERO = 0.1;

        /** The precision to which area comparison operations are rounded. */
        public static readonly int DIGITS = 1;

        /// <summary>
        /// Rounds halves away from zero, so 2.5 gives 3 and -2.5 gives -3; the decimal cast throws
        /// on NaN, infinities or magnitudes beyond its range.
        /// </summary>
        public static long d2i(double d)
        {
            return decimal.ToInt64(decimal.Round((decimal)d, MidpointRounding.AwayFromZero));
        }

        /// <summary>
        /// Inclusive: a difference of exactly 0.1 still counts as equal.
        /// </summary>
        public static bool AreEqual(double a, double b, double extraTolerance = 0) => Math.Abs(a - b) <= ZERO + extraTolerance;
        /** Either "a" is greater than "b" or they're the same (to within 0.1) */
        public static bool IsGTE(double a, double b) => a >= (b - ZERO);

        /** Either "a" is less than "b" or they're the same (to within 0.1) */
        public static bool IsLTE(double a, double b) => a <= (b + ZERO);

        /** "a" is greater than "b" and they're not within 0.1 of each other. */
        public static bool IsGT(double a, double b) => !IsLTE(a, b);

        /** "a" is less than "b" and they're not within 0.1 of each other. */
        public static bool IsLT(double a, double b) => !IsGTE(a, b);



        public static int GetHashCode(double obj) => Math.Round(obj, DIGITS, MidpointRounding.AwayFromZero).GetHashCode();
    }
}
