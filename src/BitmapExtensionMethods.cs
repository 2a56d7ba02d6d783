/*
 * Scales a bitmap to a given size by drawing it into a new bitmap, with Resize as the
 * extension-method form of ResizeBitmap.
 */
using System.Drawing;

namespace CLRTools
{
    public static class BitmapExtensionMethods
    {
        public static Bitmap ResizeBitmap(Bitmap aBmp, uint aWidth, uint aHeight)
        {
            // The caller owns and must dispose the new bitmap; the source bitmap is left
            // untouched.
            Bitmap result = new Bitmap((int)aWidth, (int)aHeight);
            using (Graphics g = Graphics.FromImage(result))
            {
                g.DrawImage(aBmp, 0, 0, aWidth, aHeight);
            }

            return result;
        }

        public static Bitmap Resize(this Bitmap aThis, uint aWidth, uint aHeight)
        {
            return ResizeBitmap(aThis, aWidth, aHeight);
        }
    }
}
