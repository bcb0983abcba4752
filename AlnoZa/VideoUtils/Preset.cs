/*
 * Holds one set of output settings as plain properties, filled one by one or through the long
 * constructor. PresetCollection reads and writes them as XML attributes named after these
 * properties.
 */
namespace AlnoZa.VideoUtils
{
    /// <summary>
    /// The output settings of a conversion. Bitrates in bits per second; a size or rate of 0 keeps
    /// the source's.
    /// </summary>
    public class Preset
    {
        public Preset()
        {
            // An attribute that is missing from a loaded profile therefore leaves its text
            // property empty, not null.
            Name = Description = Category = Extension = VideoCodec = AudioCodec = "";
        }

        public Preset(int videoWidth, int videoHeight, double videoFrameRate, int videoBitrate, int audioBitrate, int audioSampleRate, int audioChannels,
            int reserved1, int reserved2, string name, string description, string category, string extension, string videoCodec) : this()
        {
            // AudioCodec is not among the arguments, so it keeps the empty text set by this().
            VideoWidth = videoWidth;
            VideoHeight = videoHeight;
            VideoFrameRate = videoFrameRate;
            VideoBitrate = videoBitrate;
            AudioBitrate = audioBitrate;
            AudioSampleRate = audioSampleRate;
            AudioChannels = audioChannels;
            Name = name;
            Description = description;
            Category = category;
            Extension = extension;
            VideoCodec = videoCodec;
        }

        /// <summary>
        /// Renaming any property renames its attribute in saved profiles, and older files then lose
        /// that value when loaded.
        /// </summary>
        public string Name { get; set; }
        public string Description { get; set; }
        public string Category { get; set; }
        public string Extension { get; set; }
        public string VideoCodec { get; set; }
        public string AudioCodec { get; set; }
        public int VideoWidth { get; set; }
        public int VideoHeight { get; set; }
        public int VideoBitrate { get; set; }
        public double VideoFrameRate { get; set; }
        public int AudioBitrate { get; set; }
        public int AudioSampleRate { get; set; }
        public int AudioChannels { get; set; }
    }
}
