using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using AlnoZa.AppFxApi;
using AlnoZa.Utils;
using AlnoZa.VideoUtils;

namespace AlnoZa.AVConverter
{
    /// <summary>
    /// Reads media files with ffprobe and converts them with ffmpeg on a worker thread. Progress,
    /// the next item and each item's end are reported from the worker thread; Complete comes on the
    /// thread that called Convert.
    /// </summary>
    public class AVConverter : IAVConverter
    {
        private ILogWriter log;
        private string directory;
        private string tempPath;
        private Dictionary<string, string> probe;
        private readonly BackgroundWorker worker = new BackgroundWorker { WorkerSupportsCancellation = true };
        /// <summary>
        /// Set once and never reset, so only the first Convert waits for the client; later runs
        /// start at once.
        /// </summary>
        private readonly ManualResetEvent clientReady = new ManualResetEvent(false);
        /// <summary>
        /// Written by the worker and read by Cancel on another thread.
        /// </summary>
        private volatile Process ffmpeg;
        private IList<ConversionItem> items;
        private Preset preset;
        private bool savePlaylist;

        public AVConverter()
        {
            worker.DoWork += OnDoWork;
            worker.RunWorkerCompleted += (s, e) => Complete?.Invoke(this, e);
        }

        public event EventHandler<ProgressChangedEventArgs> ProgressChanged;
        public event EventHandler<RunWorkerCompletedEventArgs> Complete;
        public event EventHandler<ItemProcessedEventArgs> ItemProcessed;
        public event EventHandler<EventArgs<int>> ProceedToNextItem;

        public void SetLogger(ILogWriter log)
        {
            this.log = log;
        }

        /// <summary>
        /// tagsWriter and reserved are ignored, and the result is always true.
        /// </summary>
        public bool Init(IMediaTagsWriter tagsWriter, string avConvDirectory, bool reserved)
        {
            directory = avConvDirectory;
            return true;
        }

        public void SetTempPath(string path)
        {
            tempPath = path;
        }

        public IList<BasicErrorInfo> ErrorInfos { get; private set; }

        public IList<string> SupportedVideoFormats { get { return VideoDefs.VideoFormats.Select(e => e.TrimStart('.')).ToList(); } }
        public IList<string> SupportedVideoCodecs { get { return new[] { "libx264", "mpeg4", "libvpx", "mpeg2video", "copy" }; } }
        public IList<string> VideoExtensions { get { return VideoDefs.VideoFormats; } }

        public void Open(string fileName)
        {
            probe = FFmpeg.Probe(directory, fileName);
            // A file whose probe shows no stream type counts as unopenable, just as a failed probe
            // does.
            if (probe == null || !probe.Keys.Any(k => k.EndsWith(".codec_type")))
                throw new FileAdditionException("Cannot open " + fileName, FileAdditionException.ErrorTypeEnum.CannotOpen);
        }

        public void Close()
        {
            probe = null;
        }

        /// <summary>
        /// -1 when the duration is missing or not a number. It is parsed invariantly because
        /// ffprobe writes '.' decimals. Needs a successful Open, since probe is null otherwise.
        /// </summary>
        public double Duration
        {
            get
            {
                string value;
                double duration;
                return probe.TryGetValue("format.duration", out value) && double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out duration) ? duration : -1d;
            }
        }

        public int FirstVideoTrackIndex
        {
            // -1 when the file has no video stream.
            get { return StreamsOf("video").DefaultIfEmpty(-1).First(); }
        }

        public double OriginalFrameRate
        {
            get
            {
                string value;
                if (FirstVideoTrackIndex < 0 || !probe.TryGetValue("streams.stream." + FirstVideoTrackIndex + ".r_frame_rate", out value))
                    return 0d;
                // For example, "30000/1001" gives 29.97, "25" gives 25, and "0/0" gives 0.
                string[] parts = value.Split('/');
                double num = double.Parse(parts[0], CultureInfo.InvariantCulture);
                double den = parts.Length > 1 ? double.Parse(parts[1], CultureInfo.InvariantCulture) : 1d;
                return den == 0d ? 0d : num / den;
            }
        }

        public object GetAudioTracks()
        {
            return new TrackSet(StreamsOf("audio").ToList());
        }

