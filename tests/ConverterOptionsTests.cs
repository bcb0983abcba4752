/*
 * Exercises the converter's main window through its option dialogs, preset editor, menus and
 * conversions. xUnit builds a new instance for each test, so each test gets a fresh Main from
 * ConverterStartTests.Start after Gui.ResetProgram, and Dispose closes that window, resets again
 * and deletes the test's temporary folder. Tests register a dialog handler with Gui.AcceptDialog
 * or Gui.OnDialog before the call that opens the dialog, then check the window, values under the
 * registry key, the presets XML under application data, or files probed through
 * ConverterTests.Probe. Tests that check persistence close Main and start a new one in the same
 * field.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using AlnoZa.Controls;
using AlnoZa.DialogForms;
using AlnoZa.Utils;
using AlnoZa.VideoUtils;
using FreeVideoToApp;
using Xunit;

public class ConverterOptionsTests : IDisposable
{
    /// <summary>
    /// Registry path under HKEY_CURRENT_USER that Stored reads; ConverterStartTests reads
    /// LastOutputFolder from the same key.
    /// </summary>
    const string RegKey = @"Software\AlnoZa\FreeVideoToApp";
    /// <summary>
    /// A GUID makes the folder unique to each test instance, so clips made there by Gui.Clip never
    /// clash between tests; Dispose removes it with everything inside.
    /// </summary>
    readonly string dir = Path.Combine(Path.GetTempPath(), "converter-options-" + Guid.NewGuid().ToString("N"));
    /// <summary>
    /// Not readonly because the language, theme and restart tests replace it with a newly started
    /// window.
    /// </summary>
    Main main;

    public ConverterOptionsTests()
    {
        Gui.ResetProgram("FreeVideoToApp");
        main = ConverterStartTests.Start();
    }

    /// <summary>
    /// Closes only a window that is not yet disposed, because RestartClosesAndStartsTheProgramAgain
    /// can leave the current one disposed.
    /// </summary>
    public void Dispose()
    {
        Gui.StopWatching();
        if (!main.IsDisposed)
            main.Close();
        Gui.ResetProgram("FreeVideoToApp");
        if (Directory.Exists(dir))
            Directory.Delete(dir, true);
    }

    /// <summary>
    /// Turns backslashes into forward slashes before joining, so a folder such as "/tmp/out\" gives
    /// "/tmp/out/a.mp4" on this host, whose processes are read from /proc.
    /// </summary>
    string Output(string name)
    {
        return Path.Combine(((string)Gui.Call(main, "GetCurrentOutputFolderPath")).Replace('\\', '/'), name);
    }

    /// <summary>
    /// Passes null as the fallback, which lets the cancelled-options check assert Null for a value
    /// that was never written.
    /// </summary>
    static string Stored(string name)
    {
        return new Regedit(RegKey, Regedit.HKEY.HKEY_CURRENT_USER, false).GetValue(name, null);
    }

    /// <summary>
    /// Clearing first leaves only the last row selected, which these tests take to be the file just
    /// added; the Edit and Convert calls then work on that file alone.
    /// </summary>
    void AddAndSelect(string file)
    {
        main.AddFileToList(file);
        ListView list = Gui.Get<ListView>(main, "fileList");
        list.SelectedIndices.Clear();
        list.Items[list.Items.Count - 1].Selected = true;
    }

    [Fact]
    public void EditedTagsAreWrittenIntoTheConvertedFile()
    {
        // Types the title into the first text box of the tag dialog, then checks that the
        // converted copy carries it as its title tag.
        AddAndSelect(Gui.Clip(dir, "a.mp4"));
        Gui.AcceptDialog(d => Gui.Get<TextBox[]>(d, "boxes")[0].Text = "My title");
        Gui.Call(main, "buttonEdit_Click", null, EventArgs.Empty);
        ConverterTests.Convert(main);
        Assert.Equal("My title", ConverterTests.Probe(Output("a.mp4"), "format_tags=title", "|"));
    }

    [Fact]
    public void OutputNamesFollowTheNameFormat()
    {
        // With the format "<name>_small", the source a.mp4 is expected to come out as a_small.mp4
        // in the output folder.
        Gui.AcceptDialog(d => Gui.Get<TextBox>(d, "boxFormat").Text = "<name>_small");
        Gui.Call(main, "buttonNameFormat_Click", null, EventArgs.Empty);
        AddAndSelect(Gui.Clip(dir, "a.mp4"));
        ConverterTests.Convert(main);
        Assert.True(File.Exists(Output("a_small.mp4")));
    }

    [Fact]
    public void LanguageSwitchChangesTheTextsAndIsRestored()
    {
        AddAndSelect(Gui.Clip(dir, "a.mp4"));
        // The progress form is a separate form held in workerForm, so its Stop button is checked
        // apart from the main window; Convert must stay enabled because a file is selected.
        Gui.AcceptDialog(d => Gui.Get<ComboBox>(d, "comboLanguage").SelectedItem = "de");
        Gui.Call(main, "buttonOptions_Click", null, EventArgs.Empty);
        Assert.Equal("Hinzufügen...", Gui.Get<Button>(main, "buttonAdd").Text);
        Assert.Equal("Anhalten", Gui.Get<Button>(Gui.Get<FormProgress>(main, "workerForm"), "buttonStop").Text);
        Assert.True(Gui.Get<Button>(main, "buttonConvert").Enabled);
        main.Close();
        // After the restart, the German texts must come back without the dialog, so the choice is
        // kept between runs.
        main = ConverterStartTests.Start();
        Assert.Equal("Hinzufügen...", Gui.Get<Button>(main, "buttonAdd").Text);
        Assert.Equal("Kategorie:", Gui.Get<Label>(main, "label5").Text);
    }

    [Fact]
    public void ThemeAndShutdownAreStoredOnOkOnly()
    {
        // The handler sets both options and then presses Cancel, so neither the registry value nor
        // the window colour may change.
        Gui.OnDialog(d =>
        {
            Gui.Get<ComboBox>(d, "comboTheme").SelectedItem = "Blue";
            Gui.Get<CheckBox>(d, "checkShutdown").Checked = true;
            d.CancelButton.PerformClick();
            return true;
        });
        Gui.Call(main, "buttonOptions_Click", null, EventArgs.Empty);
        Assert.Null(Stored(OptionsForm.ConvertShutdown_PN));
        Assert.NotEqual("#C8D7EB", System.Drawing.ColorTranslator.ToHtml(main.BackColor));

        // Same choices confirmed with OK: the colour applies at once, the shutdown flag is stored
        // as "1", and only the theme is checked again after the restart.
        Gui.AcceptDialog(d =>
        {
            Gui.Get<ComboBox>(d, "comboTheme").SelectedItem = "Blue";
            Gui.Get<CheckBox>(d, "checkShutdown").Checked = true;
        });
        Gui.Call(main, "buttonOptions_Click", null, EventArgs.Empty);
        Assert.Equal("#C8D7EB", System.Drawing.ColorTranslator.ToHtml(main.BackColor));
        Assert.Equal("1", Stored(OptionsForm.ConvertShutdown_PN));
        main.Close();
        main = ConverterStartTests.Start();
        Assert.Equal("#C8D7EB", System.Drawing.ColorTranslator.ToHtml(main.BackColor));
    }

    [Fact]
    public void UpdateCheckSaysWhetherThereIsANewerVersion()
    {
        using (UpdateServer server = new UpdateServer("http://127.0.0.1:8765/", "9.9.9.9"))
        {
            foreach (string expected in new[] { "9.9.9.9", ConverterTests.CommonDataText("NoNewVersion") })
            {
                string message = null;
                // Returns false for the options form itself, so only the message box that follows
                // is read and closed here.
                Gui.OnDialog(d =>
                {
                    if (d is OptionsForm)
                        return false;
                    message = Gui.Texts(d);
                    d.DialogResult = DialogResult.OK;
                    return true;
                });
                Gui.OnDialog(d =>
                {
                    // BeginInvoke queues both clicks on the options form's message loop, so they
                    // run after this handler returns: first the update check, then Cancel.
                    d.BeginInvoke((Action)(() => { Gui.Get<Button>(d, "buttonUpdates").PerformClick(); d.CancelButton.PerformClick(); }));
                    return true;
                });
                Gui.Call(main, "buttonOptions_Click", null, EventArgs.Empty);
                Assert.Contains(expected, message);
                // Set after the assertion, so it takes effect only for the next pass.
                server.Version = "1.0.0.0";
            }
        }
    }

    [Fact]
    public void PresetEditorChangesAndAddsPresetsThatAConversionUses()
    {
        // Changes the description of the preset selected in the editor, then adds a new one named
        // Tiny at 128 by 96 pixels.
        Gui.AcceptDialog(d =>
        {
            ListBox list = Gui.Get<ListBox>(d, "list");
            ((Preset)list.SelectedItem).Description = "Changed";
            Gui.Get<Button>(d, "buttonNew").PerformClick();
            Preset added = (Preset)list.SelectedItem;
            added.Name = "Tiny";
            added.VideoWidth = 128;
            added.VideoHeight = 96;
        });
        Gui.Call(main, "btnEditPreset_Click", null, EventArgs.Empty);
        DoubleCombo combo = Gui.Get<DoubleCombo>(main, "eDoubleCombo1");
        Assert.Equal("Tiny", ((combo.SelectedItem as CustomListItem<CustomListItemRow>).Object as Preset).Name);
        // The changes must reach the user's presets XML, the same file ConverterStartTests names
        // UserProfile.
        string profile = File.ReadAllText(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "AlnoZa", "FreeVideoToApp", "2130Presets.xml"));
        Assert.Contains("Name=\"Tiny\"", profile);
        Assert.Contains("Description=\"Changed\"", profile);

        AddAndSelect(Gui.Clip(dir, "a.mp4"));
        ConverterTests.Convert(main);
        // Probe is asked for "widthxheight" and only the part before the first '|' is compared,
        // which must match the new preset.
        Assert.Equal("128x96", ConverterTests.Probe(Output("a.mp4"), "stream=width,height", "x").Split('|')[0]);
    }

    [Fact]
    public void ParametersMenuOpensTheOptions()
    {
        // The returned function gives the dialog's texts once it has been handled, so it is called
        // after the menu click.
        Func<string> texts = Gui.AcceptDialog();
        Gui.Get<ToolStripMenuItem>(main, "menuParameters").PerformClick();
        Assert.StartsWith(ConverterTests.CommonDataText("Options"), texts());
    }

    [Fact]
    public void RestartClosesAndStartsTheProgramAgain()
    {
        // Process IDs taken before the restart, so only programs started by it are found later and
        // killed, leaving none running after the test.
        int[] before = Programs();
        Gui.Get<ToolStripMenuItem>(main, "menuRestart").PerformClick();
        Assert.True(main.IsDisposed || !main.Visible);
        // Waits up to 10000 for a new matching process to appear.
        Assert.True(Gui.Until(() => Programs().Except(before).Any(), 10000));
        foreach (int id in Programs().Except(before))
            Process.GetProcessById(id).Kill();
    }

    static int[] Programs()
    {
        // Reads each process's command line from /proc; a process that ends meanwhile, or whose
        // entry cannot be read, throws and counts as not matching.
        return Process.GetProcesses().Where(p => { try { return File.ReadAllText("/proc/" + p.Id + "/cmdline").Contains("FreeVideoToApp.exe"); } catch { return false; } }).Select(p => p.Id).ToArray();
    }
}
