/*
 * Progress window implementing IProgressDlg: a list of step lines with optional icons, a bar for
 * the current item, a bar for the whole task and a row of two buttons. While the task runs, the
 * stop button and the close box both call the owner's stop handler. Once DisplayMode is Completed,
 * both hide and clear the window instead. SetProgress and SetTotalProgress move their work to the
 * UI thread, but the other members touch controls directly and must be called on that thread.
 * HideAndClear ends the showing and resets lines, bars and caption, so the same window can be
 * shown again.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using AlnoZa.AppFx;
using AlnoZa.AppFxApi;
using AlnoZa.Resources;
using AlnoZa.Utils;

namespace AlnoZa.DialogForms
{
    /// <summary>
    /// The progress window of a long task: a line a step, the progress of the current item and of
    /// the whole task, the stop button (Close once the task is done) and a button that opens the
    /// output folder. Progress may be set from any thread.
    /// </summary>
    public class FormProgress : LocalizableForm, IProgressDlg
    {
        public delegate void StopProgressHandler();

        public enum CommonIcons
        {
            Info,
            Error,
            Success
        }

        /// <summary>
        /// Stop calls this without a null check while the task is not yet completed.
        /// </summary>
        private readonly StopProgressHandler onStop;
        private readonly Form owner;
        private readonly ListView lines = new ListView { View = View.Details, HeaderStyle = ColumnHeaderStyle.None, FullRowSelect = true, Dock = DockStyle.Fill, SmallImageList = new ImageList() };
        private readonly ProgressBar progress = new ProgressBar { Dock = DockStyle.Bottom, Height = 18 };
        private readonly ProgressBar totalProgress = new ProgressBar { Dock = DockStyle.Bottom, Height = 18 };
        private readonly Button buttonStop = new Button { Width = 110 };
        private readonly Button buttonOpenFolder = new Button { Width = 110 };
        /// <summary>
        /// The default is ProgressSimple, so the total bar stays hidden until DisplayMode is set to
        /// ProgressDetailed.
        /// </summary>
        private ProgressDisplayMode displayMode;
        private string captionBase = "";
        private string outputFolder;
        /// <summary>
        /// Set only while HideAndClear runs, so the FormClosing handler below does not treat that
        /// closing as the user stopping the task.
        /// </summary>
        private bool hiding;

        public FormProgress(StopProgressHandler onStop, Form owner)
        {
            this.onStop = onStop;
            this.owner = owner;
            ClientSize = new Size(480, 300);
            StartPosition = FormStartPosition.CenterParent;
            MinimizeBox = MaximizeBox = false;
            ShowInTaskbar = false;
            lines.Columns.Add("", 450);
            FlowLayoutPanel buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 34, FlowDirection = FlowDirection.RightToLeft };
            buttons.Controls.Add(buttonStop);
            buttons.Controls.Add(buttonOpenFolder);
            // Docked controls are laid out from the last added back, so the buttons sit at the
            // very bottom with the total bar above them and the item bar above that, and the list
            // fills the rest.
            Controls.Add(lines);
            Controls.Add(progress);
            Controls.Add(totalProgress);
            Controls.Add(buttons);
            buttonStop.Click += (s, e) => Stop();
            buttonOpenFolder.Click += (s, e) => FileUtils.OpenDirectory(outputFolder);
            FormClosing += (s, e) =>
            {
                // UserClosing covers the close box and Alt+F4.
                if (e.CloseReason == CloseReason.UserClosing && !hiding)
                {
                    // Once the task is done the window closes as its Close button does.
                    e.Cancel = displayMode != ProgressDisplayMode.Completed;
                    Stop();
                }
            };
            // This sets the button texts and applies the initial display mode, which hides the
            // total bar.
            SetCulture(null);
        }

        public bool ShowProgressInCaption { get; set; }

        public ProgressDisplayMode DisplayMode
        {
            get { return displayMode; }
            set
            {
                displayMode = value;
                totalProgress.Visible = value == ProgressDisplayMode.ProgressDetailed;
                buttonStop.Text = value == ProgressDisplayMode.Completed ? CommonData.Close : CommonData.Stop;
            }
        }

        public override void SetCulture(string culture)
        {
            buttonOpenFolder.Text = CommonData.OpenOutputFolder;
            // Reapplying the mode gives the stop button its Stop or Close text in the new
            // language.
            DisplayMode = displayMode;
        }

        /// <summary>
        /// With applyNow false, the caption changes only at the next SetProgress while
        /// ShowProgressInCaption is set, or at HideAndClear.
        /// </summary>
        public void SetCaptionBase(string caption, bool applyNow)
        {
            captionBase = caption;
            if (applyNow)
                Text = caption;
        }

        /// <summary>
        /// Shows the window modally until the task is done and the window is closed.
        /// </summary>
        public void ShowProgressForm(string outputFolder)
        {
            this.outputFolder = outputFolder;
            // ShowDialog blocks until the window ends. If the window is already visible, only the
            // folder is updated and the call returns at once.
            if (!Visible)
                ShowDialog(owner);
        }

        public void HideAndClear()
        {
            // A modal window ends through its result, so that its owner is enabled again.
            hiding = true;
            if (Modal)
                DialogResult = DialogResult.OK;
            else
                Hide();
            // Clearing happens after the window is gone, so the next showing starts empty, and the
            // caption goes back to the base without a percentage.
            hiding = false;
            lines.Items.Clear();
            progress.Value = totalProgress.Value = 0;
            Text = captionBase;
        }

        private void Stop()
        {
            if (displayMode == ProgressDisplayMode.Completed)
                HideAndClear();
            else
                onStop();
        }

        public void SetProgress(int percent)
        {
            OnUiThread(() =>
            {
                // The bar clamps the value to 0 to 100, so 130 shows a full bar, but the caption
                // shows the raw number, "130 % - " followed by the base caption.
                progress.Value = Math.Max(0, Math.Min(100, percent));
                if (ShowProgressInCaption)
                    Text = percent + " % - " + captionBase;
            });
        }

        public void SetTotalProgress(int percent)
        {
            OnUiThread(() => totalProgress.Value = Math.Max(0, Math.Min(100, percent)));
        }

        private void OnUiThread(Action action)
        {
            // BeginInvoke queues the action without waiting, so worker threads do not block, and
            // it needs the window's handle to exist.
            if (InvokeRequired)
                BeginInvoke(action);
            else
                action();
        }

        public Color GetColor(ProgressColorKind kind)
        {
            // The colours are fixed: red for errors, green for success and the system text colour
            // for Current.
            return kind == ProgressColorKind.Error ? Color.Red : kind == ProgressColorKind.Success ? Color.Green : SystemColors.WindowText;
        }

        public void AddProcessString(ProcessingString line)
        {
            if (line == null)
                return;
            // An empty in-progress line gets the localized in-progress text. Every success line
            // gets the localized completion text, whatever its own text says.
            string text = line.Kind == ProcessingString.StringKind.InProgress && line.Text == "" ? CommonData.InProgress
                : line.Kind == ProcessingString.StringKind.Success ? CommonData.ConversionCompleteSuccessful
                : line.Text;
            ListViewItem item = lines.Items.Add(new string(' ', 4 * line.Indent) + text);
            // Success lines are always green, and every other line keeps its own colour.
            item.ForeColor = line.Kind == ProcessingString.StringKind.Success ? GetColor(ProgressColorKind.Success) : line.Color;
            if (line.Image != null && line.IconKey != null)
            {
                // The image list caches pictures by key, so the first picture stored under a key
                // is reused even when a later line brings a different one.
                if (!lines.SmallImageList.Images.ContainsKey(line.IconKey))
                    lines.SmallImageList.Images.Add(line.IconKey, line.Image);
                item.ImageKey = line.IconKey;
            }
            // This scrolls the list so that the newest line is in view.
            item.EnsureVisible();
        }

        public void AddProcessString(string text, CommonIcons icon, Color color)
        {
            AddProcessString(new ProcessingString(text, color));
        }

        public void RemoveLastProcessString()
        {
            // On an empty list nothing is removed.
            if (lines.Items.Count > 0)
                lines.Items.RemoveAt(lines.Items.Count - 1);
        }
    }
}
