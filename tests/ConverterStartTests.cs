/*
 * Checks what Main does when it starts: the default preset profile and how a broken one is
 * replaced, the state of the list buttons, and the output folder typed, browsed or kept between
 * runs. The constructor resets the program and deletes earlier profile backups, so each test
 * starts with no user state. Start is the single way both test classes open the window, and
 * ConverterOptionsTests also depends on it. Persistence tests close Main and call Start again,
 * then compare what the new window shows.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using AlnoZa.Controls;
using AlnoZa.VideoUtils;
using FreeVideoToApp;
using Xunit;

public class ConverterStartTests : IDisposable
{
    static readonly string AlnoZaData = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "AlnoZa");
    // The user's profile, named through the program's string lookup.
    static readonly string UserProfile = Path.Combine(AlnoZaData, "FreeVideoToApp", "2130Presets.xml");
    /// <summary>
    /// Not created by the constructor; Dispose deletes it only if a test made it.
    /// </summary>
    readonly string dir = Path.Combine(Path.GetTempPath(), "converter-start-" + Guid.NewGuid().ToString("N"));
    /// <summary>
    /// Null until a test calls Start, hence the null check in Dispose.
    /// </summary>
    Main main;

    public ConverterStartTests()
    {
        Gui.ResetProgram("FreeVideoToApp");
        // Removes backups from earlier runs so that the broken-profile test finds with Single only
        // the one it caused, named with " (1)".
        foreach (string backup in Directory.Exists(AlnoZaData) ? Directory.GetFiles(AlnoZaData, "FreeVideoToApp2212*") : new string[0])
            File.Delete(backup);
    }

    public void Dispose()
    {
        Gui.StopWatching();
        if (main != null && !main.IsDisposed)
            main.Close();
        if (Directory.Exists(dir))
            Directory.Delete(dir, true);
    }

    /// <summary>
    /// shouldActionBeMade is turned off before Show; Gui.Pump(100) then lets the shown window
    /// handle its pending messages before the test uses it.
    /// </summary>
    internal static Main Start()
    {
        Main main = new Main();
        // The command line of the test host is not the program's.
        Gui.Set(main, "shouldActionBeMade", false);
        main.Show();
        Gui.Pump(100);
        return main;
    }

    static string PresetName(Main main)
    {
        // Reads the Preset behind the selected DoubleCombo row; the second test class reads the
        // selected preset the same way.
        return ((Gui.Get<DoubleCombo>(main, "eDoubleCombo1").SelectedItem as CustomListItem<CustomListItemRow>).Object as Preset).Name;
    }

    [Fact]
    public void FirstStartShowsAndCopiesTheDefaultProfile()
    {
        main = Start();
        ComboBox categories = Gui.Get<ComboBox>(main, "eCategoriesCombo");
        // A fresh start must offer exactly Video and Audio, select Video, list three video presets
        // and write the profile file, which must contain the Audio category.
        Assert.Equal(new[] { "Video", "Audio" }, categories.Items.Cast<string>());
        Assert.Equal("Video", categories.SelectedItem);
        Assert.Equal(3, Gui.Get<DoubleCombo>(main, "eDoubleCombo1").Items.Count);
        Assert.Equal("MP4 (H.264) 640x360", PresetName(main));
        Assert.Equal("Free Video Converter 1.0.0.0", main.Text);
        Assert.Contains("<Category Name=\"Audio\">", File.ReadAllText(UserProfile));
    }

    [Fact]
    public void ButtonsForTheListStartDisabled()
    {
        main = Start();
        // The button name is passed as the assertion message, so a failure tells which button was
        // enabled.
        foreach (string name in new[] { "buttonConvert", "buttonRemove", "buttonEdit", "buttonMove", "buttonMoveDown" })
            Assert.False(Gui.Get<Button>(main, name).Enabled, name);
    }

    [Fact]
    public void BrokenUserProfileIsMovedAsideAndTheDefaultCopiedAgain()
    {
        Directory.CreateDirectory(Path.GetDirectoryName(UserProfile));
        // A profile that is not XML still gives the two default categories; its content is kept in
        // a single backup ending in " (1).xml", and the default profile is written again.
        File.WriteAllText(UserProfile, "broken");
        main = Start();
        Assert.Equal(2, Gui.Get<ComboBox>(main, "eCategoriesCombo").Items.Count);
        string backup = Directory.GetFiles(AlnoZaData, "FreeVideoToApp2212*").Single();
        Assert.EndsWith(" (1).xml", backup);
        Assert.Equal("broken", File.ReadAllText(backup));
        Assert.Contains("<Category Name=\"Video\">", File.ReadAllText(UserProfile));
    }

    [Fact]
    public void CategoryPresetAndOutputFolderAreRestoredAtNextStart()
    {
        main = Start();
        // Picks the second category, Audio, and its second preset; Tag is set to true along with
        // the typed folder before closing.
        Gui.Get<ComboBox>(main, "eCategoriesCombo").SelectedIndex = 1;
        Gui.Get<DoubleCombo>(main, "eDoubleCombo1").SelectedIndex = 1;
        TextBox folder = Gui.Get<TextBox>(main, "eOutputFolder");
        folder.Text = dir;
        folder.Tag = true;
        main.Close();

        main = Start();
        Assert.Equal("Audio", Gui.Get<ComboBox>(main, "eCategoriesCombo").SelectedItem);
        Assert.Equal("MP3 64 kbit/s mono", PresetName(main));
        // Trailing backslashes are trimmed before comparing the folder text with dir.
        Assert.Equal(dir, Gui.Get<TextBox>(main, "eOutputFolder").Text.TrimEnd('\\'));
    }

    [Fact]
    public void TypedOutputFolderIsCreatedAndStoredElseReverts()
    {
        main = Start();
        TextBox folder = Gui.Get<TextBox>(main, "eOutputFolder");
        string first = folder.Text;
        // One relative path and one path with a NUL character: after the key-up and leave
        // handlers, the box must show the folder it started with again.
        foreach (string bad in new[] { "relative/folder", "bad\0path" })
        {
            folder.Text = bad;
            Gui.Call(main, "OnEOutputFolder_KeyUp", folder, new KeyEventArgs(Keys.A));
            Gui.Call(main, "eOutputFolder_Leave", folder, EventArgs.Empty);
            Assert.Equal(first.TrimEnd('\\'), folder.Text.TrimEnd('\\'));
        }

        // A full path that does not exist yet must be created and stored as LastOutputFolder under
        // the program's registry key.
        folder.Text = dir;
        Gui.Call(main, "OnEOutputFolder_KeyUp", folder, new KeyEventArgs(Keys.A));
        Gui.Call(main, "eOutputFolder_Leave", folder, EventArgs.Empty);
        Assert.True(Directory.Exists(dir));
        Assert.Equal(dir, new AlnoZa.Utils.Regedit(@"Software\AlnoZa\FreeVideoToApp", AlnoZa.Utils.Regedit.HKEY.HKEY_CURRENT_USER, false).GetValue("LastOutputFolder", null));
    }

    [Fact]
    public void BrowsedOutputFolderIsTaken()
    {
        main = Start();
        // The folder exists and is preset in the browser dialog, which AcceptDialog confirms; the
        // leave handler then runs as if the box had lost focus.
        Directory.CreateDirectory(dir);
        Gui.Get<FolderBrowserDialog>(main, "folderBrowserDialog").SelectedPath = dir;
        Gui.AcceptDialog();
        Gui.Call(main, "btnBrowseOutputDir_Click", null, EventArgs.Empty);
        Gui.Call(main, "eOutputFolder_Leave", Gui.Get<TextBox>(main, "eOutputFolder"), EventArgs.Empty);
        Assert.Equal(dir, Gui.Get<TextBox>(main, "eOutputFolder").Text);
        // The folder used for output must begin with the browsed path.
        Assert.StartsWith(dir, Gui.Call(main, "GetCurrentOutputFolderPath") as string);
    }
}
