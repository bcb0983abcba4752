using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using AlnoZa.AppFx;
using AlnoZa.DialogForms;
using AlnoZa.Resources;
using AlnoZa.YoutubeUtils;
using YouTubeDvdConverter;

namespace FreeYouTubeToDVDConverter
{
    /// <summary>
    /// The main window: links in (a playlist shows its videos, each of which can be unchecked), the
    /// quality, the DVD folder and what follows, then Convert.
    /// </summary>
    public class Main : DvsMain
    {
        /// <summary>
        /// Registry property that, when set, replaces the default video site host.
        /// </summary>
        public const string VideoSiteHost_PN = "VideoSiteHost";
        // The qualities that the downloader knows, by index.
        private static readonly string[] Qualities = { "MP4 4096p", "MP4 1080p", "MP4 720p", "MP4 360p", "MP4 720p (converted)", "MP4 360p (converted)", "FLV 720p", "FLV 480p", "FLV 240p" };
        // The burner modes: open the burner, burn at once, nothing.
        private static readonly string[] BurnerModes = { "Open in DVD burner", "Burn with DVD burner", "Do not burn" };

        private readonly Label labelLink = new Label { Location = new Point(12, 15), AutoSize = true };
        private readonly TextBox boxLink = new TextBox { Location = new Point(90, 12), Width = 420 };
        private readonly Button buttonAdd = new Button { Location = new Point(520, 10), Width = 90 };
        private readonly TreeView list = new TreeView { Location = new Point(12, 42), Size = new Size(498, 220), CheckBoxes = true, HideSelection = false };
        private readonly Button buttonRemove = new Button { Location = new Point(520, 42), Width = 90 };
        private readonly Button buttonUp = new Button { Location = new Point(520, 74), Size = new Size(40, 30) };
        private readonly Button buttonDown = new Button { Location = new Point(570, 74), Size = new Size(40, 30) };
        private readonly Label labelQuality = new Label { Location = new Point(12, 275), AutoSize = true };
        private readonly ComboBox comboQuality = new ComboBox { Location = new Point(120, 272), Width = 200, DropDownStyle = ComboBoxStyle.DropDownList };
        private readonly Label labelFolder = new Label { Location = new Point(12, 305), AutoSize = true };
        private readonly TextBox boxFolder = new TextBox { Location = new Point(120, 302), Width = 390 };
        private readonly Button buttonBrowse = new Button { Location = new Point(520, 300), Width = 90 };
        private readonly Label labelBurner = new Label { Location = new Point(12, 335), AutoSize = true };
        private readonly ComboBox comboBurner = new ComboBox { Location = new Point(120, 332), Width = 200, DropDownStyle = ComboBoxStyle.DropDownList };
        private readonly CheckBox checkKeep = new CheckBox { Location = new Point(12, 362), AutoSize = true };
        private readonly CheckBox checkHide = new CheckBox { Location = new Point(12, 386), AutoSize = true };
        private readonly CheckBox checkMultiThreaded = new CheckBox { Location = new Point(12, 410), AutoSize = true };
        private readonly Button buttonConvert = new Button { Location = new Point(500, 400), Size = new Size(110, 32) };
        private readonly FolderBrowserDialog folderDialog = new FolderBrowserDialog();
        private readonly FormProgress progress;
        private readonly YouTubeDvdDownloader downloader;

        public Main()
        {
            ClientSize = new Size(622, 444);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            StartPosition = FormStartPosition.CenterScreen;
            Controls.AddRange(new Control[] { labelLink, boxLink, buttonAdd, list, buttonRemove, buttonUp, buttonDown, labelQuality, comboQuality, labelFolder, boxFolder, buttonBrowse, labelBurner, comboBurner, checkKeep, checkHide, checkMultiThreaded, buttonConvert });
            comboQuality.Items.AddRange(Qualities);
            // Index 3 is "MP4 360p". Convert passes the index, not the text, so reordering
            // Qualities changes what the downloader receives.
            comboQuality.SelectedIndex = 3;
            comboBurner.Items.AddRange(BurnerModes);
            // Index 2 is "Do not burn"; BurnerMode is likewise sent as an index.
            comboBurner.SelectedIndex = 2;
            buttonUp.Image = Properties.Resources.up;
            buttonDown.Image = Properties.Resources.down;
            AcceptButton = buttonAdd;

            // Must stay ahead of the lines below, which read propman, log, appPersonalProfileDir
            // and locMgr.
            Init(true);
            Icon = Properties.Resources.MainIcon;
            Text = GetAppTitleWithVersion();
            // An unset property leaves the current host in place.
            YouTubeFunctions.SiteHost = propman[VideoSiteHost_PN] ?? YouTubeFunctions.SiteHost;
            boxFolder.Text = Path.Combine(appPersonalProfileDir, "DVD");

            // The downloader comes first because the progress window is built with its
            // CancelDownload.
            downloader = new YouTubeDvdDownloader(log);
            // Raised when a run was cancelled: the progress window can then be closed.
            downloader.Completed += args => { progress.DisplayMode = AlnoZa.AppFxApi.ProgressDisplayMode.Completed; Enabled = true; };
            progress = new FormProgress(downloader.CancelDownload, this) { Icon = Icon };
            progress.SetCaptionBase(StringResources.DVDVideoCreation, true);
            locMgr.Add(progress);

            buttonAdd.Click += (s, e) => AddLink();
            buttonRemove.Click += (s, e) => { if (list.SelectedNode != null) list.SelectedNode.Remove(); };
            buttonUp.Click += (s, e) => MoveSelected(-1);
            buttonDown.Click += (s, e) => MoveSelected(1);
            buttonBrowse.Click += (s, e) => { if (folderDialog.ShowDialog(this) == DialogResult.OK) boxFolder.Text = folderDialog.SelectedPath; };
            buttonConvert.Click += (s, e) => Convert();
            // Every node's Tag is a DownloadingInfo set in AddLink, and the cast relies on that.
            list.AfterCheck += (s, e) => ((DownloadingInfo)e.Node.Tag).IsChecked = e.Node.Checked;
            // Fills all texts once at start-up.
            SetCulture(null);
        }

