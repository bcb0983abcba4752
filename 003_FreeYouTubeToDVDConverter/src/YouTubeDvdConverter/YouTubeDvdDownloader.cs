/*
 * Downloads a list of videos and playlist entries on a BackgroundWorker, converts those whose
 * chosen quality or source format needs it, then builds a DVD-Video folder from every file
 * obtained and can start an external burner. Start hands the settings to the worker.
 * OnWorkerDoWork resets per-run state and begins a chain in which each video's handling calls the
 * next step (DownloadNext, DownloadNextPlaylistVideo, ProcessVideo, ReportVideoResult,
 * ContinuePlaylist) until the last item leads to CreateDvd and SaveDvd. Status goes through
 * worker.ReportProgress: a non-negative value moves the bar, a ProcessingString adds a line, and
 * -1 with no state removes the last line. A conversion is awaited by blocking on an event that a
 * timer callback sets when the converter reports its end. The cancelRequested flag set by
 * CancelDownload is polled by the download, conversion and DVD callbacks, and OnWorkerCompleted
 * finally shows the result or cleans up.
 */
namespace YouTubeDvdConverter
{
  using AlnoZa.AppFxApi;
  using AlnoZa.DVSDVDVideoCreater;
  using AlnoZa.HttpVideoDownloader;
  using AlnoZa.Resources;
  using AlnoZa.Utils;
  using AlnoZa.VideoFileToIPOD;
  using AlnoZa.VideoUtils;
  using AlnoZa.YoutubeUtils;
  using FreeYouTubeToDVDConverter;
  using FreeYouTubeToDVDConverter.Properties;
  using System;
  using System.Collections.Generic;
  using System.ComponentModel;
  using System.Diagnostics;
  using System.Drawing;
  using System.Globalization;
  using System.IO;
  using System.Runtime.CompilerServices;
  using System.Threading;
  using System.Windows.Forms;
  using FolderByPlaylistResult = AlnoZa.YoutubeUtils.YouTubeFunctions.FolderByPlaylistResult;
  using OpenSaveVideoResult = AlnoZa.YoutubeUtils.YouTubeFunctions.OpenSaveVideoResult;
  using VideoType = AlnoZa.YoutubeUtils.YouTubeFunctions.VideoType;
  using YouTubeProgramType = AlnoZa.YoutubeUtils.YouTubeFunctions.YouTubeProgramType;
  using YouTubeResult = AlnoZa.YoutubeUtils.YouTubeFunctions.YouTubeResult;

  /// <summary>
  /// One instance serves repeated runs: Start and OnWorkerDoWork reset the per-run fields, while
  /// lastOutputFolder and the per-item downloaded-file records carry over so that a later run can
  /// reuse files.
  /// </summary>
  internal class YouTubeDvdDownloader
  {
    public delegate void CompletedHandler(EventArgs args);

    private AlnoZa.Utils.ILogWriter logWriter;

    /// <summary>
    /// Set in Start and used from the worker thread, the timer callback and the UI side, both for
    /// adding lines and for picking colors.
    /// </summary>
    private IProgressDlg progressDlg;

    /// <summary>
    /// DoWork runs on a pool thread, while ProgressChanged and RunWorkerCompleted are raised
    /// through the synchronization context that is current when RunWorkerAsync is called.
    /// </summary>
    private BackgroundWorker worker;

    private AlnoZa.HttpVideoDownloader.CHttpVideoDownloadClass downloader;

    private AlnoZa.VideoFileToIPOD.CVideoConverterClass converter;

    private AlnoZa.DVSDVDVideoCreater.CDVDCreaterClass dvdCreater;

    /// <summary>
    /// Playlist folders used during the run; when downloaded files are not kept, Cleanup deletes
    /// those that end up empty.
    /// </summary>
    private List<string> createdFolders;

    /// <summary>
    /// Files that reached FinishVideo without failure and exist on disk; CreateDvd adds them to the
    /// DVD in this order.
    /// </summary>
    private List<string> downloadedFiles;

    private System.Threading.Timer convertTimer;

    private System.Threading.Timer dvdTimer;

    private TimerCallback convertTimerCallback;

    private TimerCallback dvdTimerCallback;

    private EventWaitHandle conversionFinished;

    private List<DownloadingInfo> downloadingInfos;

    /// <summary>
    /// Total number of videos in the run, taken from the settings; it is the divisor for every
    /// progress percentage.
    /// </summary>
    private int videosCount;

    private int failedCount;

    /// <summary>
    /// Index into downloadingInfos of the top-level item being handled; it is -1 before the first
    /// DownloadNext.
    /// </summary>
    private int currentIndex;

    /// <summary>
    /// Zero-based count of videos begun across all items, playlist children included; ProcessVideo
    /// raises it once per video.
    /// </summary>
    private int processedIndex;

    /// <summary>
    /// Chosen quality, 0 to 8 in the mappings below; it selects the file extension, the requested
    /// stream type and whether conversion is forced.
    /// </summary>
    private int qualityIndex;

    /// <summary>
    /// Values 0 and 1 launch the external burner after success, 1 with one extra argument; 2
    /// launches nothing and allows the dialog to be hidden.
    /// </summary>
    private int burnerMode;

    /// <summary>
    /// Stream type reported by the open step; ConvertVideo uses it to choose a bitrate.
    /// </summary>
    private VideoType sourceVideoType;

    private bool cancelRequested;

    /// <summary>
    /// True when the open step did not itself ask for conversion; it affects progress scaling and
    /// the result of DownloadVideo.
    /// </summary>
    private bool noConversionNeeded;

