/*
 * Plays one file by starting the player program: Open picks the file, Play starts the player with
 * arguments chosen by the file's kind, and Close kills the player and forgets the file.
 */
using System.Diagnostics;
using System.IO;

namespace AlnoZa.VideoUtils
{
    /// <summary>
    /// Plays a media file with the player program (a video in its own window).
    /// </summary>
    public class AudioFilePlayer
    {
        public static string PlayerCommand = "ffplay";

        private Process process;

        public string FileName { get; private set; }
        public bool IsOpen { get { return FileName != null; } }

        public void Open(string fileName)
        {
            // The earlier player is stopped first, and a path that does not exist leaves FileName
            // null and IsOpen false without an error.
            Close();
            if (File.Exists(fileName))
                FileName = fileName;
        }

        public void Play(bool loop)
        {
            // For song.mp3 without looping this gives -nodisp -autoexit -loglevel quiet
            // "song.mp3": no window, and the player quits at the end; looping puts -loop 0 in
            // place of -autoexit.
            string args = (VideoDefs.IsVideoFormat(FileName) ? "" : "-nodisp ") + (loop ? "-loop 0 " : "-autoexit ") + "-loglevel quiet \"" + FileName + "\"";
            process = Process.Start(new ProcessStartInfo(PlayerCommand, args) { UseShellExecute = false });
        }

        public void Close()
        {
            if (process != null && !process.HasExited)
                process.Kill();
            process = null;
            FileName = null;
        }
    }
}
