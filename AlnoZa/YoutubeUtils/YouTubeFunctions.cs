/*
 * Fetches the site's pages and scans them with regular expressions. YouTubeOpen checks the link
 * against SiteHost, looks for an error box, then picks one of the listed formats and opens it in
 * the download engine, and YouTubeSave writes it to a file. Helpers build the output folder and
 * file name and sort exceptions into cancelled, failed request or other. The format choice and
 * IsFlv and IsMp4 rely on the declared order of VideoType.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using AlnoZa.HttpVideoDownloader;
using AlnoZa.Utils;

namespace AlnoZa.YoutubeUtils
{
    /// <summary>
    /// Reads the video site's pages: a watch page has the video's title and its formats
    /// (&lt;a data-format="Mp4HighQuality" href=".."&gt;), a playlist page links its videos.
    /// </summary>
    public class YouTubeFunctions
    {
        /// <summary>
        /// NeedConversion means the chosen format differs in kind, FLV or not, from the wanted one.
        /// </summary>
        public enum YouTubeResult { NoErrors, NeedConversion, NoVideo, NoLink, NoVideoErrorBox, SiteNotSupported, CannotSaveFile, UnknownError, ProcessStopped }

        // From the lowest quality up, the FLV ones first.
        public enum VideoType { FlvNormalQualityOld, FlvHighQualityNew, FlvHighDefinitionNew, Mp4HighQuality, Mp4HighDefinition720, Mp4HighDefinition1080, Mp4HighDefinition4096, Unknown }

        public enum YouTubeProgramType { Downloader }

        public enum FolderByPlaylistResult { NoErrors, CannotCreateFolder }

        public enum OpenSaveVideoResult { HttpRequestFailed, WasCancelled, Other }

        // The video site's host (and port); links to other hosts are not the site's.
        public static string SiteHost = "www.youtube.com";

        public static bool IsSiteLink(string url)
        {
            Uri uri;
            // Authority holds a port only when it is not the scheme's default, so SiteHost:8080
            // fails; case is ignored.
            return Uri.TryCreate(url, UriKind.Absolute, out uri) && string.Equals(uri.Authority, SiteHost, StringComparison.OrdinalIgnoreCase);
        }

        internal static string PageTitle(string page)
        {
            Match title = Regex.Match(page, "<title>([^<]*)</title>");
            return title.Success ? WebUtility.HtmlDecode(title.Groups[1].Value) : "";
        }

        /// <summary>The number of checked videos of a playlist.</summary>
        public static int PlaylistVideosCount(DownloadingInfo info)
        {
            return info.childs.Count(c => c.IsChecked);
        }

        /// <summary>The folder named after the video's playlist, in the base folder; created.</summary>
        public static string FolderNameByPlaylistName(DownloadingInfo info, string baseFolder, out FolderByPlaylistResult result)
        {
            // The name comes from the parent's title, so info must be a video from a playlist.
            string folder = Path.Combine(baseFolder, FileUtils.MakeSafeName(info.Parent.Title));
            try
            {
                Directory.CreateDirectory(folder);
                result = FolderByPlaylistResult.NoErrors;
            }
            catch (Exception)
            {
                // The path is returned even when creating the folder fails, so callers must check
                // result.
                result = FolderByPlaylistResult.CannotCreateFolder;
            }
            return folder;
        }

        public static string MakeOutputName(string safeName, string folder, string extension)
        {
            // A leading dot is dropped before one is added, so "mp4" and ".mp4" both give
            // name.mp4.
            return Path.Combine(folder, safeName + "." + extension.TrimStart('.'));
        }

        /// <summary>
        /// Opens the video of the link in the wanted format; without it, the best format of the
        /// same kind, else any, which then needs conversion.
        /// </summary>
        public static YouTubeResult YouTubeOpen(string url, CHttpVideoDownloadClass downloader, VideoType wanted, out string errorText, YouTubeProgramType programType, out VideoType sourceType)
        {
            errorText = string.Empty;
            sourceType = VideoType.Unknown;
            if (!IsSiteLink(url))
                return YouTubeResult.SiteNotSupported;
            string page;
            try
            {
                using (WebClient client = new WebClient())
                    page = client.DownloadString(url);
            }
            catch (WebException ex)
            {
                HttpWebResponse response = ex.Response as HttpWebResponse;
                // A 404 gives NoLink and any other web failure gives UnknownError; exceptions of
                // other types are not caught.
                return response != null && response.StatusCode == HttpStatusCode.NotFound ? YouTubeResult.NoLink : YouTubeResult.UnknownError;
            }
            Match error = Regex.Match(page, "<div class=\"error\">([^<]*)</div>");
            if (error.Success)
            {
                errorText = WebUtility.HtmlDecode(error.Groups[1].Value);
                return YouTubeResult.NoVideoErrorBox;
            }
            // Relative hrefs are resolved against the page's address, and the list is sorted best
            // first. A data-format that is not a VideoType name makes Enum.Parse throw.
            var formats = Regex.Matches(page, "<a data-format=\"(\\w+)\" href=\"([^\"]*)\"").Cast<Match>()
                .Select(m => new { Type = (VideoType)Enum.Parse(typeof(VideoType), m.Groups[1].Value), Url = new Uri(new Uri(url), WebUtility.HtmlDecode(m.Groups[2].Value)).AbsoluteUri })
                .OrderByDescending(f => f.Type).ToList();
            if (formats.Count == 0)
                return YouTubeResult.NoVideo;
            // Example: wanting Mp4HighDefinition1080 among 720, Mp4HighQuality and
            // FlvHighQualityNew, with no exact match, takes the best MP4 below the wanted one,
            // 720. Without a lower one of the same kind, the best format overall is taken,
            // whatever its kind.
            var chosen = formats.FirstOrDefault(f => f.Type == wanted)
                ?? formats.FirstOrDefault(f => IsFlv(f.Type) == IsFlv(wanted) && f.Type < wanted)
                ?? formats.First();
            sourceType = chosen.Type;
            downloader.Open(chosen.Url);
            return IsFlv(chosen.Type) == IsFlv(wanted) ? YouTubeResult.NoErrors : YouTubeResult.NeedConversion;
        }

        public static YouTubeResult YouTubeSave(CHttpVideoDownloadClass downloader, string outputFile)
        {
            // Failures come as exceptions from the downloader, so a return is always NoErrors.
            downloader.Save(outputFile);
            return YouTubeResult.NoErrors;
        }

        public static OpenSaveVideoResult ParseException(Exception ex)
        {
            if (ex is OperationCanceledException)
                return OpenSaveVideoResult.WasCancelled;
            return ex is WebException || ex is IOException ? OpenSaveVideoResult.HttpRequestFailed : OpenSaveVideoResult.Other;
        }

        public static bool IsFlv(VideoType type)
        {
            // The three FLV members come first; Unknown, the last member, is neither FLV nor MP4.
            return type <= VideoType.FlvHighDefinitionNew;
        }

        public static bool IsMp4(VideoType type)
        {
            return type >= VideoType.Mp4HighQuality && type <= VideoType.Mp4HighDefinition4096;
        }

        /// <summary>Shows the message with the address of the help topic.</summary>
        public static void ShowFaq(int topic, string message)
        {
            // The topic number follows the FAQ address after "#", on the line below the message.
            MessageBox.Show(message + Environment.NewLine + Programs.FaqUrl + "#" + topic, Resources.CommonData.Information, MessageBoxButtons.OK, MessageBoxIcon.Information);
        }
    }
}
