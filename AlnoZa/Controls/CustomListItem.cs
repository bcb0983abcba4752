using System.Collections.Generic;
using AlnoZa.VideoUtils;

namespace AlnoZa.Controls
{
    /// <summary>
    /// One line of a list item.
    /// </summary>
    public class CustomListItemRow
    {
        public CustomListItemRow(string text)
        {
            Text = text;
        }

        public string Text { get; private set; }
    }

    /// <summary>
    /// A list item of several lines, standing for an object.
    /// </summary>
    public class CustomListItem<T>
    {
        public CustomListItem(object obj, IList<T> rows)
        {
            Object = obj;
            Rows = rows;
        }

        public object Object { get; private set; }
        public IList<T> Rows { get; private set; }

        public override string ToString()
        {
            return string.Join(" ", Rows);
        }
    }

    public static class GuiLib
    {
        /// <summary>
        /// An item a preset: its name on the first line, its description on the second.
        /// </summary>
        public static IList<CustomListItem<CustomListItemRow>> CreateCustomItemsList(IList<Preset> presets)
        {
            List<CustomListItem<CustomListItemRow>> items = new List<CustomListItem<CustomListItemRow>>();
            foreach (Preset preset in presets)
                items.Add(new CustomListItem<CustomListItemRow>(preset, new[] { new CustomListItemRow(preset.Name), new CustomListItemRow(preset.Description) }));
            return items;
        }
    }
}