        private IEnumerable<int> StreamsOf(string codecType)
        {
            // Stops at the first missing stream number, so streams are assumed numbered 0, 1, 2 …
            // without gaps.
            for (int i = 0; probe.ContainsKey("streams.stream." + i + ".index"); i++)
                if (probe["streams.stream." + i + ".codec_type"] == codecType)
                    yield return i;
        }

        public void ClientIsReadyToReceiveNotifications(object sender, EventArgs e)
        {
            clientReady.Set();
        }

        public void Convert(IList<ConversionItem> items, Preset preset, bool savePlaylist)
        {
            this.items = items;
            this.preset = preset;
            this.savePlaylist = savePlaylist;
            // One slot per item. Items not reached because of cancellation keep null. Calling
            // Convert again while the worker runs makes RunWorkerAsync throw.
            ErrorInfos = new BasicErrorInfo[items.Count];
            worker.RunWorkerAsync();
        }

        public void Cancel()
        {
            // CancelAsync only raises a flag. Killing ffmpeg ends the read loop in ConvertItem
            // without waiting for the item to finish.
            worker.CancelAsync();
            Process process = ffmpeg;
            try
            {
                // The process may exit between the check and Kill, which then throws
                // InvalidOperationException.
                if (process != null && !process.HasExited)
                    process.Kill();
            }
            catch (InvalidOperationException)
            {
            }
        }

        private void OnDoWork(object sender, DoWorkEventArgs e)
        {
            // Nothing is reported before the progress window is up.
            clientReady.WaitOne();
            List<string> written = new List<string>();
            for (int i = 0; i < items.Count && !worker.CancellationPending; i++)
            {
                ProceedToNextItem?.Invoke(this, new EventArgs<int>(i));
                BasicErrorInfo error = null;
                try
                {
                    ConvertItem(items[i], i);
                    written.Add(items[i].OutFileName);
                }
                catch (Exception ex)
                {
                    if (log != null)
                        log.Error("AVConverter: " + ex.Message);
                    error = new BasicErrorInfo(ex);
                }
                // A cancelled item gets neither an error entry nor ItemProcessed, even if killing
                // ffmpeg made it throw.
                if (worker.CancellationPending)
                    break;
                ErrorInfos[i] = error;
                ItemProcessed?.Invoke(this, new ItemProcessedEventArgs(i, error));
                // For example, with 4 items, finishing the second (i = 1) reports 50.
                ReportProgress(true, 100d * (i + 1) / items.Count);
            }
            // Lists only the files that converted, in the folder of the first one, named after the
            // preset.
            if (savePlaylist && written.Count > 0)
                File.WriteAllLines(Path.Combine(Path.GetDirectoryName(written[0]), preset.Name + ".m3u"), written);
            // Lets Complete's arguments show Cancelled.
            e.Cancel = worker.CancellationPending;
        }

        private void ReportProgress(bool total, double percent)
        {
            // Fractions are truncated: 37.5 is reported as 37.
            ProgressChanged?.Invoke(this, new ProgressChangedEventArgs((int)percent, new ProgressState(total, (int)percent)));
        }

        private void ConvertItem(ConversionItem item, int index)
        {
            // Output goes to a uniquely named temp file with the target's extension, so ffmpeg
            // picks the same format. The target is replaced only after success.
            string temp = Path.Combine(string.IsNullOrEmpty(tempPath) ? Path.GetTempPath() : tempPath, Guid.NewGuid().ToString("N") + Path.GetExtension(item.OutFileName));
            double duration = item.Info.Duration;
            try
            {
                // With -progress pipe:1, ffmpeg writes key=value lines to stdout; out_time_us is
                // the encoded time in microseconds.
                using (Process process = FFmpeg.Start(FFmpeg.Program(directory, "ffmpeg"), Arguments(item) + " -progress pipe:1 " + FFmpeg.PathArg(temp)))
                {
                    ffmpeg = process;
                    string line;
                    while ((line = process.StandardOutput.ReadLine()) != null)
                    {
                        long us;
                        if (line.StartsWith("out_time_us=") && long.TryParse(line.Substring(12), out us) && duration > 0)
                        {
                            // Microseconds / 10000 / seconds gives a percentage. For example,
                            // 30,000,000 µs of a 120 s file is 25, capped at 100.
                            double percent = Math.Min(100d, us / 10000d / duration);
                            ReportProgress(false, percent);
                            // For example, item 1 of 4 at 50 gives (1 + 0.5) × 100 / 4 = 37.5 in
                            // total.
                            ReportProgress(true, (index + percent / 100d) * 100d / items.Count);
                        }
                    }
                    // Stdout is drained before waiting, so ffmpeg never blocks on a full pipe.
                    process.WaitForExit();
                    ffmpeg = null;
                    // A cancelled item returns quietly, and finally deletes the partial temp file.
                    if (worker.CancellationPending)
                        return;
                    if (process.ExitCode != 0)
                        throw new MediaConvertionException("ffmpeg failed on " + item.FileName, VideoDefs.DVSConverterError.CONVERSION_FAILED);
                }
                // Move fails on an existing target, so the old file is removed first. Delete
                // ignores a missing file.
                File.Delete(item.OutFileName);
                File.Move(temp, item.OutFileName);
                ReportProgress(false, 100d);
            }
            finally
            {
                // Runs on every path. After a successful Move the temp no longer exists, and
                // Delete then does nothing.
                File.Delete(temp);
            }
        }

