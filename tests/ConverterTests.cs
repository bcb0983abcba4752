/*
 * Tests the video converter's main window by driving it in-process. Each test makes its own ffmpeg
 * clips in a fresh temporary folder, calls the window's private handlers by name through Gui.Call,
 * and answers the modal dialogs those handlers open. The answers come from Gui.OnDialog timers,
 * which tick from the message loop while the handler's dialog blocks the call. The constructor
 * clears stored settings, takes a window from ConverterStartTests.Start and sets the output
 * folder; Dispose stops the timers, closes the window and deletes the folder. Tests that replace
 * an external command with a Gui.Recorder script restore the default in a finally block.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using AlnoZa.DialogForms;
using AlnoZa.Utils;
using AlnoZa.VideoUtils;
using FreeVideoToApp;
using Xunit;

/// <summary>
/// xUnit makes a new instance for each test, so every test gets its own folder and window. Gui.cs
/// turns off test parallelization, so the static commands and dialog timers are never shared by two
/// running tests.
/// </summary>
public class ConverterTests : IDisposable
{
    /// <summary>
    /// The GUID in "N" form is 32 hex digits with no hyphens, so folders left by earlier runs never
    /// collide with this one.
    /// </summary>
    readonly string dir = Path.Combine(Path.GetTempPath(), "converter-" + Guid.NewGuid().ToString("N"));
    readonly string output;
    readonly Main main;

    public ConverterTests()
    {
        // Runs before the window is created, removing the registry key and folders an earlier run
        // left under this program's name.
        Gui.ResetProgram("FreeVideoToApp");
        output = Path.Combine(dir, "out");
        main = ConverterStartTests.Start();
        // Setting the text alone does not hand the folder to the window, so the Leave handler is
        // invoked directly, as a focus change would, with Tag already set to true.
        TextBox folder = Gui.Get<TextBox>(main, "eOutputFolder");
        folder.Text = output;
        folder.Tag = true;
        Gui.Call(main, "eOutputFolder_Leave", folder, EventArgs.Empty);
    }

    public void Dispose()
    {
        // Comes first because the timer list is static: a timer left by a failed test would
        // otherwise keep answering dialogs in the next test.
        Gui.StopWatching();
        // The window may already be gone, because the command-line and shutdown tests close it
        // themselves.
        if (!main.IsDisposed)
            main.Close();
        // Recursive, so the clips, logs and converted output all go with the folder.
        Directory.Delete(dir, true);
    }

    /// <summary>
    /// Looked up by reflection on every access, since the list is a private field of the window.
    /// </summary>
    ListView FileList { get { return Gui.Get<ListView>(main, "fileList"); } }

    string[] Listed()
    {
        // The first column of each item holds the full path, so results compare directly with the
        // paths that Gui.Clip returns.
        return FileList.Items.Cast<ListViewItem>().Select(i => i.Text).ToArray();
    }

    // Answers the file dialog with the files, as a user who types their names.
    // Answers the file dialog with the files, as a user who types their names; then, if given,
    // watches for the next dialog.
    static void ChooseFiles(FileDialog dialog, string[] files, Action then = null)
    {
        // The text is written into the FileDialog object passed in, read by reflection, and not
        // into the form the timer found; the timer only serves to wait until a dialog is open.
        Gui.OnDialog(d =>
        {
            // Each name is quoted and the names are joined with spaces, e.g. /t/a.mp4 and /t/b.mp3
            // become "/t/a.mp4" "/t/b.mp3", the form a user types to pick several files.
            Gui.Get<ComboBox>(dialog, "fileNameComboBox").Text = string.Join(" ", files.Select(f => "\"" + f + "\""));
            // The next watcher is registered before the click, while this tick still runs, so it
            // is already waiting when the dialog that follows opens.
            then?.Invoke();
            Gui.Get<Button>(dialog, "openSaveButton").PerformClick();
            // Returning true disposes this timer, so it answers exactly one dialog.
            return true;
        });
    }

    [Fact]
    public void AddButtonAndMenuAddFilesWithDurationAndRefuseDuplicatesAndNonMedia()
    {
        // b lasts 3 seconds while clips default to 2, so its duration column can only come from
        // its own file.
        string a = Gui.Clip(dir, "a.mp4"), b = Gui.Clip(dir, "b.mp3", 3);
        OpenFileDialog open = Gui.Get<OpenFileDialog>(main, "openFileDialog");
        ChooseFiles(open, new[] { a, b });
        // The handler opens the dialog modally and the timer answers it inside this call, so the
        // list is complete when the call returns.
        Gui.Call(main, "buttonAdd_Click", null, EventArgs.Empty);
        Assert.Equal(new[] { a, b }, Listed());
        // The second column shows the duration as hh:mm:ss; b's 3 seconds give 00:00:03.
        Assert.Equal("00:00:03", FileList.Items[1].SubItems[1].Text);

        string text = Path.Combine(dir, "notes.txt");
        File.WriteAllText(text, "not media");
        Func<string> message = null;
        // message stays a null reader until the file dialog is answered, and the text it returns
        // is filled in only when the following message box is accepted.
        ChooseFiles(open, new[] { a, text }, () => message = Gui.AcceptDialog());
        // Goes through the menu item rather than the button, so both routes are covered; a is
        // already listed and notes.txt is not media.
        Gui.Get<ToolStripMenuItem>(main, "menuAddFile").PerformClick();

        Assert.Equal(new[] { a, b }, Listed());
        // Through the string lookup: the already-listed fragment and the not-opened entry.
        Assert.Contains(CommonDataText("FilesNotOpened"), message());
        Assert.Contains("4084", message());
        // Split gives one piece more than the number of occurrences, so subtracting one counts
        // them; the message must hold that text exactly twice.
        Assert.Equal(2, message().Split(new[] { "4072" }, StringSplitOptions.None).Length - 1);
    }

    [Fact]
    public void DroppedFilesAreAdded()
    {
        string a = Gui.Clip(dir, "a.mp4");
        // A FileDrop data object carries the path array as a file manager's drag would.
        DataObject data = new DataObject(DataFormats.FileDrop, new[] { a });
        // No real drag takes place: the handler gets key state 0, point (0,0), and Copy as both
        // the allowed and the current effect.
        Gui.Call(main, "fileList_DragDrop", FileList, new DragEventArgs(data, 0, 0, 0, DragDropEffects.Copy, DragDropEffects.Copy));
        Assert.Equal(new[] { a }, Listed());
        // a has the default length of 2 seconds.
        Assert.Equal("00:00:02", FileList.Items[0].SubItems[1].Text);

        // A file already listed or one that cannot be opened is left out, and the rest added.
        string broken = Path.Combine(dir, "broken.mp4"), b = Gui.Clip(dir, "b.mp4");
        // broken.mp4 has a video extension but holds text, so it is refused by its content, not
        // its name.
        File.WriteAllText(broken, "not a video");
        data = new DataObject(DataFormats.FileDrop, new[] { a, broken, b });
        Gui.Call(main, "fileList_DragDrop", FileList, new DragEventArgs(data, 0, 0, 0, DragDropEffects.Copy, DragDropEffects.Copy));
        // Order is kept: a stays first and b is appended after the refused entries.
        Assert.Equal(new[] { a, b }, Listed());
    }

    [Fact]
    public void FilesOnTheCommandLineAreConvertedAndTheProgramCloses()
    {
        string a = Gui.Clip(dir, "a.mp4"), broken = Path.Combine(dir, "broken.mp4");
        File.WriteAllText(broken, "not a video");
        // Closes the window the constructor made, so the separately started process is the only
        // one converting; Dispose checks IsDisposed for this case.
        main.Close();
        // CodeBase gives the assembly's location as a URI, and LocalPath turns it into a file
        // path.
        string program = new Uri(typeof(Main).Assembly.CodeBase).LocalPath;
        // Starts the executable that runs these tests, with the program assembly as its first
        // argument and then the files, broken first, so the run must get past a failure to reach
        // a.
        using (var process = System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(
            System.Diagnostics.Process.GetCurrentProcess().MainModule.FileName, "\"" + program + "\" \"" + broken + "\" \"" + a + "\"") { UseShellExecute = false }))
        {
            // WaitForExit returns false after 60 seconds, so this asserts that the program closes
            // by itself when its command-line work is done.
            Assert.True(process.WaitForExit(60000));
        }
        // The output folder gets its sub-folder through the string lookup.
        Assert.True(File.Exists(Path.Combine(output, "2382", "a.mp4")));
    }

    [Fact]
    public void ListEditingAndButtonStates()
    {
        string[] files = { Gui.Clip(dir, "a.mp4"), Gui.Clip(dir, "b.mp4"), Gui.Clip(dir, "c.mp4") };
        // AddFileToList is public and bypasses the file dialog.
        foreach (string f in files)
            main.AddFileToList(f);
        // buttonMove is the up button.
        Button up = Gui.Get<Button>(main, "buttonMove"), down = Gui.Get<Button>(main, "buttonMoveDown"), remove = Gui.Get<Button>(main, "buttonRemove");

        FileList.SelectedIndices.Clear();
        FileList.Items[2].Selected = true;
        // Called explicitly after the selection changes, so the button states do not depend on
        // selection events having been raised.
        Gui.Call(main, "UpdateSelection");
        // With the last item selected, up and remove are enabled and down is not.
        Assert.True(up.Enabled && !down.Enabled && remove.Enabled);
        Gui.Call(main, "buttonFFUp_Click", null, EventArgs.Empty);
        // [a, b, c] with c selected moved up gives [a, c, b].
        Assert.Equal(new[] { files[0], files[2], files[1] }, Listed());

        FileList.SelectedIndices.Clear();
        FileList.Items[0].Selected = true;
        Gui.Call(main, "UpdateSelection");
        Assert.True(!up.Enabled && down.Enabled);
        Gui.Call(main, "buttonFFDown_Click", null, EventArgs.Empty);
        // [a, c, b] with a selected moved down gives [c, a, b].
        Assert.Equal(new[] { files[2], files[0], files[1] }, Listed());

        Gui.Call(main, "menuSelectAll_Click", null, EventArgs.Empty);
        Assert.Equal(3, FileList.SelectedItems.Count);
        Gui.Call(main, "UpdateSelection");
        // With all three selected, both move buttons are disabled.
        Assert.True(!up.Enabled && !down.Enabled);

        FileList.SelectedIndices.Clear();
        FileList.Items[1].Selected = true;
        // Removing index 1 (a) from [c, a, b] leaves [c, b].
        Gui.Call(main, "buttonRemove_Click", null, EventArgs.Empty);
        Assert.Equal(new[] { files[2], files[1] }, Listed());

        Gui.Call(main, "menuClearList_Click", null, EventArgs.Empty);
        Assert.Empty(Listed());
        // An empty list disables both remove and convert.
        Assert.True(!remove.Enabled && !Gui.Get<Button>(main, "buttonConvert").Enabled);
    }

    [Fact]
    public void ListIsLoadedUpToTheFirstEmptyLineAndSaved()
    {
        string a = Gui.Clip(dir, "a.mp4"), b = Gui.Clip(dir, "b.mp3");
        string list = Path.Combine(dir, "list.dmv");
        // The empty third line ends the list, so c must not be loaded.
        File.WriteAllLines(list, new[] { a, b, "", Gui.Clip(dir, "c.mp4") });
        // The list uses openFileDialog1, a different dialog from the one that adds files.
        ChooseFiles(Gui.Get<OpenFileDialog>(main, "openFileDialog1"), new[] { list });
        Gui.Call(main, "menuLoadList_Click", null, EventArgs.Empty);
        Assert.Equal(new[] { a, b }, Listed());

        // Each line is written through the string lookup, so the file holds its digits.
        string saved = Path.Combine(dir, "saved.dmv");
        ChooseFiles(Gui.Get<SaveFileDialog>(main, "saveFileDialog"), new[] { saved });
        Gui.Call(main, "menuSaveList_Click", null, EventArgs.Empty);
        // The saved file is compared whole, so any extra separator or trailing newline fails the
        // assertion.
        Assert.Equal("44644464", File.ReadAllText(saved));
    }

    [Fact]
    public void LoadListReportsFilesThatCannotBeOpenedAndGoesOn()
    {
        string a = Gui.Clip(dir, "a.mp4"), text = Path.Combine(dir, "notes.txt"), list = Path.Combine(dir, "list.dmv");
        File.WriteAllText(text, "not media");
        // A missing path and a non-media file come before a valid one, so loading must report both
        // and still add a.
        File.WriteAllLines(list, new[] { Path.Combine(dir, "missing.mp4"), text, a });
        Func<string> message = null;
        ChooseFiles(Gui.Get<OpenFileDialog>(main, "openFileDialog1"), new[] { list }, () => message = Gui.AcceptDialog());
        Gui.Call(main, "menuLoadList_Click", null, EventArgs.Empty);
        Assert.Equal(new[] { a }, Listed());
        Assert.Contains(CommonDataText("FilesNotOpened"), message());
    }

    // Converts the list; returns the lines of the progress window, read once the conversion is
    // over, then closes it.
    string[] Convert(Action<FormProgress> whileRunning = null)
    {
        return Convert(main, whileRunning);
    }

    /// <summary>
    /// Static and internal so other test classes can run a conversion on their own window.
    /// </summary>
    internal static string[] Convert(Main main, Action<FormProgress> whileRunning = null)
    {
        string[] lines = null;
        // Returns false for any dialog that is not the progress window, so the timer keeps ticking
        // through other dialogs.
        Gui.OnDialog(d =>
        {
            FormProgress progress = d as FormProgress;
            if (progress == null)
                return false;
            // whileRunning is called on every tick while the window is open, not just once.
            whileRunning?.Invoke(progress);
            // Keeps waiting until the window reports the Completed mode.
            if (Gui.Get<AlnoZa.AppFxApi.ProgressDisplayMode>(progress, "displayMode") != AlnoZa.AppFxApi.ProgressDisplayMode.Completed)
                return false;
            // Each line is built as text|colour name, e.g. a path followed by |ControlText, so the
            // colour can be asserted alongside the text.
            lines = progress.Controls.OfType<ListView>().Single().Items.Cast<ListViewItem>().Select(i => i.Text + "|" + i.ForeColor.Name).ToArray();
            Assert.Equal(100, progress.Controls.OfType<ProgressBar>().Last().Value);
            // Stop on a finished window dismisses it, which lets the modal call in
            // buttonConvert_Click return.
            Gui.Get<Button>(progress, "buttonStop").PerformClick();
            return true;
        });
        // Blocks until the watcher closes the progress window; lines is filled in by then.
        Gui.Call(main, "buttonConvert_Click", null, EventArgs.Empty);
        return lines;
    }

    [Fact]
    public void ConvertWritesThePresetsOutputAndReportsFailures()
    {
        string log = Path.Combine(dir, "calls.log");
        // The chained assignment points both the player and the file manager at one recorder
        // script, so a single log collects calls from both.
        AudioFilePlayer.PlayerCommand = FileUtils.FileManager = Gui.Recorder(dir, log);
        try
        {
            string a = Gui.Clip(dir, "a.mp4"), b = Gui.Clip(dir, "b.mp3");
            main.AddFileToList(a);
            main.AddFileToList(b);
            // Preset 1 is expected to give a 320x240 video and, for the mp3, an mp4 holding only
            // audio.
            Gui.Get<AlnoZa.Controls.DoubleCombo>(main, "eDoubleCombo1").SelectedIndex = 1;
            string[] lines = Convert();
            string folder = (string)Gui.Call(main, "GetCurrentOutputFolderPath");
            Assert.Equal("320x240", Probe(Path.Combine(folder, "a.mp4"), "stream=width,height", "x"));
            Assert.Equal("audio", Probe(Path.Combine(folder, "b.mp4"), "stream=codec_type", "|"));
            // WindowText is mapped to ControlText so either default text colour passes; the
            // summary line must be green.
            Assert.Equal(new[] { a + "|ControlText", b + "|ControlText", CommonDataText("ConversionCompleteSuccessful") + "|Green" }, lines.Select(l => l.Replace("WindowText", "ControlText")));
            Assert.Contains("frequency=880", File.ReadAllText(log));

            // A file that can no longer be read fails, in the error colour, and is counted.
            File.WriteAllText(b, "broken");
            lines = Convert();
            Assert.Contains(b + "|Red", lines);
            // The last line's text, before the colour, is the summary for a run that had failures.
            Assert.Equal(CommonDataText("SomeFilesWereNotProcessed"), lines.Last().Split('|')[0]);
            Assert.Contains("frequency=220", File.ReadAllText(log));

            Gui.Call(main, "buttonOpenOutputDir_Click", null, EventArgs.Empty);
            // The file manager starts asynchronously, so the log is polled for up to 5 seconds;
            // paths are compared with forward slashes.
            Gui.Until(() => File.ReadAllText(log).Contains(folder.Replace('\\', '/')), 5000);
            Assert.Contains(folder.Replace('\\', '/'), File.ReadAllText(log));
        }
        finally
        {
            // The static commands are restored even when an assertion fails, so they do not carry
            // over into later tests.
            AudioFilePlayer.PlayerCommand = "ffplay";
            FileUtils.FileManager = "xdg-open";
        }
    }

    [Fact]
    public void ConvertingAgainToAnotherExtensionKeepsTheEarlierOutput()
    {
        main.AddFileToList(Gui.Clip(dir, "clip1.mp4"));
        // Preset 2 writes .avi files.
        Gui.Get<AlnoZa.Controls.DoubleCombo>(main, "eDoubleCombo1").SelectedIndex = 2;
        Convert();
        Convert();
        string folder = ((string)Gui.Call(main, "GetCurrentOutputFolderPath")).Replace('\\', '/');
        // The second run must write clip1 (1).avi beside clip1.avi rather than overwriting it.
        Assert.True(File.Exists(Path.Combine(folder, "clip1.avi")) && File.Exists(Path.Combine(folder, "clip1 (1).avi")));
    }

    internal static string Probe(string file, string entries, string separator)
    {
        // -of csv with p=0 drops the section name and s= sets the field separator; e.g. width 320
        // and height 240 with separator x give 320x240.
        using (var p = System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("ffprobe",
            "-v error -show_entries " + entries + " -of csv=p=0:s=" + separator + " \"" + file.Replace('\\', '/') + "\"") { UseShellExecute = false, RedirectStandardOutput = true }))
            return p.StandardOutput.ReadToEnd().Trim().Replace("\n", "|");
    }

    [Fact]
    public void CancelStopsTheWorkerRemovesTheUnfinishedOutputAndHides()
    {
        // A 120-second clip keeps the conversion running long enough for Stop to arrive mid-run.
        string a = Gui.Clip(dir, "long.mp4", 120);
        for (int i = 0; i < 3; i++)
            main.AddFileToList(File.Exists(a + i) ? a + i : CopyOf(a, i));
        bool stopped = false;
        Gui.OnDialog(d =>
        {
            FormProgress progress = d as FormProgress;
            // Waits until the progress list has at least two lines before pressing Stop.
            if (progress == null || progress.Controls.OfType<ListView>().Single().Items.Count < 2)
                return false;
            Gui.Get<Button>(progress, "buttonStop").PerformClick();
            stopped = true;
            return true;
        });
        Gui.Call(main, "buttonConvert_Click", null, EventArgs.Empty);
        Assert.True(stopped);
        // After Stop the progress window is hidden, not disposed.
        Assert.False(Gui.Get<FormProgress>(main, "workerForm").Visible);
        string folder = ((string)Gui.Call(main, "GetCurrentOutputFolderPath")).Replace('\\', '/');
        // No partly written output may stay in the output folder.
        Assert.Empty(Directory.GetFiles(folder));
        Assert.True(main.Enabled);
    }

    string CopyOf(string file, int i)
    {
        string copy = Path.Combine(dir, "long" + i + ".mp4");
        File.Copy(file, copy);
        return copy;
    }

    [Fact]
    public void ShutdownWhenDoneCallsShootAndClosesTheProgram()
    {
        string log = Path.Combine(dir, "shutdown.log");
        // The shutdown command is replaced by a recorder, so only its arguments are logged.
        Functions.ShutdownCommand = Gui.Recorder(dir, log);
        try
        {
            main.AddFileToList(Gui.Clip(dir, "a.mp4"));
            // The option is set through the window's property provider, as the options dialog
            // would set it.
            Gui.Get<PropsProvider>(main, "optionsProps").Set(OptionsForm.ConvertShutdown_PN, 1);
            Gui.OnDialog(d => d is FormProgress && !d.Visible);
            Gui.Call(main, "buttonConvert_Click", null, EventArgs.Empty);
            // Allows up to 10 seconds for the window to close or hide by itself after the run.
            Assert.True(Gui.Until(() => main.IsDisposed || !main.Visible, 10000));
            Assert.True(Gui.Until(() => File.Exists(log), 5000));
            // The recorded arguments must be exactly -h now.
            Assert.Equal("-h now", File.ReadAllText(log).Trim());
        }
        finally
        {
            Functions.ShutdownCommand = "shutdown";
        }
    }

    [Fact]
    public void PreviewPlaysAudioWithPlayStopToggleAndOpensVideo()
    {
        string log = Path.Combine(dir, "player.log");
        AudioFilePlayer.PlayerCommand = Gui.Recorder(dir, log);
        try
        {
            ToolStripMenuItem preview = Gui.Get<ToolStripMenuItem>(main, "menuPreview");
            // On the empty list, Preview does nothing.
            preview.PerformClick();
            // No log file means the player was never started.
            Assert.False(File.Exists(log));

            string audio = Gui.Clip(dir, "b.mp3"), video = Gui.Clip(dir, "a.mp4");
            main.AddFileToList(audio);
            main.AddFileToList(video);
            FileList.SelectedIndices.Clear();
            FileList.Items[0].Selected = true;
            preview.PerformClick();
            // While playing, the menu item reads Stop.
            Assert.Equal(CommonDataText("Stop"), preview.Text);
            Assert.True(Gui.Until(() => File.Exists(log), 5000));
            preview.PerformClick();
            // A second click stops playback and the label returns to Play.
            Assert.Equal(CommonDataText("Play"), preview.Text);

            FileList.SelectedIndices.Clear();
            FileList.Items[1].Selected = true;
            preview.PerformClick();
            // Waits for the second player call; on timeout the failure message shows the log, or
            // "no log".
            Assert.True(Gui.Until(() => File.Exists(log) && File.ReadAllLines(log).Length == 2, 5000), File.Exists(log) ? File.ReadAllText(log) : "no log");
            string[] calls = File.ReadAllLines(log);
            // Audio is played with -nodisp as the first argument, the video without it, and each
            // call ends with the file's path.
            Assert.StartsWith("-nodisp", calls[0]);
            Assert.EndsWith(audio, calls[0]);
            Assert.DoesNotContain("-nodisp", calls[1]);
            Assert.EndsWith(video, calls[1]);
        }
        finally
        {
            AudioFilePlayer.PlayerCommand = "ffplay";
        }
    }

    internal static string CommonDataText(string name)
    {
        // Reads a static property of CommonData by name, so the expected texts follow the
        // resources; an unknown name makes GetProperty return null and the call throw.
        return (string)typeof(AlnoZa.Resources.CommonData).GetProperty(name).GetValue(null, null);
    }
}
