/*
 * Draws a rounded rectangle by tracing four corner arcs into one closed path, fills it with the
 * brush when one is given, and then outlines it with a round-capped pen of the given colour.
 */
using System.Drawing;
using System.Drawing.Drawing2D;

namespace CLRTools
{
    public static class GraphicsExtensionMethods
    {
        public static void DrawRoundedRectangle(
            this Graphics aGraphics, 
            Rectangle aRect, 
            int aRadius, 
            Color aOutlineColour, 
            Brush aFillBrush = null)
        {
            // aRect is a copy, so the caller's rectangle is unchanged; the path shrinks by 2 each
            // way, e.g. 100x50 becomes 98x48 before the arcs are placed.
            const int adjustment = 2;
            aRect.Width -= adjustment;
            aRect.Height -= adjustment;

            using (GraphicsPath path = new GraphicsPath())
            {
                // aRadius is the size of each arc's bounding box, so a corner's actual radius is
                // half of it; the arcs run clockwise from the top-left corner.
                path.AddArc(aRect.X, aRect.Y, aRadius, aRadius, 180, 90);
                path.AddArc(aRect.X + aRect.Width - aRadius, aRect.Y, aRadius, aRadius, 270, 90);
                path.AddArc(aRect.X + aRect.Width - aRadius, aRect.Y + aRect.Height - aRadius, aRadius, aRadius, 0, 90);
                path.AddArc(aRect.X, aRect.Y + aRect.Height - aRadius, aRadius, aRadius, 90, 90);
                path.CloseAllFigures();

                // Filling comes first so the outline is drawn on top of it.
                if (aFillBrush != null)
                {
                    aGraphics.FillPath(aFillBrush, path);
                }

                using (Pen borderPen = new Pen(aOutlineColour))
                {
                    borderPen.EndCap = borderPen.StartCap = LineCap.Round;
                    aGraphics.DrawPath(borderPen, path);
                }
            }
        }
    }
}
