namespace YouTubeDvdConverter
{
    using System.Collections.Generic;
    using AlnoZa.YoutubeUtils;

    /// <summary>What the main window hands to the downloader for one run.</summary>
    internal class DownloaderSettings
    {
        public List<DownloadingInfo> DownloadingInfos;
        public int VideosCount;
        public int QualityIndex;
        public int BurnerMode;
        public bool KeepDownloadedFiles;
        public bool HideOnSuccess;
        public bool MultiThreaded;
        public string OutputFolder;
        public string DvdFolder;
    }
}
