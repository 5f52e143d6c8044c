using System;

namespace PELSATIX.Primitives.Extensions
{
    public static class DoubleExtensions
    {
        /// <summary>
        /// The tolerance's sign is ignored here, unlike in AlmostEquals.
        /// </summary>
        public static bool AlmostZero(this double number, double tolerance = NumericTolerance.Default)
        {
            return Math.Abs(number) < Math.Abs(tolerance);
        }

        /// <summary>
        /// Compares if number is greater (or almost equal) to another. Only almost equal if within a certain tolerance.
        /// </summary>
        public static bool GreaterThanORAlmostEquals(this double number, double other, double tolerance = NumericTolerance.Default)
        {
            if (number > other)
                return true;

            return number.AlmostEquals(other, tolerance);
        }

        /// <summary>
        /// Compares if number is greater than another. Numbers that are almost equal, within a certain tolerance, are not greater.
        /// </summary>
        public static bool GreaterThan(this double number, double other, double tolerance = NumericTolerance.Default)
        {
            // The tolerance check runs first, so 1.000001 is not greater than 1 under the default
            // tolerance.
            if (number.AlmostEquals(other, tolerance))
                return false;

            return number > other;
        }

        /// <summary>
        /// Compares if number is less than another. Numbers that are almost equal, within a certain tolerance, are not less.
        /// </summary>
        public static bool LessThan(this double number, double other, double tolerance = NumericTolerance.Default)
        {
            if (number.AlmostEquals(other, tolerance))
                return false;

            return number < other;
        }

        /// <summary>
        /// Compares if number is less (or almost equal) to another. Only almost equal if within a certain tolerance.
        /// </summary>
        public static bool LessThanORAlmostEquals(this double number, double other, double tolerance = NumericTolerance.Default)
        {
            if (number < other)
                return true;

            return number.AlmostEquals(other, tolerance);
        }

        /// <summary>
        /// Compares if two doubles are equal, but allowing for some small difference due to floating point operations, within a certain tolerance.
        /// </summary> 
        public static bool AlmostEquals(this double number, double other, double tolerance = NumericTolerance.Default)
        {
            // The comparison is strict, so a difference exactly equal to the tolerance is not
            // equal; a zero or negative tolerance makes this always false.
            return Math.Abs(number - other) < tolerance;
        }

        public static double RadiansToDegrees(this double radian)
        {
            return radian * 180 / Math.PI;
        }

        public static double DegreesToRadians(this double degree)
        {
            return degree * Math.PI / 180;
        }

        public static string ToFormattedText(this double number, bool withCommas = true, int decimals = 2)
        {
            // "N2" adds group separators and "F2" does not; both use the current culture.
            var format = withCommas ? "N" + decimals.ToString() : "F" + decimals.ToString();
            return number.ToString(format);
        }
    }
}
