/*
 * List view that keeps a background bitmap apart from whether it is shown. SetBackground stores
 * the bitmap and reapplies the current DrawBackgroundImage setting, which puts the bitmap into
 * BackgroundImage or clears it.
 */
using System.Drawing;
using System.Windows.Forms;

namespace AlnoZa.Controls
{
    /// <summary>
    /// A list view that can show a background picture behind its items.
    /// </summary>
    public class SkinListView : ListView
    {
        private Bitmap background;
        private bool drawBackgroundImage;

        public bool DrawBackgroundImage
        {
            get { return drawBackgroundImage; }
            set
            {
                drawBackgroundImage = value;
                BackgroundImage = value ? background : null;
            }
        }

        public void SetBackground(Bitmap bitmap)
        {
            background = bitmap;
            DrawBackgroundImage = drawBackgroundImage;
        }

        public void Refresh(bool itemsOnly)
        {
            // Invalidate only queues a repaint, while Refresh repaints the control and its
            // children at once.
            if (itemsOnly)
                Invalidate();
            else
                Refresh();
        }
    }
}
