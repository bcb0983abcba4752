using System.Drawing;

namespace AlnoZa.Utils
{
    public static class GraphicsUtils
    {
        /// <summary>
        /// The part of the bitmap under the rectangle, or null when there is no bitmap.
        /// </summary>
        public static Bitmap GetBitmapClip(Bitmap source, int x, int y, int width, int height)
        {
            if (source == null)
                return null;
            Rectangle rect = Rectangle.Intersect(new Rectangle(x, y, width, height), new Rectangle(Point.Empty, source.Size));
            if (rect.Width <= 0 || rect.Height <= 0)
                return null;
            return source.Clone(rect, source.PixelFormat);
        }
    }
}
