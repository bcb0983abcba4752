using System.Collections.Generic;
using AlnoZa.AppFxApi;
using AlnoZa.Utils;
using AlnoZa.VideoUtils;

namespace AlnoZa.AVConverter
{
    /// <summary>
    /// Reads a file's tags with ffprobe; the converter writes them into its output.
    /// </summary>
    public class MediaTagsWriter : IMediaTagsWriter, IMediaTagsReader
    {
        private string directory;

        public bool Initialized { get; private set; }

        /// <summary>
        /// Initialized reflects CheckForAVConverter, not whether the given directory holds
        /// anything.
        /// </summary>
        public bool Init(string avConvDirectory)
        {
            directory = avConvDirectory;
            Initialized = VideoFunctions.CheckForAVConverter();
            return Initialized;
        }

        /// <summary>
        /// Logging is not used by this class.
        /// </summary>
        public void SetLogger(ILogWriter log)
        {
        }

        /// <summary>
        /// Returns null when ffprobe fails. Each missing tag is null rather than empty.
        /// </summary>
        public BasicInfo Read(string fileName)
        {
            Dictionary<string, string> probe = FFmpeg.Probe(directory, fileName);
            if (probe == null)
                return null;
            return new BasicInfo
            {
                TagAlbum = Tag(probe, "album"),
                TagArtist = Tag(probe, "artist"),
                TagComment = Tag(probe, "comment"),
                TagGenreName = Tag(probe, "genre"),
                TagTitle = Tag(probe, "title"),
                TagTrack = Tag(probe, "track"),
                TagYear = Tag(probe, "date")
            };
        }

        private static string Tag(Dictionary<string, string> probe, string name)
        {
            string value;
            // ffprobe reports container tags under "format.tags.<name>".
            return probe.TryGetValue("format.tags." + name, out value) ? value : null;
        }
    }
}