        private string Arguments(ConversionItem item)
        {
            CultureInfo inv = CultureInfo.InvariantCulture;
            // -y lets ffmpeg write the path without prompting, and -nostdin keeps it from reading
            // the console.
            StringBuilder args = new StringBuilder("-y -nostdin -v error -i " + FFmpeg.PathArg(item.FileName));
            // An audio-format extension drops video even when a video track is selected.
            bool audioOnly = VideoDefs.AudioFormats.Contains(Path.GetExtension(item.OutFileName).ToLowerInvariant());
            if (audioOnly || item.Info.SelectedVideoTrackId < 0)
                args.Append(" -vn");
            else
            {
                args.AppendFormat(" -map 0:{0}", item.Info.SelectedVideoTrackId);
                Option(args, "-c:v", preset.VideoCodec);
                if (preset.VideoWidth > 0 && preset.VideoHeight > 0)
                    args.AppendFormat(" -s {0}x{1}", preset.VideoWidth, preset.VideoHeight);
                if (preset.VideoBitrate > 0)
                    args.AppendFormat(" -b:v {0}", preset.VideoBitrate);
                if (preset.VideoFrameRate > 0)
                    args.AppendFormat(inv, " -r {0}", preset.VideoFrameRate);
            }
            // Selected ids are positions in item.TrackSet.Tracks, and the stream number stored
            // there goes into -map.
            foreach (int id in item.Info.SelectedAudioTrackIds)
                args.AppendFormat(" -map 0:{0}", item.TrackSet.Tracks[id]);
            if (item.Info.SelectedAudioTrackIds.Count == 0)
                args.Append(" -an");
            else
            {
                Option(args, "-c:a", preset.AudioCodec);
                if (preset.AudioBitrate > 0)
                    args.AppendFormat(" -b:a {0}", preset.AudioBitrate);
                if (preset.AudioSampleRate > 0)
                    args.AppendFormat(" -ar {0}", preset.AudioSampleRate);
                if (preset.AudioChannels > 0)
                    args.AppendFormat(" -ac {0}", preset.AudioChannels);
            }
            // Tags left empty are omitted. "date" carries the year, matching what MediaTagsWriter
            // reads back.
            Option(args, "-metadata title=", item.Info.TagTitle);
            Option(args, "-metadata artist=", item.Info.TagArtist);
            Option(args, "-metadata album=", item.Info.TagAlbum);
            Option(args, "-metadata comment=", item.Info.TagComment);
            Option(args, "-metadata genre=", item.Info.TagGenreName);
            Option(args, "-metadata track=", item.Info.TagTrack);
            Option(args, "-metadata date=", item.Info.TagYear);
            return args.ToString();
        }

        /// <summary>
        /// Skips null or empty values. Otherwise it appends " -c:v " plus the quoted value, or
        /// joins the value straight onto an option ending in '=', as in title=.
        /// </summary>
        private static void Option(StringBuilder args, string option, string value)
        {
            if (!string.IsNullOrEmpty(value))
                args.Append(' ').Append(option).Append(option.EndsWith("=") ? "" : " ").Append(FFmpeg.Quote(value));
        }
    }
}