        /// <summary>
        /// The texts always come from CommonData; the culture argument is not read.
        /// </summary>
        public override void SetCulture(string culture)
        {
            labelLink.Text = CommonData.Link;
            buttonAdd.Text = CommonData.Add;
            buttonRemove.Text = CommonData.Remove;
            labelQuality.Text = CommonData.Quality;
            labelFolder.Text = CommonData.OutputFolder;
            buttonBrowse.Text = CommonData.Browse;
            labelBurner.Text = CommonData.BurnerMode;
            checkKeep.Text = CommonData.KeepDownloadedFiles;
            checkHide.Text = CommonData.HideOnSuccess;
            checkMultiThreaded.Text = CommonData.MultithreadedDownload;
            buttonConvert.Text = CommonData.Convert;
        }

        /// <summary>Opens the typed link; a playlist brings its videos.</summary>
        private void AddLink()
        {
            DownloadingInfo info;
            try
            {
                // On failure the warning is shown, and the link stays in the box so it can be
                // corrected.
                info = DownloadingInfo.Open(boxLink.Text.Trim());
            }
            catch (Exception ex)
            {
                log.Error("AddLink: " + ex.Message);
                MessageBox.Show(this, StringResources.SomeURLsNotOpen + Environment.NewLine + boxLink.Text, CommonData.Warning, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }
            TreeNode node = list.Nodes.Add(info.Title);
            // Tag is set before Checked, because checking a node already in the tree raises
            // AfterCheck, whose handler casts Tag.
            node.Tag = info;
            node.Checked = true;
            // A single video has no children; a playlist adds one checked node per video.
            foreach (DownloadingInfo child in info.childs)
                node.Nodes.Add(new TreeNode(child.Title) { Tag = child, Checked = true });
            node.Expand();
            boxLink.Clear();
        }

        private void MoveSelected(int step)
        {
            TreeNode node = list.SelectedNode;
            // Only top-level links move, and playlist videos keep their order. A step past either
            // end does nothing.
            if (node == null || node.Parent != null || node.Index + step < 0 || node.Index + step >= list.Nodes.Count)
                return;
            // Taken before Remove. For example, moving A down in [A,B,C] gives index 1, and
            // removing A leaves [B,C]; inserting at 1 gives [B,A,C].
            int index = node.Index + step;
            node.Remove();
            list.Nodes.Insert(index, node);
            // Reselected so repeated Up/Down clicks keep acting on the same node.
            list.SelectedNode = node;
        }

        private void Convert()
        {
            // All top-level links are passed, including unchecked ones; the check state travels in
            // each info's IsChecked.
            List<DownloadingInfo> infos = list.Nodes.Cast<TreeNode>().Select(n => (DownloadingInfo)n.Tag).ToList();
            // A playlist counts its videos and any other link counts 1. For example, a 12-video
            // playlist plus two links gives 14.
            int count = infos.Sum(i => i.IsPlaylist ? YouTubeFunctions.PlaylistVideosCount(i) : 1);
            string folder = boxFolder.Text;
            // An empty list returns without any message.
            if (count == 0)
                return;
            // Answering anything but Yes leaves the folder untouched.
            if (Directory.Exists(Path.Combine(folder, "VIDEO_TS")) &&
                MessageBox.Show(this, StringResources.VIDEO_TSExists, CommonData.Warning, MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes)
                return;
            // Does nothing if the folder already exists.
            Directory.CreateDirectory(folder);
            // The detailed view is used only when there is more than one video.
            progress.DisplayMode = count > 1 ? AlnoZa.AppFxApi.ProgressDisplayMode.ProgressDetailed : AlnoZa.AppFxApi.ProgressDisplayMode.ProgressSimple;
            downloader.Start(progress, new DownloaderSettings
            {
                DownloadingInfos = infos,
                VideosCount = count,
                QualityIndex = comboQuality.SelectedIndex,
                BurnerMode = comboBurner.SelectedIndex,
                KeepDownloadedFiles = checkKeep.Checked,
                HideOnSuccess = checkHide.Checked,
                MultiThreaded = checkMultiThreaded.Checked,
                OutputFolder = folder,
                DvdFolder = folder
            });
            progress.ShowProgressForm(folder);
        }
    }
}
