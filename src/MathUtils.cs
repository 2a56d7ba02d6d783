/*
 * Provides integer word extraction and integer colour conversion between a 0..255 RGB scale and a
 * 0..240 HLS scale. Both conversions round by adding half the divisor before each integer
 * division. HLStoRGB builds a low value n1 and a high value n2 from lightness and saturation, then
 * samples HueToRGB at three hues spaced a third of the circle apart.
 */
using System;

namespace CLRTools
{
    /// <summary>
    /// Utilities for math calculations, RGB/HLS conversions, bit manipuluation
    /// </summary>
    public static class MathUtils
    {
        /// <summary>Floating point comparison tolerance</summary>
        public static double Tolerance  = 0.000001;    // floating point compare
        /// <summary>numeric range for HLS value</summary>
        public static byte  HLSMAX      = 240;
        /// <summary>numeric range for RGB value</summary>
        public static byte  RGBMAX      = 255;
        /// <summary>
        /// Hue reported for greys: 240 * 2 / 3 = 160, computed once when the class is initialised
        /// from HLSMAX's initial value.
        /// </summary>
        private static int UNDEFINED    = HLSMAX * 2 / 3;
           
        /// <summary>
        /// Return the hiword word component (as an int) from an integer.
        /// </summary>
        public static int HiWord(int n)
        {
            // Shifts right by 16 and then masks, so the sign bit is not carried: HiWord(-1) is
            // 0xFFFF, that is 65535, not -1.
            return (n >> 0x10) & 0xffff;
        }
        /// <summary>
        /// Return the hiword word component (as an int) from an integer pointer.
        /// </summary>
        public static int HiWord(IntPtr n)
        {
            // Going through long avoids the overflow exception that a direct IntPtr-to-int cast
            // throws for values wider than 32 bits. The long-to-int cast then keeps the low 32
            // bits in the default unchecked context.
            return HiWord( (int)(long)n );
        }

        /// <summary>
        /// Return the loword word component (as an int) from an integer.
        /// </summary>
        public static int LoWord(int n)
        {
            // LoWord(0x12345678) is 0x5678.
            return n & 0xffff;
        }

        /// <summary>
        /// Return the loword word component (as an int) from an integer pointer.
        /// </summary>
        public static int LoWord(IntPtr n)
        {
            return LoWord( (int)(long)n );
        }

        /// <summary>
        /// Utility routine for converting RGB values to HLS. Algorithm courtesy of Windows
        /// </summary>
        /// <param name="r">Red</param>
        /// <param name="g">Green</param>
        /// <param name="b">Blue</param>
        /// <param name="H">Hue, range = 0..HLSMAX</param>
        /// <param name="L">Luminance, range = 0..HLSMAX</param>
        /// <param name="S">Saturation, range = 0..HLSMAX</param>
        public static void RGBtoHLS(byte r, byte g, byte b, out int H, out int L, out int S)
        {
	        // calculate lightness
	        byte lMax = Math.Max(Math.Max(r, g), b);
	        byte lMin = Math.Min(Math.Min(r, g), b);
	        // Lightness is (max+min)*240/510, rounded. For pure red (255,0,0) this is
	        // (255*240+255)/510 = 120.
	        L = ((lMax + lMin) * HLSMAX + RGBMAX) / ( 2 * RGBMAX);

	        // calculate saturation
	        if (lMax == lMin)
	        {
		        // achromatic case
		        S = 0;
                // hue is undefined
                H = UNDEFINED;
	        }
	        else
	        {
		        // chromatic case
		        // saturation
		        if (L <= HLSMAX / 2)
			        S = ((lMax - lMin) * HLSMAX + ((lMax + lMin) / 2)) / (lMax + lMin);
		        else
			        S = ((lMax - lMin) * HLSMAX + ((2 * RGBMAX - lMax - lMin) / 2))
				         / (2 * RGBMAX - lMax - lMin);

		        // hue
                int rr = (((lMax - r) * (HLSMAX / 6)) + ((lMax - lMin) / 2)) / (lMax - lMin);
                int gg = (((lMax - g) * (HLSMAX / 6)) + ((lMax - lMin) / 2)) / (lMax - lMin);
                int bb = (((lMax - b) * (HLSMAX / 6)) + ((lMax - lMin) / 2)) / (lMax - lMin);
		        // rr, gg and bb measure how far each channel lies below the maximum, in sixths of
		        // the hue circle (40 units each). For pure red, rr=0 and gg=bb=40, so H = bb-gg =
		        // 0. For pure green, H = 80+rr-bb = 80+40-40 = 80.
		        if (r == lMax)
			        H = bb - gg;
		        else if (g == lMax)
			        H = HLSMAX / 3 + rr - bb;
		        else
			        H = 2 * HLSMAX / 3 + gg - rr;
		        // Wraps the hue into 0..240. For magenta (255,0,255), H comes out as 0-40 = -40
		        // and becomes 200.
		        if (H < 0)
			        H = H + HLSMAX;
		        if (H > HLSMAX)
			        H = H - HLSMAX;
	        }
        }

