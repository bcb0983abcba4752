/*
 * Tests the YouTube-to-DVD window against a local VideoSite on a fixed port, built over a folder
 * of ffmpeg clips, with YouTubeFunctions.SiteHost pointed at it. Links are typed into the link box
 * and added with the private AddLink. Convert sets the quality, burner, keep and hide controls,
 * then registers one dialog watcher. That watcher answers message boxes with Yes, records their
 * texts in messages, reads the progress window's lines and presses Stop, early or once the run
 * completes. The assertions check the VIDEO_TS folder and the files left beside it.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using AlnoZa.AppFxApi;
using AlnoZa.DialogForms;
using AlnoZa.YoutubeUtils;
using Xunit;
using DvdMain = FreeYouTubeToDVDConverter.Main;

public class DvdTests : IDisposable
{
    /// <summary>
    /// Shared by the site, the link base Site and SiteHost.
    /// </summary>
    const int Port = 8766;
    static readonly string Site = "http://127.0.0.1:" + Port;
    readonly string dir = Path.Combine(Path.GetTempPath(), "dvd-" + Guid.NewGuid().ToString("N"));
    readonly string clips, folder;
    readonly VideoSite site;
    DvdMain main;

    public DvdTests()
    {
        Gui.ResetProgram("FreeYouTubeToDVDConverter");
        clips = Path.Combine(dir, "site");
        folder = Path.Combine(dir, "dvd");
        // Makes five 1-second clips: two single videos and three under list/, whose folder Clip
        // creates.
        foreach (string name in new[] { "one.mp4", "two.mp4", "list/a.mp4", "list/b.mp4", "list/c.mp4" })
            Gui.Clip(Path.GetDirectoryName(Path.Combine(clips, name)), Path.GetFileName(name), 1);
        // An empty text file; the tests expect its watch page to hold no video.
        File.WriteAllText(Path.Combine(clips, "nothing.txt"), "");
        site = new VideoSite(clips, Port);
        main = new DvdMain();
        // SiteHost takes host and port without a scheme.
        YouTubeFunctions.SiteHost = "127.0.0.1:" + Port;
        main.Show();
        Gui.Get<TextBox>(main, "boxFolder").Text = folder;
    }

    public void Dispose()
    {
        // The site is disposed before the window closes, and the folder goes last.
        Gui.StopWatching();
        site.Dispose();
        if (!main.IsDisposed)
            main.Close();
        Directory.Delete(dir, true);
    }

    TreeView List { get { return Gui.Get<TreeView>(main, "list"); } }

    /// <summary>
    /// Each link is typed and added on its own, since AddLink reads the one box.
    /// </summary>
    void Add(params string[] links)
    {
        foreach (string link in links)
        {
            Gui.Get<TextBox>(main, "boxLink").Text = link;
            Gui.Call(main, "AddLink");
        }
    }

    // The messages shown during the last run.
    readonly System.Collections.Generic.List<string> messages = new System.Collections.Generic.List<string>();

    // Runs a conversion; returns the progress window's lines once the run is over. stop, given
    // the lines and the messages so far, tells when to press Stop.
    string[] Convert(int quality, bool keep = false, int burner = 2, bool hide = false, Func<string[], bool> stop = null)
    {
        // The controls are set anew on every call, so each run uses only the arguments given.
        Gui.Get<ComboBox>(main, "comboQuality").SelectedIndex = quality;
        Gui.Get<ComboBox>(main, "comboBurner").SelectedIndex = burner;
        Gui.Get<CheckBox>(main, "checkKeep").Checked = keep;
        Gui.Get<CheckBox>(main, "checkHide").Checked = hide;
        string[] lines = null;
        bool stopped = false;
        Gui.OnDialog(d =>
        {
            // Yes to overwriting the DVD; other messages, also those of the downloader's thread,
            // are closed on their thread.
            Form[] open = Application.OpenForms.Cast<Form>().Where(f => f.Modal && f.Visible && !(f is FormProgress)).ToArray();
            foreach (Form message in open)
            {
                try
                {
                    message.BeginInvoke((Action)(() => message.DialogResult = DialogResult.Yes));
                    // A message still open at the next tick is answered and recorded again, so
                    // messages may hold repeats; the tests only check for containment.
                    messages.Add(Gui.Texts(message));
                }
                catch (InvalidOperationException)
                {
                    // Closed meanwhile.
                }
            }
            // The progress window is found among all open forms by visibility alone, not by being
            // modal.
            FormProgress progress = Application.OpenForms.OfType<FormProgress>().FirstOrDefault(f => f.Visible);
            // The rest waits for the next tick, once the messages are gone.
            if (progress == null || open.Length > 0)
                return false;
            // Read on every tick, so the array returned is the one from the last tick that read
            // it.
            lines = progress.Controls.OfType<ListView>().Single().Items.Cast<ListViewItem>().Select(i => i.Text).ToArray();
            // stop sees the lines together with every message so far, and Stop is pressed at most
            // once per run.
            if (stop != null && !stopped && stop(lines.Concat(messages).ToArray()))
            {
                stopped = true;
                Gui.Get<Button>(progress, "buttonStop").PerformClick();
            }
            if (Gui.Get<ProgressDisplayMode>(progress, "displayMode") != ProgressDisplayMode.Completed)
                return false;
            // After completion, Stop closes the window and the watcher ends.
            Gui.Get<Button>(progress, "buttonStop").PerformClick();
            return true;
        });
        // Returns once the watcher has closed the progress window.
        Gui.Call(main, "Convert");
        return lines;
    }

    bool HasDvd()
    {
        // A DVD counts as made when VIDEO_TS.IFO exists and at least one VTS_01 VOB file is
        // present.
        return File.Exists(Path.Combine(folder, "VIDEO_TS", "VIDEO_TS.IFO")) && Directory.GetFiles(Path.Combine(folder, "VIDEO_TS"), "VTS_01_*.VOB").Length > 0;
    }

    string[] Downloaded()
    {
        // Lists files outside VIDEO_TS and AUDIO_TS relative to the folder (the +1 drops the
        // separator), sorted, e.g. list/a.mp4.
        return Directory.GetFiles(folder, "*", SearchOption.AllDirectories).Where(f => !f.Contains("VIDEO_TS") && !f.Contains("AUDIO_TS")).Select(f => f.Substring(folder.Length + 1)).OrderBy(f => f).ToArray();
    }

    static string Text(string name)
    {
        return ConverterTests.CommonDataText(name);
    }

    [Fact]
    public void LinksAreAddedAndArranged()
    {
        Add(Site + "/watch?v=one", Site + "/playlist?list=list");
        Assert.Equal(new[] { "one", "list" }, List.Nodes.Cast<TreeNode>().Select(n => n.Text));
        Assert.Equal(new[] { "a", "b", "c" }, List.Nodes[1].Nodes.Cast<TreeNode>().Select(n => n.Text));
        List.Nodes[1].Nodes[1].Checked = false;
        // Unchecking a tree node must update the checked flag of the matching child in the
        // parent's Tag.
        Assert.False(((DownloadingInfo)List.Nodes[1].Tag).childs[1].IsChecked);

        // An unreachable host and an unknown id must each raise the same message and add nothing,
        // leaving two nodes.
        foreach (string link in new[] { "http://example.invalid/watch?v=one", Site + "/watch?v=unknown" })
        {
            // Registered before Add, because AddLink shows the message modally.
            Func<string> message = Gui.AcceptDialog();
            Add(link);
            Assert.Contains(FreeYouTubeToDVDConverter.StringResources.SomeURLsNotOpen, message());
        }
        Assert.Equal(2, List.Nodes.Count);

        Add(Site + "/watch?v=two");
        List.SelectedNode = List.Nodes[2];
        // two is selected at index 2; up gives one, two, list.
        Gui.Get<Button>(main, "buttonUp").PerformClick();
        Assert.Equal(new[] { "one", "two", "list" }, List.Nodes.Cast<TreeNode>().Select(n => n.Text));
        // down moves two back to index 2, and remove then leaves one and list.
        Gui.Get<Button>(main, "buttonDown").PerformClick();
        Gui.Get<Button>(main, "buttonRemove").PerformClick();
        Assert.Equal(new[] { "one", "list" }, List.Nodes.Cast<TreeNode>().Select(n => n.Text));
    }

    [Fact]
    public void TwoVideosMakeADvdAndTheDownloadsGo()
    {
        Add(Site + "/watch?v=one", Site + "/watch?v=two");
        string[] lines = Convert(3);
        Assert.True(HasDvd());
        Assert.Contains(Text("ConversionCompleteSuccessful"), lines);
        // Without keep, the downloaded files are deleted after the DVD is made.
        Assert.Empty(Downloaded());
    }

    [Fact]
    public void OnlyTheCheckedVideosOfAPlaylistGoOnTheDvd()
    {
        Add(Site + "/playlist?list=list");
        // Unchecking b leaves only a and c on the DVD and kept on disk.
        List.Nodes[0].Nodes[1].Checked = false;
        string[] lines = Convert(3, keep: true);
        Assert.True(HasDvd());
        Assert.Contains(Text("ConversionCompleteSuccessful"), lines);
        // The output extension comes through the string lookup.
        Assert.Equal(new[] { "list/a.5950", "list/c.5950" }, Downloaded());
    }

    [Fact]
    public void QualitiesThatNeedConversionAreConverted()
    {
        Add(Site + "/watch?v=one");
        // Both qualities run into the same folder with keep set, so both converted files stay.
        foreach (int quality in new[] { 4, 6 })
        {
            string[] lines = Convert(quality, keep: true);
            Assert.Contains(Text("ConversionCompleteSuccessful"), lines);
            Assert.True(HasDvd());
        }
        // Converted to MPEG-2 for quality 4, from MP4 to the FLV quality's file for 6.
        Assert.Equal(new[] { "one.5962", "one.5974" }, Downloaded());
        Assert.Equal("mpeg2video", ConverterTests.Probe(Path.Combine(folder, "one.5962"), "stream=codec_name", "|").Split('|')[0]);
    }

    [Fact]
    public void CancelDuringDownloadAndDvdBuildStopsAndCleansUp()
    {
        Add(Site + "/watch?v=one", Site + "/watch?v=two");
        // The site is slowed so that Stop can be pressed while a video is still downloading.
        site.BytesPerSecond = 10000;
        string[] lines = Convert(3, stop: l => l.Contains(Text("VideoDownloading")));
        Assert.Contains(Text("CancelProcess"), lines);
        Assert.Empty(Downloaded());

        site.BytesPerSecond = 0;
        // Second cancel, during DVD creation; the temporary folder must be removed along with the
        // downloads.
        lines = Convert(3, stop: l => l.Contains(FreeYouTubeToDVDConverter.StringResources.DVDVideoCreation));
        Assert.Contains(Text("CancelProcess"), lines);
        Assert.Empty(Downloaded());
        Assert.False(Directory.Exists(Path.Combine(folder, "6102")));

        // A full run after both cancels must still succeed in the same folder.
        lines = Convert(3);
        Assert.Contains(Text("ConversionCompleteSuccessful"), lines);
        Assert.True(HasDvd());
    }

    [Fact]
    public void OverwritingADvdLeavesTheNewDvdAlone()
    {
        Add(Site + "/watch?v=one");
        Convert(3, keep: true);
        // The second run hits the existing DVD; the watcher's Yes lets it overwrite.
        Convert(3, keep: true);
        Assert.Contains(messages, m => m.Contains(FreeYouTubeToDVDConverter.StringResources.VIDEO_TSExists));
        Assert.True(HasDvd());
        // No VTS_02 files means the new DVD replaced the old title set rather than adding to it.
        Assert.Empty(Directory.GetFiles(Path.Combine(folder, "VIDEO_TS"), "VTS_02_*"));
    }

    [Fact]
    public void TheDvdStaysWhenItsTemporaryFolderCannotBeMade()
    {
        // A file in the way of the temporary folder, whose name comes through the string lookup.
        Directory.CreateDirectory(folder);
        // An empty file takes the temporary folder's name, so that folder cannot be created.
        File.WriteAllText(Path.Combine(folder, "6102"), "");
        Add(Site + "/watch?v=one");
        Assert.Contains(Text("ConversionCompleteSuccessful"), Convert(3));
        Assert.True(HasDvd());
    }

    [Fact]
    public void RetryIntoTheSameFolderReusesTheDownloads()
    {
        Add(Site + "/watch?v=one");
        Convert(3, keep: true);
        // With the site gone, the second run can only succeed by reusing the kept download;
        // VIDEO_TS is removed so the DVD is built again.
        site.Dispose();
        Directory.Delete(Path.Combine(folder, "VIDEO_TS"), true);
        string[] lines = Convert(3, keep: true);
        Assert.Contains(Text("ConversionCompleteSuccessful"), lines);
        Assert.True(HasDvd());
    }

    [Fact]
    public void FailuresAreReported()
    {
        // A page without a video: its message, and the run goes on.
        Add(Site + "/watch?v=nothing", Site + "/watch?v=one");
        string[] lines = Convert(3);
        Assert.Contains(messages, m => m.Contains(Text("LinkNotContainVideo")));
        Assert.Contains(Text("ConversionCompleteSuccessful"), lines);

        // Nothing downloaded at all: the FAQ message.
        List.Nodes.Clear();
        messages.Clear();
        Add(Site + "/watch?v=nothing");
        // A run with nothing downloaded is stopped as soon as the FAQ message appears.
        Convert(3, stop: l => l.Any(m => m.Contains(Text("DownloadFailedSeeFaq"))));
        Assert.Contains(messages, m => m.Contains(Text("DownloadFailedSeeFaq")));

        // The site stops during a download: the no-connection line.
        List.Nodes.Clear();
        Add(Site + "/watch?v=one");
        // Slowed so the download is still in progress when the site is disposed.
        site.BytesPerSecond = 4000;
        bool seen = false;
        Convert(3, stop: l =>
        {
            if (l.Contains(Text("VideoDownloading")))
                site.Dispose();
            // seen accumulates over ticks, so the no-connection line counts even after it has
            // scrolled out of later reads.
            seen |= l.Contains(Text("NoConnection"));
            return seen && l.Any(m => m.Contains(Text("DownloadFailedSeeFaq")));
        });
        Assert.True(seen);
    }

    [Fact]
    public void BurnerModesStartTheBurnerOrHideTheWindow()
    {
        // Burner.exe sits beside the test assembly, and its log is written beside it.
        string burner = Path.Combine(Path.GetDirectoryName(new Uri(typeof(DvdTests).Assembly.CodeBase).LocalPath), "Burner.exe");
        string log = Path.Combine(Path.GetDirectoryName(burner), "burner.log");
        // Removes a log left by an earlier run, so the line counts start at zero.
        File.Delete(log);
        // Runs Burner.exe once with --register through the executable that runs the tests, and
        // waits for it to finish.
        System.Diagnostics.Process.Start(System.Diagnostics.Process.GetCurrentProcess().MainModule.FileName, "\"" + burner + "\" --register").WaitForExit();
        Add(Site + "/watch?v=one");
        foreach (int mode in new[] { 0, 1 })
        {
            Convert(3, keep: true, burner: mode);
            Assert.False(Gui.Get<FormProgress>(main, "progress").Visible);
            // Each mode adds one log line: one line after mode 0 and two after mode 1, within 10
            // seconds.
            Assert.True(Gui.Until(() => File.Exists(log) && File.ReadAllLines(log).Length == mode + 1, 10000));
            string call = File.ReadAllLines(log)[mode];
            // The arguments around the folder come through the string lookup.
            Assert.Contains("6290" + folder + "62966302", call);
            // Only the mode 1 call ends with that text.
            Assert.Equal(mode == 1, call.EndsWith("6328"));
        }
        // Mode 2 with hide set hides the window and does not start the burner, so the log stays at
        // two lines.
        Convert(3, keep: true, burner: 2, hide: true);
        Assert.False(Gui.Get<FormProgress>(main, "progress").Visible);
        Assert.Equal(2, File.ReadAllLines(log).Length);
    }
}
