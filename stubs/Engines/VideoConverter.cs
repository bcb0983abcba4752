// Stand-in for the maker's video conversion engine: reads a file with ffprobe and converts it
// with ffmpeg in the background. Output format 0 is MP4 (H.264, AAC), 1 is MPEG-2 (DVD video);
// a width with the flag 0x40000000 (or a width of 0) keeps the source's size.
using System;
using System.Diagnostics;
using System.Globalization;
using System.Text;

namespace AlnoZa.VideoFileToIPOD
{
    public class CVideoConverterClass
    {
        private const int KeepSizeFlag = 0x40000000;
        private string input;
        private string audioArgs = "";
        private string videoArgs = "";
        private string format = "mp4";
        private Process process;
        private volatile bool done = true;
        private double processed;

        public int OriginalVideoWidth { get; private set; }
        public int OriginalVideoHeight { get; private set; }
        public double Duration { get; private set; }

        public void Open(string fileName)
        {
            string[] values = Engines.Tool.Run("ffprobe", "-v error -select_streams v:0 -show_entries stream=width,height:format=duration -of default=nw=1 " + Engines.Tool.PathArg(fileName)).Split('\n');
            foreach (string line in values)
            {
                string[] pair = line.Trim().Split('=');
                if (pair[0] == "width") OriginalVideoWidth = int.Parse(pair[1]);
                if (pair[0] == "height") OriginalVideoHeight = int.Parse(pair[1]);
                if (pair[0] == "duration") Duration = double.Parse(pair[1], CultureInfo.InvariantCulture);
            }
            input = fileName;
        }

        public void SetOutputAudioFormat(int format, int bitrate, int sampleRate, int channels)
        {
            StringBuilder args = new StringBuilder(format == 1 ? " -c:a mp2" : " -c:a aac");
            if (bitrate > 0) args.Append(" -b:a ").Append(bitrate);
            if (sampleRate > 0) args.Append(" -ar ").Append(sampleRate);
            if (channels > 0) args.Append(" -ac ").Append(channels);
            audioArgs = args.ToString();
        }

        public void SetOutputVideoFormat(int format, int width, int height, double frameRate, int bitrate)
        {
            this.format = format == 1 ? "mpeg" : "mp4";
            StringBuilder args = new StringBuilder(format == 1 ? " -c:v mpeg2video" : " -c:v libx264");
            if ((width & KeepSizeFlag) == 0 && width > 0 && height > 0) args.AppendFormat(" -s {0}x{1}", width, height);
            if (frameRate > 0) args.AppendFormat(CultureInfo.InvariantCulture, " -r {0}", frameRate);
            if (bitrate > 0) args.Append(" -b:v ").Append(bitrate);
            videoArgs = args.ToString();
        }

        /// <summary>Starts the conversion; GetTimeProcessed tells how far it is.</summary>
        public void Save(string outputFile)
        {
            processed = 0;
            done = false;
            process = Engines.Tool.Start("ffmpeg", "-y -nostdin -v error -i " + Engines.Tool.PathArg(input) + videoArgs + audioArgs + " -f " + format + " -progress pipe:1 " + Engines.Tool.PathArg(outputFile));
            process.OutputDataReceived += (s, e) =>
            {
                long us;
                if (e.Data != null && e.Data.StartsWith("out_time_us=") && long.TryParse(e.Data.Substring(12), out us))
                    processed = us / 1e6;
            };
            process.Exited += (s, e) => done = true;
            process.EnableRaisingEvents = true;
            process.BeginOutputReadLine();
            if (process.HasExited)
                done = true;
        }

        /// <summary>Seconds converted, or -1 when the conversion is over.</summary>
        public double GetTimeProcessed()
        {
            return done ? -1.0 : Math.Max(0, processed);
        }

        public void Close()
        {
            try
            {
                if (process != null && !process.HasExited)
                    process.Kill();
            }
            catch (InvalidOperationException)
            {
            }
            done = true;
        }
    }
}
