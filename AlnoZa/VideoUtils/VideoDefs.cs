/*
 * Keeps the tables of known extensions and the tests built on them, and maps the audio IDs to
 * extensions. It also checks that ffmpeg and ffprobe can be run and whether a file opens in the
 * converter.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace AlnoZa.VideoUtils
{
    public static class VideoDefs
    {
        public enum DVSConverterError
        {
            NO_ERROR,
            INVALID_PRESET,
            CONVERSION_FAILED
        }

        /// <summary>
        /// Entries are lower case with a leading dot, because the tests lower-case the file's
        /// extension before looking it up.
        /// </summary>
        public static readonly string[] VideoFormats = { ".avi", ".mp4", ".m4v", ".mov", ".qt", ".mkv", ".wmv", ".flv", ".mpg", ".mpeg", ".vob", ".3gp", ".webm", ".ts" };
        public static readonly string[] AudioFormats = { ".mp3", ".m4a", ".aac", ".wav", ".ogg", ".wma", ".flac" };
        private static readonly string[] TaggableFormats = { ".mp3", ".mp4", ".m4a", ".m4v", ".mov" };

        /// <summary>
        /// Gives "Media files|*.avi;*.mp4;…;*.flac|All files|*.*". These are the
        /// description|pattern pairs that a file dialog's Filter expects, with video types first.
        /// </summary>
        public static readonly string AllVideoFormatsFileDialogFilter =
            "Media files|" + string.Join(";", VideoFormats.Concat(AudioFormats).Select(e => "*" + e)) + "|All files|*.*";

        public static bool IsVideoFormat(string fileName)
        {
            // "Clip.MP4" matches as ".mp4"; a name without an extension gives "" and false.
            return VideoFormats.Contains(Path.GetExtension(fileName).ToLowerInvariant());
        }

        public static bool IsTaggableFormat(string fileName)
        {
            return TaggableFormats.Contains(Path.GetExtension(fileName).ToLowerInvariant());
        }
    }

    public static class AudioFormat
    {
        public enum ID
        {
            MP3,
            AAC
        }

        public static string GetFormatExt(ID id)
        {
            // Any ID other than MP3 gives ".aac".
            return id == ID.MP3 ? ".mp3" : ".aac";
        }
    }

    public static class VideoFunctions
    {
        /// <summary>
        /// True when ffmpeg and ffprobe answer.
        /// </summary>
        public static bool CheckForAVConverter()
        {
            // ffprobe is tried only after ffmpeg has answered.
            return Answers("ffmpeg") && Answers("ffprobe");
        }

        /// <summary>
        /// Opens the file in the converter; false when it can't be read.
        /// </summary>
        public static bool OpenFileWithConverter(string fileName, AlnoZa.VideoFileToIPOD.CVideoConverterClass converter, bool showErrors)
        {
            try
            {
                converter.Open(fileName);
                return true;
            }
            catch (Exception ex)
            {
                // Any exception from Open counts as unreadable; showErrors decides only whether
                // its message is shown.
                if (showErrors)
                    System.Windows.Forms.MessageBox.Show(ex.Message);
                return false;
            }
        }

        private static bool Answers(string program)
        {
            try
            {
                using (Process process = Process.Start(new ProcessStartInfo(program, "-version") { UseShellExecute = false, RedirectStandardOutput = true }))
                {
                    // Reading the output to its end before waiting keeps a child that fills the
                    // redirected pipe from blocking.
                    process.StandardOutput.ReadToEnd();
                    process.WaitForExit();
                    return process.ExitCode == 0;
                }
            }
            catch (Exception)
            {
                // A program that can't be started, such as one not on the path, counts as not
                // answering, like a non-zero exit code.
                return false;
            }
        }
    }
}
