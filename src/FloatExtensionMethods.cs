/*
 * Float counterpart of the double tolerance comparisons, with the same exclusive bounds.
 */
namespace CLRTools
{
    public static class FloatExtensionMethods
    {
        public static bool IsApprox(this float aThis, float aCompareTo, float aTolerance)
        {
            if (aThis == aCompareTo)
            {
                return true;
            }
            if (((aCompareTo - aTolerance) < aThis) && ((aCompareTo + aTolerance) > aThis))
            {
                return true;
            }
            return false;
        }

        public static bool IsApprox(this float aThis, float aCompareTo)
        {
            // From 256 up, adjacent floats are at least 3.05e-5 apart, more than this default
            // tolerance, so there only equal values match.
            return IsApprox(aThis, aCompareTo, 0.00001F);
        }
    }
}
