/*
 * Presents application options and exchanges them with a PropsProvider. ShowModal fills the
 * controls from the props and shows the dialog over the owner given to the constructor. On OK it
 * writes the shutdown and playlist flags back as 1 or 0. A changed theme is both written and
 * announced through AppThemeChanged, while a changed language is only announced through
 * CultureChanged. The update button only raises CheckUpdatesClicked for the caller to handle.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using AlnoZa.AppFx;
using AlnoZa.AppFxApi;
using AlnoZa.Resources;
using AlnoZa.Utils;

namespace AlnoZa.DialogForms
{
    /// <summary>
    /// The options: language, theme, shut down when done, the iTunes playlist, and the update check.
    /// The caller hands in the themes, the theme, the language and the version through the props.
    /// </summary>
    public class OptionsForm : DialogBase
    {
        public const string SaveiTunesPlaylist_PN = "SaveiTunesPlaylist";
        public const string ConvertShutdown_PN = "ConvertShutdown";
        public const string ITunesInstalled_PN = "ITunesInstalled";
        // Names that the application's string lookup gives these values.
        public const string AvailableThemes_PN = "4908";
        public const string Culture_PN = "4970";
        public const string Version_PN = "5002";
        public const string Theme_PN = DvsMain.CurrentTheme_RN;
        // The languages that the program has texts for; empty for the system's.
        public static readonly string[] Cultures = { "", "en", "de" };

        private readonly Label labelLanguage = new Label();
        private readonly Label labelTheme = new Label();
        private readonly Label labelVersion = new Label();
        private readonly ComboBox comboLanguage = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList };
        private readonly ComboBox comboTheme = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList };
        private readonly CheckBox checkShutdown = new CheckBox { AutoSize = true };
        private readonly CheckBox checkPlaylist = new CheckBox { AutoSize = true };
        private readonly Button buttonUpdates = new Button { AutoSize = true };
        private readonly Form owner;

        public OptionsForm(Form owner)
        {
            this.owner = owner;
            AddRow(labelLanguage, comboLanguage);
            AddRow(labelTheme, comboTheme);
            AddRow(new Label(), checkShutdown);
            AddRow(new Label(), checkPlaylist);
            AddRow(labelVersion, buttonUpdates);
            buttonUpdates.Click += (s, e) => CheckUpdatesClicked?.Invoke(this, EventArgs.Empty);
            SetCulture(null);
        }

        public event VoidStringDelegate CultureChanged;
        public event VoidStringDelegate AppThemeChanged;
        public event EventHandler<EventArgs> CheckUpdatesClicked;

        public override void SetCulture(string culture)
        {
            base.SetCulture(culture);
            Text = CommonData.Options;
            labelLanguage.Text = CommonData.Language;
            labelTheme.Text = CommonData.Theme;
            checkShutdown.Text = CommonData.ShutdownWhenDone;
            checkPlaylist.Text = CommonData.SaveITunesPlaylist;
            buttonUpdates.Text = CommonData.CheckForUpdates;
        }

        /// <summary>
        /// On OK the choices go into the props, and a new language or theme is announced.
        /// </summary>
        public DialogResult ShowModal(PropsProvider props)
        {
            comboLanguage.Items.Clear();
            foreach (string name in Cultures)
                comboLanguage.Items.Add(name == "" ? "-" : name);
            // A stored language that is not in Cultures gives IndexOf -1, which Math.Max turns
            // into 0, the system-language entry; a null value counts as "".
            comboLanguage.SelectedIndex = Math.Max(0, Array.IndexOf(Cultures, props.GetString(Culture_PN) ?? ""));
            comboTheme.Items.Clear();
            foreach (string id in props.Get<List<string>>(AvailableThemes_PN, new List<string>()))
                comboTheme.Items.Add(id);
            // If the stored theme is not among the items, no theme is selected, and after OK the
            // null check below leaves the theme unchanged.
            comboTheme.SelectedItem = props.GetString(Theme_PN);
            // Flags are kept as ints. Get converts a stored value of another type, such as the
            // string "1", through Convert.ChangeType, and a missing flag counts as 0.
            checkShutdown.Checked = props.Get(ConvertShutdown_PN, 0) == 1;
            checkPlaylist.Checked = props.Get(SaveiTunesPlaylist_PN, 0) == 1;
            // Without iTunes the box still shows its stored state but cannot be changed.
            checkPlaylist.Enabled = props.Get(ITunesInstalled_PN, false);
            labelVersion.Text = props.GetString(Version_PN);

            DialogResult result = ShowDialog(owner);
            // Cancelling or closing leaves the props untouched and raises no event.
            if (result != DialogResult.OK)
                return result;

            props.Set(ConvertShutdown_PN, checkShutdown.Checked ? 1 : 0);
            props.Set(SaveiTunesPlaylist_PN, checkPlaylist.Checked ? 1 : 0);
            string theme = comboTheme.SelectedItem as string;
            if (theme != null && theme != props.GetString(Theme_PN))
            {
                props.Set(Theme_PN, theme);
                AppThemeChanged?.Invoke(theme);
            }
            // SelectedIndex is at least 0 here, because it was set before showing and a
            // DropDownList cannot be cleared by the user.
            string culture = Cultures[comboLanguage.SelectedIndex];
            // A missing stored language compares as "", so choosing the system entry in that case
            // raises nothing.
            if (culture != (props.GetString(Culture_PN) ?? ""))
                CultureChanged?.Invoke(culture);
            return result;
        }
    }
}