    /// <summary>
    /// Set by OnConvertTimer when the converted file could not replace the output file.
    /// </summary>
    private bool conversionFailed;

    private bool keepDownloadedFiles;

    private bool hideOnSuccess;

    private bool multiThreaded;

    /// <summary>
    /// Final path of the current video, shared by DownloadVideo, ConvertVideo, OnConvertTimer and
    /// FinishVideo.
    /// </summary>
    private string outputFile;

    /// <summary>
    /// Conversion target beside outputFile, moved over it when the conversion ends.
    /// </summary>
    private string tempOutputFile;

    /// <summary>
    /// Also serves as a marker: ShowResult compares the result message with it to open the FAQ
    /// instead of adding an error line.
    /// </summary>
    private string faqErrorMessage;

    private string outputFolder;

    private string dvdFolder;

    /// <summary>
    /// Output folder of the last finished or cancelled run; a stored file is reused only when the
    /// new run writes to this same folder.
    /// </summary>
    private string lastOutputFolder;

    /// <summary>
    /// Read by ShowResult; when the run fails with a null or empty message, nothing but the stop
    /// sound is produced.
    /// </summary>
    private string resultMessage;

    private bool successful;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public YouTubeDvdDownloader(AlnoZa.Utils.ILogWriter logWriter)
    {
      this.logWriter = logWriter;
      this.worker = new BackgroundWorker();
      this.worker.WorkerReportsProgress = true;
      this.worker.WorkerSupportsCancellation = true;
      this.worker.DoWork += new DoWorkEventHandler(this.OnWorkerDoWork);
      this.worker.ProgressChanged += new ProgressChangedEventHandler(this.OnWorkerProgressChanged);
      this.worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(this.OnWorkerCompleted);
      this.downloader = new AlnoZa.HttpVideoDownloader.CHttpVideoDownloadClass();
      // The download callback both reports progress and passes a pending cancel on to the
      // downloader.
      this.downloader.Progress += new DownloadProgressHandler(this.OnConvertProgress);
      this.converter = new AlnoZa.VideoFileToIPOD.CVideoConverterClass();
      this.dvdCreater = new AlnoZa.DVSDVDVideoCreater.CDVDCreaterClass();
      this.dvdCreater.Progress += new DvdProgressHandler(this.OnDvdProgress);
      this.createdFolders = new List<string>();
      this.downloadedFiles = new List<string>();
      this.convertTimerCallback = new TimerCallback(this.OnConvertTimer);
      // Due time and period are both Infinite, so the timer exists but does not fire until
      // ConvertVideo calls Change.
      this.convertTimer = new System.Threading.Timer(this.convertTimerCallback, null, Timeout.Infinite, Timeout.Infinite);
      // Auto-reset: each conversion waits for its own end.
      this.conversionFinished = new EventWaitHandle(false, EventResetMode.AutoReset);
      this.lastOutputFolder = string.Empty;
      this.faqErrorMessage = CommonData.DownloadFailedSeeFaq;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void OnWorkerDoWork(object sender, DoWorkEventArgs e)
    {
      // Runs on the worker thread; the settings are copied into fields because the rest of the
      // chain reads them from there.
      DownloaderSettings settings = (DownloaderSettings)e.Argument;
      this.downloadingInfos = settings.DownloadingInfos;
      this.videosCount = settings.VideosCount;
      this.qualityIndex = settings.QualityIndex;
      this.burnerMode = settings.BurnerMode;
      this.keepDownloadedFiles = settings.KeepDownloadedFiles;
      this.hideOnSuccess = settings.HideOnSuccess;
      this.multiThreaded = settings.MultiThreaded;
      this.outputFolder = settings.OutputFolder;
      this.dvdFolder = settings.DvdFolder;
      // A cancel left from an earlier run ends that run only.
      this.cancelRequested = false;
      this.failedCount = 0;
      this.successful = false;
      this.resultMessage = null;
      // Each playlist starts before its first child, because DownloadNextPlaylistVideo increments
      // the index before using it.
      foreach (DownloadingInfo info in this.downloadingInfos)
      {
        info.DownloadingIndex = -1;
      }
      // With an empty list nothing runs, successful stays false and resultMessage null, so
      // ShowResult only plays the stop sound.
      if (this.downloadingInfos.Count > 0)
      {
        this.DownloadNext();
      }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool IsSuccessful()
    {
      return this.successful;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool IsCancelRequested()
    {
      return this.cancelRequested;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private static void SetUiCulture(string cultureName)
    {
      Thread.CurrentThread.CurrentUICulture = new CultureInfo(cultureName);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public int Start(IProgressDlg progressDlg, DownloaderSettings settings)
    {
      // Both indices start at -1 because DownloadNext and ProcessVideo increment before use.
      this.progressDlg = progressDlg;
      this.currentIndex = -1;
      this.processedIndex = -1;
      // RunWorkerAsync throws while the worker is still busy, so a new run must wait until the
      // previous one has completed; Start itself always returns 0.
      this.worker.RunWorkerAsync(settings);
      return 0;
    }

    /// <summary>
    /// Raised from OnWorkerCompleted only when the run ended after a cancel, and then with null
    /// arguments.
    /// </summary>
    public event CompletedHandler Completed;

    private struct IconKeys
    {
      public const string ErrorIcon = "errorIcon";

      public const string SuccessIcon = "successIcon";

      public const string MovieCurrentIcon = "movieCurrentIcon";

      public const string MovieErrorIcon = "movieErrorIcon";

      public const string MovieSuccessIcon = "movieSuccessIcon";

      public const string VideoFolderIcon = "videoFolderIcon";
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void DownloadNext()
    {
      try
      {
        // Advance first, then index; callers compare currentIndex with Count - 1 so that this is
        // not reached after the last item.
        this.currentIndex++;
        DownloadingInfo info = this.downloadingInfos[this.currentIndex];
        if (info.IsPlaylist)
        {
          // A playlist without videos is skipped; if it is the last item, the DVD is built from
          // whatever was gathered so far.
          if (YouTubeFunctions.PlaylistVideosCount(info) == 0)
          {
            if (this.currentIndex < this.downloadingInfos.Count - 1)
            {
              this.DownloadNext();
            }
            else
            {
              this.CreateDvd();
            }
          }
          else
          {
            this.worker.ReportProgress(-1, new ProcessingString(info.Title, FreeYouTubeToDVDConverter.Properties.Resources.videoFolder, Strings.StringLookup.Get(5450), SystemColors.WindowText));
            this.DownloadNextPlaylistVideo(info);
          }
        }
        else
        {
          this.DownloadSingleVideo(info);
        }
      }
      catch (Exception ex)
      {
        this.logWriter.Error(Strings.StringLookup.Get(5484) + ex.Message);
        // Logged, then rethrown, so the exception leaves DoWork and the worker reports it as the
        // run's error.
        throw;
      }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void DownloadNextPlaylistVideo(DownloadingInfo playlist)
    {
      try
      {
        // DownloadingIndex was set to -1 at the start of the run, so the first call fetches child
        // 0.
        playlist.DownloadingIndex++;
        DownloadingInfo downloadingInfo = playlist.childs[playlist.DownloadingIndex];
        // Unchecked children are skipped without touching processedIndex, so progress moves only
        // for videos that are processed.
        if (downloadingInfo.IsChecked)
        {
          // Both lines are temporary: ReportVideoResult later removes the last two lines and puts
          // a result line with the title in their place.
          this.worker.ReportProgress(-1, new ProcessingString(downloadingInfo.Title, FreeYouTubeToDVDConverter.Properties.Resources.movieCurrent, Strings.StringLookup.Get(5548), this.progressDlg.GetColor(ProgressColorKind.Current), 1));
          this.worker.ReportProgress(-1, new ProcessingString(CommonData.VideoDownloading, this.progressDlg.GetColor(ProgressColorKind.Current), true));
          this.ProcessVideo(downloadingInfo);
        }
        else
        {
          this.ContinuePlaylist(playlist);
        }
      }
      catch (Exception ex)
      {
        this.logWriter.Error(Strings.StringLookup.Get(5584) + ex.Message + Strings.StringLookup.Get(5672) + ex.StackTrace);
        throw;
      }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void ContinuePlaylist(DownloadingInfo playlist)
    {
      try
      {
        // Before the last child the playlist continues; after it comes the next top-level item, or
        // the DVD when this playlist was the final item.
        if (playlist.DownloadingIndex < playlist.VideosCount - 1)
        {
          this.DownloadNextPlaylistVideo(playlist);
        }
        else if (this.currentIndex < this.downloadingInfos.Count - 1)
        {
          this.DownloadNext();
        }
        else
        {
          this.CreateDvd();
        }
      }
      catch (Exception ex)
      {
        this.logWriter.Error(Strings.StringLookup.Get(5698) + ex.Message + Strings.StringLookup.Get(5820) + ex.StackTrace);
        throw;
      }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void DownloadSingleVideo(DownloadingInfo info)
    {
      // Same two temporary lines as for a playlist child, but without the child marker argument.
      this.worker.ReportProgress(-1, new ProcessingString(info.Title, FreeYouTubeToDVDConverter.Properties.Resources.movieCurrent, Strings.StringLookup.Get(5846), this.progressDlg.GetColor(ProgressColorKind.Current)));
      this.worker.ReportProgress(-1, new ProcessingString(CommonData.VideoDownloading, this.progressDlg.GetColor(ProgressColorKind.Current), true));
      this.ProcessVideo(info);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void ProcessVideo(DownloadingInfo info)
    {
      // Counted before the download, so the progress callbacks for this video see its zero-based
      // position.
      this.processedIndex++;
      string errorText;
      YouTubeResult youTubeResult = this.DownloadVideo(info, out errorText);
      switch (youTubeResult)
      {
        case YouTubeResult.NoErrors:
          // Recording the file for this quality lets a later run into the same folder reuse it.
          info.addDownloadedFileInfo(this.outputFile, this.qualityIndex);
          this.FinishVideo(false);
          return;
        case YouTubeResult.NeedConversion:
          if (this.ConvertVideo(this.outputFile, info))
          {
            info.addDownloadedFileInfo(this.outputFile, this.qualityIndex);
            this.FinishVideo(false);
            return;
          }
          // A failed conversion marks the video failed and the run goes on; after a cancel nothing
          // further is called, so the chain unwinds and DoWork returns.
          if (!this.cancelRequested)
          {
            this.FinishVideo(true);
            return;
          }
          return;
        // These results count as a failed video with a message, and processing continues with the
        // next video.
        case YouTubeResult.NoVideo:
        case YouTubeResult.NoLink:
        case YouTubeResult.NoVideoErrorBox:
        case YouTubeResult.SiteNotSupported:
          this.ReportVideoResult(true, youTubeResult, errorText);
          return;
        // These end the run: no next step is called, so no DVD is made and the FAQ message becomes
        // the result.
        case YouTubeResult.CannotSaveFile:
        case YouTubeResult.UnknownError:
          this.successful = false;
          this.resultMessage = this.faqErrorMessage;
          return;
        case YouTubeResult.ProcessStopped:
          // Requests worker cancellation and stops the chain here; OnWorkerCompleted takes its
          // cancel path when cancelRequested is set.
          this.StopWorker();
          return;
        default:
          return;
      }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void FinishVideo(bool failed)
    {
      // File.Exists keeps unwritten paths out of the DVD list; a failed video adds nothing but is
      // still reported.
      if (!failed && File.Exists(this.outputFile))
      {
        this.downloadedFiles.Add(this.outputFile);
      }
      this.ReportVideoResult(failed, YouTubeResult.NoErrors, string.Empty);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void ReportVideoResult(bool failed, YouTubeResult result, string errorText)
    {
      // Bar position after this video: the 2nd of 4 videos (processedIndex 1) gives 2 * 100 / 4 =
      // 50.
      this.worker.ReportProgress((int)((float)((this.processedIndex + 1) * 100) / this.videosCount));
      string message = string.Empty;
      if (failed)
      {
        // No message is set for NoLink and UnknownError, so no box appears for them.
        this.failedCount++;
        switch (result)
        {
          case YouTubeResult.NoVideo:
            message = CommonData.LinkNotContainVideo;
            break;
          case YouTubeResult.NoLink:
            message = string.Empty;
            break;
          case YouTubeResult.NoVideoErrorBox:
            message = (string.IsNullOrEmpty(errorText) ? CommonData.NoVideoData : errorText);
            break;
          case YouTubeResult.SiteNotSupported:
            message = CommonData.NotYouTubeLink;
            break;
          case YouTubeResult.UnknownError:
            message = string.Empty;
            break;
        }
      }
      // Removes the two temporary lines added when the video started.
      this.worker.ReportProgress(-1);
      this.worker.ReportProgress(-1);
      // currentIndex still points at the enclosing item, so a playlist child is reached through
      // the playlist's DownloadingIndex.
      DownloadingInfo downloadingInfo = this.downloadingInfos[this.currentIndex];
      Color color = (failed ? this.progressDlg.GetColor(ProgressColorKind.Error) : SystemColors.WindowText);
      Image image = (failed ? FreeYouTubeToDVDConverter.Properties.Resources.movieError : FreeYouTubeToDVDConverter.Properties.Resources.movieSuccess);
      string imageKey = (failed ? Strings.StringLookup.Get(5918) : Strings.StringLookup.Get(5882));
      // The three branches differ only in the next step: continue the playlist, move to the next
      // item, or build the DVD after the last one.
      if (downloadingInfo.IsPlaylist)
      {
        this.worker.ReportProgress(-1, new ProcessingString(downloadingInfo.childs[downloadingInfo.DownloadingIndex].Title, image, imageKey, color, 1));
        if (!string.IsNullOrEmpty(message))
        {
          // The message box is modal, so the run waits here until it is dismissed.
          MessageBox.Show(message, CommonData.Information, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
        }
        this.ContinuePlaylist(downloadingInfo);
        return;
      }
      if (this.currentIndex < this.downloadingInfos.Count - 1)
      {
        this.worker.ReportProgress(-1, new ProcessingString(downloadingInfo.Title, image, imageKey, color));
        if (!string.IsNullOrEmpty(message))
        {
          MessageBox.Show(message, CommonData.Information, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
        }
        this.DownloadNext();
        return;
      }
      this.worker.ReportProgress(-1, new ProcessingString(downloadingInfo.Title, image, imageKey, color));
      if (!string.IsNullOrEmpty(message))
      {
        MessageBox.Show(message, CommonData.Information, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
      }
      this.CreateDvd();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private string GetOutputExtension()
    {
      // Quality groups 0 to 3, 4 to 5 and 6 to 8 share one extension each; any other index yields
      // an empty extension.
      switch (this.qualityIndex)
      {
        case 0:
        case 1:
        case 2:
        case 3:
          return Strings.StringLookup.Get(5950);
        case 4:
        case 5:
          return Strings.StringLookup.Get(5962);
        case 6:
        case 7:
        case 8:
          return Strings.StringLookup.Get(5974);
        default:
          break;
      }
      return "";
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private VideoType GetVideoType()
    {
      // Indices 4 and 5 request the same streams as 2 and 3; the difference is that
      // NeedsConversion forces them through the converter.
      switch (this.qualityIndex)
      {
        case 0:
          return VideoType.Mp4HighDefinition4096;
        case 1:
          return VideoType.Mp4HighDefinition1080;
        case 2:
        case 4:
          return VideoType.Mp4HighDefinition720;
        case 3:
        case 5:
          return VideoType.Mp4HighQuality;
        case 6:
          return VideoType.FlvHighDefinitionNew;
        case 7:
          return VideoType.FlvHighQualityNew;
        case 8:
          return VideoType.FlvNormalQualityOld;
        default:
          return VideoType.Unknown;
      }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private bool NeedsConversion()
    {
      // Any index outside 0 to 8 is treated as needing conversion.
      switch (this.qualityIndex)
      {
        case 0:
        case 1:
        case 2:
        case 3:
        case 6:
        case 7:
        case 8:
          return false;
        case 4:
        case 5:
        default:
          return true;
      }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void OnConvertProgress(int bytesDone, ref short cancel)
    {
      // Without a known total size only the cancel handling runs.
      if (this.downloader.Size != 0L)
      {
        double donePercent = (double)(this.processedIndex * 100) / this.videosCount;
        // Download progress is scaled to this video's share of the bar. With 4 videos,
        // processedIndex 2 and half the bytes done, donePercent is 50 and downloadPercent is 12.5.
        // When a conversion follows, downloadPercent is halved so the download fills only the first
        // half of the share.
        double downloadPercent = (double)bytesDone / ((double)this.downloader.Size * this.videosCount) * 100.0;
        if (!this.NeedsConversion() && this.noConversionNeeded)
        {
          this.worker.ReportProgress((int)(donePercent + downloadPercent));
        }
        else
        {
          this.worker.ReportProgress((int)(donePercent + downloadPercent / 2.0));
        }
      }
      // DoEvents pumps messages on the calling thread during the download; while a cancel is
      // pending, CancelProcess is called on every callback.
      Application.DoEvents();
      if (this.cancelRequested)
      {
        this.downloader.CancelProcess();
      }
      Application.DoEvents();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private bool TryUseDownloadedFile(DownloadingInfo info)
    {
      try
      {
        // The stored name is the one that addDownloadedFileInfo recorded for this quality in an
        // earlier run.
        string downloadedFileName = info.getDownloadedFileName(this.qualityIndex);
        // Reuse needs a recorded path, the file still on disk and an unchanged output folder;
        // lastOutputFolder is only set when a run ends or is cancelled.
        if (!string.IsNullOrEmpty(downloadedFileName) && File.Exists(downloadedFileName) && this.lastOutputFolder.Equals(this.outputFolder))
        {
          this.outputFile = downloadedFileName;
          return true;
        }
        return false;
      }
      catch (Exception ex)
      {
        // Any error is shown to the user and treated as no reusable file.
        MessageBox.Show(ex.Message);
        return false;
      }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private YouTubeResult DownloadVideo(DownloadingInfo info, out string errorText)
    {
      errorText = string.Empty;
      YouTubeResult saveResult = YouTubeResult.NoErrors;
      YouTubeResult openResult = YouTubeResult.NoErrors;
      // A reused file skips the whole download and is returned as NoErrors unless a cancel is
      // pending.
      if (!this.TryUseDownloadedFile(info))
      {
        string folder = this.outputFolder;
        // Playlist children go into a folder named after their playlist, and that folder is
        // recorded for cleanup.
        if (info.IsVideoFromPlaylist)
        {
          FolderByPlaylistResult folderResult;
          folder = YouTubeFunctions.FolderNameByPlaylistName(info, folder, out folderResult);
          if (folderResult != FolderByPlaylistResult.NoErrors || string.IsNullOrEmpty(folder))
          {
            // On a folder error the two temporary lines are replaced by an error line and a stop
            // line, and CannotSaveFile then ends the run in ProcessVideo.
            MessageBox.Show(CommonData.CreateFileErrorPartOne + Strings.StringLookup.Get(5986) + folder + Strings.StringLookup.Get(5994) + CommonData.CreateFileErrorPartTwo, CommonData.Information, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
            this.worker.ReportProgress(-1);
            this.worker.ReportProgress(-1);
            this.worker.ReportProgress(-1, new ProcessingString(info.Title, FreeYouTubeToDVDConverter.Properties.Resources.movieError, Strings.StringLookup.Get(6002), this.progressDlg.GetColor(ProgressColorKind.Error), 1));
            this.worker.ReportProgress(-1, new ProcessingString(CommonData.ProcessStopped, this.progressDlg.GetColor(ProgressColorKind.Error)));
            return YouTubeResult.CannotSaveFile;
          }
          this.createdFolders.Add(folder);
        }
        string name = FileUtils.MakeSafeName(info.Title);
        this.outputFile = YouTubeFunctions.MakeOutputName(name, folder, this.GetOutputExtension());
        // The temporary name is built from the title plus a fixed suffix, in the same folder and
        // with the same extension.
        this.tempOutputFile = YouTubeFunctions.MakeOutputName(FileUtils.MakeSafeName(info.Title + Strings.StringLookup.Get(6034)), folder, this.GetOutputExtension());
        VideoType videoType = this.GetVideoType();
        this.downloader.EnableMT = (this.multiThreaded ? 1 : 0);
        // The open step picks a stream for the requested type and also returns the source type and
        // any error text.
        openResult = YouTubeFunctions.YouTubeOpen(info.URL, this.downloader, videoType, out errorText, YouTubeProgramType.Downloader, out this.sourceVideoType);
        switch (openResult)
        {
          case YouTubeResult.NoErrors:
          case YouTubeResult.NeedConversion:
            // The opener's own conversion request is kept, because the final result depends on it
            // as well as on the quality.
            this.noConversionNeeded = openResult != YouTubeResult.NeedConversion;
            // A cancel during the open deletes any file already at the output path before
            // returning.
            if (this.cancelRequested)
            {
              if (File.Exists(this.outputFile))
              {
                File.Delete(this.outputFile);
              }
              return YouTubeResult.ProcessStopped;
            }
            try
            {
              saveResult = YouTubeFunctions.YouTubeSave(this.downloader, this.outputFile);
            }
            catch (Exception ex)
            {
              // Save failures are sorted: a failed HTTP request shows a no-connection line, a
              // cancel shows nothing, and anything else shows a file error box; the result becomes
              // UnknownError unless the cancel check below returns ProcessStopped first.
              OpenSaveVideoResult openSaveVideoResult = YouTubeFunctions.ParseException(ex);
              if (openSaveVideoResult == OpenSaveVideoResult.HttpRequestFailed)
              {
                this.worker.ReportProgress(-1);
                this.worker.ReportProgress(-1);
                this.worker.ReportProgress(-1, new ProcessingString(CommonData.NoConnection, this.progressDlg.GetColor(ProgressColorKind.Error)));
              }
              else if (openSaveVideoResult != OpenSaveVideoResult.WasCancelled)
              {
                this.worker.ReportProgress(-1);
                this.worker.ReportProgress(-1);
                MessageBox.Show(CommonData.CreateFileErrorPartOne + Strings.StringLookup.Get(6058) + this.outputFile + Strings.StringLookup.Get(6066) + CommonData.CreateFileErrorPartTwo, CommonData.Information, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                this.worker.ReportProgress(-1, new ProcessingString(CommonData.ProcessStopped, this.progressDlg.GetColor(ProgressColorKind.Error)));
              }
              saveResult = YouTubeResult.UnknownError;
            }
            break;
          default:
            // Other open results, such as no video, no link or an unsupported site, go back to
            // ProcessVideo unchanged.
            return openResult;
        }
      }
      else if (!this.cancelRequested)
      {
        return YouTubeResult.NoErrors;
      }
      // A cancel during the save removes the partial file.
      if (this.cancelRequested)
      {
        if (File.Exists(this.outputFile))
        {
          File.Delete(this.outputFile);
        }
        return YouTubeResult.ProcessStopped;
      }
      if (saveResult != YouTubeResult.NoErrors)
      {
        return saveResult;
      }
      // Conversion is requested when the quality forces it or the opener asked for it; quality 6
      // gives NeedConversion only when the opener flagged the source, and NoErrors otherwise.
      if ((saveResult == YouTubeResult.NoErrors && this.NeedsConversion()) || !this.noConversionNeeded)
      {
        openResult = YouTubeResult.NeedConversion;
      }
      return openResult;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private bool ConvertVideo(string fileName, DownloadingInfo info)
    {
      // If the converter cannot open the file, the video counts as failed.
      if (!VideoFunctions.OpenFileWithConverter(fileName, this.converter, false))
      {
        return false;
      }
      int videoBitrate;
      // FLV sources get 300000 when the type equals default(VideoType) and 900000 otherwise; other
      // sources get 2300000 only when larger than 480 by 360 in both directions, so 1280x720 gives
      // 2300000 and 640x360 gives 900000.
      if (YouTubeFunctions.IsFlv(this.sourceVideoType))
      {
        videoBitrate = ((this.sourceVideoType == default(VideoType)) ? 300000 : 900000);
      }
      else
      {
        videoBitrate = ((this.converter.OriginalVideoWidth > 480 && this.converter.OriginalVideoHeight > 360) ? 2300000 : 900000);
      }
      // Only the video bitrate is set; every other preset value is zero or empty.
      Preset preset = new Preset(0, 0, 0.0, videoBitrate, 0, 0, 0, 0, 0, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty);
      VideoType videoType = this.GetVideoType();
      // Format code 1 is used when the quality forces conversion and code 0 for an MP4 target
      // otherwise; for any other target no output format is set here.
      if (this.NeedsConversion())
      {
        this.converter.SetOutputAudioFormat(1, preset.AudioBitrate, preset.AudioSampleRate, preset.AudioChannels);
        this.converter.SetOutputVideoFormat(1, preset.VideoWidth + 1073741824, preset.VideoHeight, preset.VideoFrameRate, preset.VideoBitrate);
      }
      else if (YouTubeFunctions.IsMp4(videoType))
      {
        this.converter.SetOutputAudioFormat(0, preset.AudioBitrate, preset.AudioSampleRate, preset.AudioChannels);
        this.converter.SetOutputVideoFormat(0, preset.VideoWidth + 1073741824, preset.VideoHeight, preset.VideoFrameRate, preset.VideoBitrate);
      }
      Application.DoEvents();
      try
      {
        this.conversionFailed = false;
        this.converter.Save(this.tempOutputFile);
        // The first tick is immediate, and each tick that finds the conversion running sets the
        // next 100 ms later, so two ticks never run at once.
        this.convertTimer.Change(0, Timeout.Infinite);
      }
      catch (Exception)
      {
        this.worker.ReportProgress(-1);
        this.worker.ReportProgress(-1);
        // If starting fails, the two temporary lines are replaced by a conversion error line and
        // the run's result is set to the FAQ message.
        this.worker.ReportProgress(-1, new ProcessingString(CommonData.ConversionError + Strings.StringLookup.Get(6074) + CommonData.ProcessStopped, FreeYouTubeToDVDConverter.Properties.Resources.Error, Strings.StringLookup.Get(6080), this.progressDlg.GetColor(ProgressColorKind.Error)));
        this.successful = false;
        this.resultMessage = this.faqErrorMessage;
        return false;
      }
      // The conversion runs asynchronously. This thread blocks here until OnConvertTimer sees the
      // finish signal, then checks whether a cancel arrived meanwhile or the result was not moved.
      this.conversionFinished.WaitOne();
      // False after a cancel or a failed move; ProcessVideo then either stops (cancel) or marks
      // the video failed.
      if (this.cancelRequested || this.conversionFailed)
      {
        return false;
      }
      return true;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void OnConvertTimer(object state)
    {
      // A processed time of -1 is taken as the end of the conversion.
      if (this.converter.GetTimeProcessed() == -1.0)
      {
        this.convertTimer.Change(Timeout.Infinite, 0);
        try
        {
          // The finished temporary file replaces any file already at the output path; any file
          // error is recorded as a conversion failure.
          if (File.Exists(this.outputFile))
          {
            File.Delete(this.outputFile);
          }
          File.Move(this.tempOutputFile, this.outputFile);
          if (File.Exists(this.tempOutputFile))
          {
            File.Delete(this.tempOutputFile);
          }
        }
        catch (Exception)
        {
          this.conversionFailed = true;
        }
        // This releases the WaitOne in ConvertVideo, also when the move failed.
        this.conversionFinished.Set();
        return;
      }
      // Conversion fills the second half of this video's share: with 4 videos, processedIndex 1
      // and half the duration done, 25 + 12.5 + 6.25 gives 43.
      int percentProgress = (int)((double)(this.processedIndex * 100) / this.videosCount + 100.0 / (this.videosCount * 2.0) + this.converter.GetTimeProcessed() * 100.0 / (this.converter.Duration * this.videosCount * 2.0));
      this.worker.ReportProgress(percentProgress);
      this.convertTimer.Change(100, Timeout.Infinite);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void OnDvdTimer(object state)
    {
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void CreateDvd()
    {
      // With no file to put on the disc there is no DVD, and the FAQ message is reported.
      if (this.downloadedFiles.Count == 0)
      {
        this.successful = false;
        this.resultMessage = this.faqErrorMessage;
        return;
      }
      try
      {
        // Files become DVD movies in download order.
        foreach (string file in this.downloadedFiles)
        {
          this.dvdCreater.MovieAdd(file);
        }
      }
      catch (Exception)
      {
        this.successful = false;
        this.resultMessage = CommonData.ConversionError;
        return;
      }
      this.SaveDvd();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void SaveDvd()
    {
      // These three status lines stay during the save; the last two are replaced by the DVD folder
      // line once it ends.
      this.worker.ReportProgress(-1, new ProcessingString(""));
      this.worker.ReportProgress(-1, new ProcessingString(this.dvdFolder, this.progressDlg.GetColor(ProgressColorKind.Current)));
      this.worker.ReportProgress(-1, new ProcessingString(FreeYouTubeToDVDConverter.StringResources.DVDVideoCreation, this.progressDlg.GetColor(ProgressColorKind.Current), true));
      // The creator works in a subfolder of the DVD folder; if that cannot be made, the DVD folder
      // itself is used.
      string tempFolder = Path.Combine(this.dvdFolder, Strings.StringLookup.Get(6102));
      try
      {
        Directory.CreateDirectory(tempFolder);
        this.dvdCreater.SetTempDirectory(tempFolder);
      }
      catch (Exception)
      {
        tempFolder = this.dvdFolder;
        this.dvdCreater.SetTempDirectory(tempFolder);
      }
      // Wizard 0 is used for a single movie and wizard 1 for several.
      IWizardDVDBase wizardDVDBase = this.dvdCreater.GetWizard((this.dvdCreater.MovieCount == 1) ? 0 : 1) as IWizardDVDBase;
      wizardDVDBase.Apply();
      bool saveFailed = false;
      try
      {
        this.dvdCreater.Save(this.dvdFolder);
      }
      catch (Exception)
      {
        // A save error is only recorded here; the wizard is closed and the temporary folder
        // removed either way.
        saveFailed = true;
      }
      wizardDVDBase.Close();
      try
      {
        // Deleting the temporary directory is best effort. In the fallback case it is the DVD
        // folder itself, which holds the new DVD and stays.
        if (tempFolder != this.dvdFolder)
        {
          Directory.Delete(tempFolder, true);
        }
      }
      catch (Exception)
      {
      }
      // After a cancel no result is set; StopWorker requests cancellation and OnWorkerCompleted
      // takes its cancel path.
      if (!this.cancelRequested)
      {
        this.worker.ReportProgress(-1);
        this.worker.ReportProgress(-1);
        this.worker.ReportProgress(-1, new ProcessingString(this.dvdFolder));
        if (!saveFailed)
        {
          this.successful = true;
          this.resultMessage = CommonData.ConversionCompleteSuccessful;
        }
        else
        {
          this.successful = false;
          this.resultMessage = CommonData.ConversionError;
        }
      }
      else
      {
        this.StopWorker();
      }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void OnDvdProgress(ref short progress)
    {
      // The creator's value is passed on as the bar position, and a pending cancel is answered by
      // setting the ref value to -1.
      this.worker.ReportProgress(progress);
      Application.DoEvents();
      if (this.cancelRequested)
      {
        progress = -1;
      }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void OnWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
    {
      // After a cancel, files are cleaned up and Completed is raised; otherwise ShowResult reports
      // the outcome and may launch the burner.
      if (this.cancelRequested)
      {
        this.Cleanup();
        this.Completed(null);
        this.successful = false;
      }
      else
      {
        this.ShowResult(this.successful, this.resultMessage);
      }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void HideProgress()
    {
      this.progressDlg.HideAndClear();
      // Resets the flag so the next run starts without a cancel; when reached from ShowResult,
      // Cleanup finds its lists already empty.
      this.cancelRequested = false;
      this.Cleanup();
      Application.DoEvents();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void CancelDownload()
    {
      // The flag is read by the download, conversion and DVD callbacks; recording the folder lets
      // a later run into the same folder reuse files kept from this one.
      this.cancelRequested = true;
      this.lastOutputFolder = this.outputFolder;
      Application.DoEvents();
      // While the worker runs, lines go through ReportProgress; after it has finished, the dialog
      // is updated directly and switched to its completed display.
      if (this.worker.IsBusy)
      {
        this.worker.ReportProgress(-1);
        this.worker.ReportProgress(-1, new ProcessingString(CommonData.CancelProcess, this.progressDlg.GetColor(ProgressColorKind.Error), true));
      }
      else
      {
        this.progressDlg.RemoveLastProcessString();
        this.progressDlg.AddProcessString(new ProcessingString(CommonData.CancelProcess, this.progressDlg.GetColor(ProgressColorKind.Error), true));
        this.progressDlg.DisplayMode = ProgressDisplayMode.Completed;
      }
      this.converter.Close();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void ShowResult(bool success, string message)
    {
      // Recorded before Cleanup so files from this run, if kept, can be reused by a later run into
      // the same folder.
      this.lastOutputFolder = this.outputFolder;
      this.Cleanup();
      // With burner mode 2 and hide-on-success set, the dialog is simply hidden; mode 2 starts no
      // burner anyway.
      if (success && this.hideOnSuccess && this.burnerMode == 2)
      {
        this.HideProgress();
        return;
      }
      if (success)
      {
        AlnoZa.Utils.Functions.PlayFinishSound(AlnoZa.Utils.Functions.FinishSound.Success);
        this.progressDlg.AddProcessString(new ProcessingString(message, FreeYouTubeToDVDConverter.Properties.Resources.Success, Strings.StringLookup.Get(6138), this.progressDlg.GetColor(ProgressColorKind.Success)));
      }
      else
      {
        AlnoZa.Utils.Functions.PlayFinishSound(AlnoZa.Utils.Functions.FinishSound.Stopped);
        if (string.IsNullOrEmpty(message))
        {
          return;
        }
        // The FAQ message opens the FAQ instead of adding an error line; on every failure path the
        // dialog's display mode is left as it was.
        if (message.Equals(this.faqErrorMessage))
        {
          YouTubeFunctions.ShowFaq(2, message);
          return;
        }
        this.progressDlg.AddProcessString(new ProcessingString(message, FreeYouTubeToDVDConverter.Properties.Resources.Error, Strings.StringLookup.Get(6164), this.progressDlg.GetColor(ProgressColorKind.Error)));
        return;
      }
      // Only success reaches here: the dialog shows completion, then the burner may start.
      this.progressDlg.DisplayMode = ProgressDisplayMode.Completed;
      this.LaunchBurner();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Cleanup()
    {
      // MovieCount is read once and index 0 is removed that many times, which empties the
      // creator's list for the next run.
      for (int count = this.dvdCreater.MovieCount, j = 0; j < count; j++)
      {
        this.dvdCreater.MovieRemoveAt(0);
      }
      // Unless files are kept, downloaded files are deleted and recorded folders removed when they
      // hold no files or subfolders.
      if (!this.keepDownloadedFiles)
      {
        try
        {
          foreach (string file in this.downloadedFiles)
          {
            File.Delete(file);
          }
          foreach (string folder in this.createdFolders)
          {
            if (Directory.Exists(folder) && Directory.GetDirectories(folder).Length == 0 && Directory.GetFiles(folder).Length == 0)
            {
              Directory.Delete(folder, true);
            }
          }
        }
        catch (Exception)
        {
          // Deletion stops at the first error and the remaining files and folders stay; the lists
          // are cleared in both cases.
          this.downloadedFiles.Clear();
          this.createdFolders.Clear();
          return;
        }
      }
      this.createdFolders.Clear();
      this.downloadedFiles.Clear();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void LaunchBurner()
    {
      // Only modes 0 and 1 start the burner, whose path is read under its program id from
      // Programs.APP_PATHS_REGISTRY_KEY in HKEY_LOCAL_MACHINE.
      if (this.burnerMode < 2)
      {
        string burnerPath;
        try
        {
          Regedit regedit = new Regedit(Programs.APP_PATHS_REGISTRY_KEY, Regedit.HKEY.HKEY_LOCAL_MACHINE, false);
          burnerPath = regedit.GetValue(Programs.ID.FreeDVDVideoBurner.ToString(), "");
        }
        catch (Exception)
        {
          this.logWriter.Error(Strings.StringLookup.Get(6186));
          return;
        }
        // If the path is missing or not an existing file, nothing is started and the dialog stays
        // open.
        if (File.Exists(burnerPath))
        {
          // The arguments wrap the DVD folder in looked-up text, and mode 1 appends one more
          // argument.
          string arg = Strings.StringLookup.Get(6290) + this.dvdFolder + Strings.StringLookup.Get(6296) + Strings.StringLookup.Get(6302);
          if (this.burnerMode == 1)
          {
            arg += Strings.StringLookup.Get(6328);
          }
          Process process = new Process();
          process.StartInfo.FileName = burnerPath;
          process.StartInfo.Arguments = arg;
          process.Start();
          // Dispose frees only the Process object; the started program keeps running, and the
          // progress dialog is then hidden.
          process.Dispose();
          this.HideProgress();
        }
      }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void OnWorkerProgressChanged(object sender, ProgressChangedEventArgs e)
    {
      // Three message forms come from ReportProgress: 0 or more sets the bar, -1 with a
      // ProcessingString adds a line, and -1 with no state removes the last line.
      if (e.ProgressPercentage >= 0)
      {
        this.progressDlg.SetProgress(e.ProgressPercentage);
      }
      else if (e.UserState != null)
      {
        this.progressDlg.AddProcessString(e.UserState as ProcessingString);
      }
      else
      {
        this.progressDlg.RemoveLastProcessString();
      }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void StopWorker()
    {
      // Called on the cancel paths inside the chain, after which no further step is called.
      this.worker.CancelAsync();
    }
  }
}
