/*
 * Owner-drawn combo box whose entries are CustomListItem objects. SetItems fills it, and
 * OnMeasureItem sizes each entry from the two line fonts when DynamicItemHeight is set. OnDrawItem
 * paints the first row and, if there is one, the second row below it. These overrides only run
 * when DrawMode is an owner-draw mode, and OnMeasureItem only for the variable mode.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace AlnoZa.Controls
{
    /// <summary>
    /// A drop-down list whose items show two lines: the first in Line1Font, the second in Line2Font.
    /// </summary>
    public class DoubleCombo : ComboBox
    {
        public bool DynamicItemHeight { get; set; }
        public Font Line1Font { get; set; } = SystemFonts.DefaultFont;
        public Font Line2Font { get; set; } = SystemFonts.DefaultFont;

        public int PreciseHeight
        {
            get { return ItemHeight; }
            set { ItemHeight = value; }
        }

        public void SetItems(IList<CustomListItem<CustomListItemRow>> items)
        {
            // BeginUpdate and EndUpdate stop the control repainting while the list is rebuilt item
            // by item.
            BeginUpdate();
            Items.Clear();
            foreach (CustomListItem<CustomListItemRow> item in items)
                Items.Add(item);
            EndUpdate();
        }

        public int IndexOf(object obj)
        {
            // This compares each entry's wrapped object by reference, and returns -1 when no entry
            // wraps obj.
            for (int i = 0; i < Items.Count; i++)
                if ((Items[i] as CustomListItem<CustomListItemRow>).Object == obj)
                    return i;
            return -1;
        }

        /// <summary>
        /// Fits the fonts to the control's font.
        /// </summary>
        public void AdjustFont()
        {
            // New Font objects are made and the sizes are kept; only the family follows the
            // control's Font, and the first line turns bold.
            Line1Font = new Font(Font.FontFamily, Line1Font.Size, FontStyle.Bold);
            Line2Font = new Font(Font.FontFamily, Line2Font.Size);
        }

        public void AdjustTheme()
        {
            Invalidate();
        }

        public void OnSystemThemeChanged(bool visualStylesEnabled)
        {
            AdjustTheme();
        }

        protected override void OnMeasureItem(MeasureItemEventArgs e)
        {
            if (DynamicItemHeight)
                e.ItemHeight = (int)(Line1Font.GetHeight() + Line2Font.GetHeight()) + 4;
            base.OnMeasureItem(e);
        }

        protected override void OnDrawItem(DrawItemEventArgs e)
        {
            e.DrawBackground();
            // Index is -1 when the control paints without an item, so only the background and the
            // focus rectangle are drawn.
            CustomListItem<CustomListItemRow> item = e.Index >= 0 ? Items[e.Index] as CustomListItem<CustomListItemRow> : null;
            if (item != null)
            {
                bool selected = (e.State & DrawItemState.Selected) != 0;
                Color color = selected ? SystemColors.HighlightText : ForeColor;
                TextRenderer.DrawText(e.Graphics, item.Rows[0].Text, Line1Font, new Point(e.Bounds.X + 2, e.Bounds.Y + 1), color);
                if (item.Rows.Count > 1)
                    TextRenderer.DrawText(e.Graphics, item.Rows[1].Text, Line2Font, new Point(e.Bounds.X + 2, e.Bounds.Y + 2 + (int)Line1Font.GetHeight()), selected ? color : SystemColors.GrayText);
            }
            e.DrawFocusRectangle();
        }
    }
}
