/*
 * Extension methods that test doubles for zero or for closeness within a tolerance.
 */
using System;

namespace CLRTools
{
    public static class DoubleExtensionMethods
    {
        public static bool IsCloseToZero(this double aThis)
        {
            if (aThis == 0)
            {
                return true;
            }
            // 1e-323 is below the smallest normal double, so only zero and the smallest subnormal
            // values pass.
            return (Math.Abs(aThis) < 1e-323);
        }

        public static bool IsApprox(this double aThis, double aCompareTo, double aTolerance)
        {
            if (aThis == aCompareTo)
            {
                return true;
            }
            // Bounds are exclusive: with tolerance 0.1, comparing 1.1 to 1.0 gives false while
            // 1.09 gives true.
            if (((aCompareTo - aTolerance) < aThis) && ((aCompareTo + aTolerance) > aThis))
            {
                return true;
            }
            return false;
        }

        public static bool IsApprox(this double aThis, double aCompareTo)
        {
            return IsApprox(aThis, aCompareTo, 0.00001);
        }
    }
}
