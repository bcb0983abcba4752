using System.Collections.Generic;
using System.Net;
using System.Text.RegularExpressions;

namespace AlnoZa.YoutubeUtils
{
    /// <summary>
    /// A link of the video site: a video, or a playlist with its videos (childs). It remembers the
    /// file downloaded for each quality.
    /// </summary>
    public class DownloadingInfo
    {
        private readonly Dictionary<int, string> downloadedFiles = new Dictionary<int, string>();

        public DownloadingInfo(string url, string title, DownloadingInfo parent)
        {
            URL = url;
            Title = title;
            Parent = parent;
            IsChecked = true;
            DownloadingIndex = -1;
            childs = new List<DownloadingInfo>();
        }

        public string URL { get; private set; }
        public string Title { get; private set; }
        public DownloadingInfo Parent { get; private set; }
        public List<DownloadingInfo> childs { get; private set; }
        public bool IsPlaylist { get; private set; }
        public bool IsChecked { get; set; }
        // The child being downloaded; -1 before the first.
        public int DownloadingIndex { get; set; }
        public int VideosCount { get { return childs.Count; } }
        public bool IsVideoFromPlaylist { get { return Parent != null; } }

        /// <summary>
        /// Reads the link's page: a playlist page brings its videos. Throws when the link is not the
        /// site's or the page can't be read.
        /// </summary>
        public static DownloadingInfo Open(string url)
        {
            if (!YouTubeFunctions.IsSiteLink(url))
                throw new WebException("Not a link of " + YouTubeFunctions.SiteHost);
            string page;
            using (WebClient client = new WebClient())
                page = client.DownloadString(url);
            DownloadingInfo info = new DownloadingInfo(url, YouTubeFunctions.PageTitle(page), null);
            foreach (Match video in Regex.Matches(page, "<a class=\"video\" href=\"([^\"]*)\">([^<]*)</a>"))
            {
                info.IsPlaylist = true;
                info.childs.Add(new DownloadingInfo(new System.Uri(new System.Uri(url), WebUtility.HtmlDecode(video.Groups[1].Value)).AbsoluteUri, WebUtility.HtmlDecode(video.Groups[2].Value), info));
            }
            return info;
        }

        public void addDownloadedFileInfo(string fileName, int qualityIndex)
        {
            downloadedFiles[qualityIndex] = fileName;
        }

        public string getDownloadedFileName(int qualityIndex)
        {
            string fileName;
            return downloadedFiles.TryGetValue(qualityIndex, out fileName) ? fileName : null;
        }
    }
}