        /// <summary>
        /// Piecewise-linear ramp over the hue circle: it rises from n1 to n2 over 0..40, stays at
        /// n2 up to 120, falls back over 120..160, and is n1 beyond that. The single wrap is enough
        /// for the ±80 offsets that HLStoRGB adds.
        /// </summary>
        private static int HueToRGB(int n1, int n2, int hue)
        {
            if (hue < 0)
			    hue += HLSMAX;

		    if (hue > HLSMAX)
			    hue -= HLSMAX;

		    if (hue < (HLSMAX / 6))
			    return (n1 + (((n2 - n1) * hue + (HLSMAX / 12)) / (HLSMAX / 6)));
		    if (hue < (HLSMAX / 2))
			    return (n2);

		    if (hue < ((HLSMAX * 2) / 3))
			    return (n1 + (((n2 - n1) * (((HLSMAX * 2) / 3) - hue) + (HLSMAX / 12)) / (HLSMAX / 6)));
		    else
			    return (n1);
        }

        /// <summary>
        /// Utility routine for converting HLS to RGB
        /// </summary>
        /// <param name="hue">Hue, range = 0..HLSMAX</param>
        /// <param name="lum">Luminance, range = 0..HLSMAX</param>
        /// <param name="sat">Saturation, range = 0..HLSMAX</param>
        /// <param name="R">Red</param>
        /// <param name="G">Green</param>
        /// <param name="B">Blue</param>
        public static void HLStoRGB(int hue, int lum, int sat, out byte R, out byte G, out byte B)
        {
            // Saturation 0 gives a grey. Lightness 120 gives (120*255)/240 = 127 on every channel,
            // truncated rather than rounded.
            if (sat == 0)
	        {
		        // achromatic case
		        R = G = B = (byte)((lum * RGBMAX) / HLSMAX);
	        }
	        else
	        {
		        // chromatic case
                int n1, n2;
		        // set up magic numbers
		        if (lum <= (HLSMAX/2))
                    n2 = (lum * (HLSMAX + sat) + (HLSMAX / 2)) / HLSMAX;
		        else
			        n2 = lum + sat - (lum * sat + (HLSMAX / 2)) / HLSMAX;
		        // n2 is the top value and n1 = 2*lum - n2 the bottom one, both on the 0..240
		        // scale. For example, lum 120 and sat 240 give n2 = (120*480+120)/240 = 240 and n1
		        // = 0.
		        n1 = 2 * lum - n2;

		        // get RGB, change units from HLSMAX to RGBMAX
		        R = (byte)((HueToRGB(n1, n2, hue + (HLSMAX / 3)) * RGBMAX + (HLSMAX / 2))/HLSMAX);
		        // Scales back to 0..255 with rounding. With hue 0 and the values above, G samples
		        // hue 0 and gets 0, R samples hue 80 and gets 240, which scales to 255, and B's
		        // hue -80 wraps to 160 and gets 0, so the result is pure red.
		        G = (byte)((HueToRGB(n1, n2, hue) * RGBMAX + (HLSMAX / 2)) / HLSMAX);
		        B = (byte)((HueToRGB(n1, n2, hue - (HLSMAX / 3)) * RGBMAX + (HLSMAX / 2)) / HLSMAX);
	        }
        }
    }
}
