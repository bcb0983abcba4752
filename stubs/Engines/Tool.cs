// Stand-in engines: runs ffmpeg, ffprobe and dvdauthor.
using System.Diagnostics;
using System.IO;

namespace AlnoZa.Engines
{
    internal static class Tool
    {
        // A path for another program: where the runtime maps Windows separators, so must it.
        public static string PathArg(string path)
        {
            return "\"" + (Path.DirectorySeparatorChar == '/' ? path.Replace('\\', '/') : path).Replace("\"", "\\\"") + "\"";
        }

        public static Process Start(string program, string arguments)
        {
            ProcessStartInfo info = new ProcessStartInfo(program, arguments) { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true };
            info.EnvironmentVariables["VIDEO_FORMAT"] = "PAL";
            Process process = Process.Start(info);
            process.ErrorDataReceived += (s, e) => { };
            process.BeginErrorReadLine();
            return process;
        }

        public static string Run(string program, string arguments)
        {
            using (Process process = Start(program, arguments))
            {
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                if (process.ExitCode != 0)
                    throw new IOException(program + " failed: " + arguments);
                return output;
            }
        }
    }
}
