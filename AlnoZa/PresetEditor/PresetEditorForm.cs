/*
 * Edits a preset collection through copies, so cancelling changes nothing. Init hands in the
 * collection. ShowModal copies its presets into the list and selects the copy matching the
 * caller's preset, and the property grid edits whichever copy is selected. On OK the list's
 * presets and a recomputed category list replace the collection's, and the selected copy is
 * returned as the new preset.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using AlnoZa.AppFxApi;
using AlnoZa.DialogForms;
using AlnoZa.Resources;
using AlnoZa.Utils;
using AlnoZa.VideoUtils;

namespace AlnoZa.PresetEditor
{
    /// <summary>
    /// Edits copies of the presets: a list of them, the chosen one's properties, and buttons to add
    /// a copy of it or delete it. OK puts the copies into the collection.
    /// </summary>
    public class PresetEditorForm : DialogBase, IPresetEditor
    {
        private readonly ListBox list = new ListBox { Dock = DockStyle.Left, Width = 200, FormattingEnabled = true };
        private readonly PropertyGrid grid = new PropertyGrid { Dock = DockStyle.Fill, ToolbarVisible = false };
        private readonly Button buttonNew = new Button();
        private readonly Button buttonDelete = new Button();
        private PresetCollection presets;
        private List<Preset> copies;

        public PresetEditorForm()
        {
            ClientSize = new Size(640, 400);
            // The base layout table is replaced by a list docked on the left and a grid filling
            // the rest.
            Controls.Remove(table);
            Controls.Add(grid);
            Controls.Add(list);
            // The cast throws InvalidCastException unless the first remaining control is a
            // FlowLayoutPanel.
            FlowLayoutPanel buttons = (FlowLayoutPanel)Controls[0];
            buttons.Controls.Add(buttonDelete);
            buttons.Controls.Add(buttonNew);
            // Docking lays out controls from the back of the z-order, so the filling grid must be
            // in front for the list to keep its strip on the left.
            grid.BringToFront();
            list.SelectedIndexChanged += (s, e) => grid.SelectedObject = list.SelectedItem;
            // Putting the same item back makes the list redraw it, so a renamed preset or a
            // changed category shows at once.
            grid.PropertyValueChanged += (s, e) => list.Items[list.SelectedIndex] = list.SelectedItem;
            buttonNew.Click += (s, e) => AddCopy((Preset)list.SelectedItem);
            buttonDelete.Click += (s, e) =>
            {
                if (list.SelectedIndex >= 0 && list.Items.Count > 1)
                    list.Items.RemoveAt(list.SelectedIndex);
                list.SelectedIndex = 0;
            };
            // Each entry reads "Category: Name".
            list.Format += (s, e) => e.Value = ((Preset)e.ListItem).Category + ": " + ((Preset)e.ListItem).Name;
            SetCulture(null);
        }

        public string FormatList_PN { get { return "FormatList"; } }
        public string CodecList_PN { get { return "CodecList"; } }
        public string AppExtender_PN { get { return "AppExtender"; } }
        public string VideoExtensioList_PN { get { return "VideoExtensionList"; } }

        public override void SetCulture(string culture)
        {
            base.SetCulture(culture);
            Text = CommonData.Presets;
            buttonNew.Text = CommonData.NewPreset;
            buttonDelete.Text = CommonData.DeletePreset;
        }

        public void SetIcon(Icon icon)
        {
            Icon = icon;
        }

        public void Init(PresetCollection presets)
        {
            this.presets = presets;
        }

        public PresetCollection GetPresetCollection()
        {
            return presets;
        }

        public bool ShowModal(Form owner, PropsProvider props, Preset selected, out Preset newPreset)
        {
            newPreset = null;
            copies = presets.Presets.Select(Copy).ToList();
            list.Items.Clear();
            foreach (Preset copy in copies)
                list.Items.Add(copy);
            // The copies keep the originals' order, so the index found among the originals also
            // selects the matching copy; an unknown preset selects the first entry.
            list.SelectedIndex = System.Math.Max(0, presets.Presets.IndexOf(selected));
            if (ShowDialog(owner) != DialogResult.OK)
                return false;

            List<Preset> edited = list.Items.Cast<Preset>().ToList();
            // Categories still in use keep their old order, and new ones follow in order of first
            // use. Example: old categories [A, B, C] with edited presets in C, A and D give [A, C,
            // D].
            List<string> categories = presets.Categories.Where(c => edited.Any(p => p.Category == c)).ToList();
            categories.AddRange(edited.Select(p => p.Category).Distinct().Where(c => !categories.Contains(c)));
            newPreset = (Preset)list.SelectedItem;
            presets.Presets = edited;
            presets.Categories = categories;
            return true;
        }

        private void AddCopy(Preset preset)
        {
            Preset copy = Copy(preset);
            // A copy of "Mp4" is named "Mp4 (2)", appended at the end of the list and selected.
            copy.Name = preset.Name + " (2)";
            list.SelectedIndex = list.Items.Add(copy);
        }

        private static Preset Copy(Preset preset)
        {
            Preset copy = new Preset();
            // Each public property of Preset is read from the source and assigned to the new
            // instance through reflection.
            foreach (var property in typeof(Preset).GetProperties())
                property.SetValue(copy, property.GetValue(preset, null), null);
            return copy;
        }
    }
}
