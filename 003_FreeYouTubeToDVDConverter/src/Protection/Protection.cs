// Stand-ins for the protection's parts that this program calls (see the README's "Stand-ins" section).

namespace b
{
    /// <summary>The protection's string lookup: gives the number's own digits, and holds no text.</summary>
    internal static class bZ6Q5FVH1jKBNddCaw
    {
        internal static string sftHVYyfb(int id)
        {
            return id.ToString();
        }
    }
}

namespace gV5W4A4a03kAE7x6Mm
{
    /// <summary>The protection's start-up call: does nothing.</summary>
    internal static class h
    {
        internal static void phGg3wnzi7yh8()
        {
        }
    }
}

namespace ML3GbDAt2XTl6ghhix
{
    using System.Collections.Generic;
    using AlnoZa.YoutubeUtils;

    /// <summary>What the main window hands to the downloader for one run.</summary>
    internal class qpgJMvY65siQJLQfE9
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
