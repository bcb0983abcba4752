/*
 * Lets the user edit a per-profile pattern for output file names, and turns that pattern into
 * names. The pattern is read from the registry when the dialog is shown and previewed as the user
 * types. It is written back only when the dialog closes with OK. MakeName reads the stored pattern
 * again on every call, so a saved change applies to the next name it makes.
 */
using System;
using System.Windows.Forms;
using AlnoZa.Resources;
using AlnoZa.Utils;

namespace AlnoZa.DialogForms
{
    /// <summary>
    /// The format of output file names: "&lt;name&gt;" stands for the source's name and "&lt;date&gt;"
    /// for today's date. The format is stored per profile under the registry key.
    /// </summary>
    public class NameFormatForm : DialogBase
    {
        private readonly Regedit registry;
        private readonly string valueName;
        private readonly string defaultFormat;
        private readonly Label labelFormat = new Label();
        private readonly Label labelExample = new Label();
        private readonly TextBox boxFormat = new TextBox();
        private readonly Label example = new Label { AutoSize = true };

        public NameFormatForm(string profileName, string regKey, bool includeDate)
        {
            // create is false, so the key is not made here; reads fall back to the default until
            // SetValueSafe creates the key on the first OK.
            registry = new Regedit(regKey, Regedit.HKEY.HKEY_CURRENT_USER, false);
            valueName = profileName + "NameFormat";
            defaultFormat = includeDate ? "<name>_<date>" : "<name>";
            AddRow(labelFormat, boxFormat);
            AddRow(labelExample, example);
            // Setting the text in Shown also fires this handler, so the preview fills in as soon
            // as the dialog appears.
            boxFormat.TextChanged += (s, e) => example.Text = Format(boxFormat.Text, "video", true);
            FormClosing += (s, e) =>
            {
                if (DialogResult == DialogResult.OK)
                    registry.SetValueSafe(valueName, boxFormat.Text);
            };
            Shown += (s, e) => boxFormat.Text = registry.GetValue(valueName, defaultFormat);
            SetCulture(null);
        }

        public string Extension { get; set; }

        public override void SetCulture(string culture)
        {
            base.SetCulture(culture);
            Text = CommonData.NameFormat;
            labelFormat.Text = CommonData.NameFormat;
            labelExample.Text = CommonData.Example;
        }

        public string MakeName(string baseName, bool appendExtension)
        {
            return Format(registry.GetValue(valueName, defaultFormat), baseName, appendExtension);
        }

        private string Format(string format, string baseName, bool appendExtension)
        {
            // With "<name>_<date>" and "video" this gives "video_" followed by today's date as
            // year-month-day. A pattern with no placeholders comes back unchanged.
            string name = format.Replace("<name>", baseName).Replace("<date>", DateTime.Today.ToString("yyyy-MM-dd"));
            // An unset (null) Extension adds nothing to the name.
            return appendExtension ? name + Extension : name;
        }
    }
}
