using System;
using System.Diagnostics;
using System.IO;

namespace AlnoZa.Utils
{
    public static class FileUtils
    {
        // The program that shows a folder to the user.
        public static string FileManager = "xdg-open";

        /// <summary>
        /// Returns the name with the first index, " (1)", " (2)" …, that no existing file has.
        /// </summary>
        public static string AppendIndexToFileName(string path)
        {
            string dir = Path.GetDirectoryName(path);
            string name = Path.GetFileNameWithoutExtension(path);
            string ext = Path.GetExtension(path);
            for (int i = 1; ; i++)
            {
                string candidate = Path.Combine(dir, string.Format("{0} ({1}){2}", name, i, ext));
                if (!File.Exists(candidate) && !Directory.Exists(candidate))
                    return candidate;
            }
        }

        public static string MakeSafeName(string name)
        {
            foreach (char c in Path.GetInvalidFileNameChars())
                name = name.Replace(c, '_');
            return name;
        }

        public static void OpenDirectory(string path)
        {
            Process.Start(FileManager, AVConverter.FFmpeg.PathArg(path));
        }

        /// <summary>
        /// Creates the folder; if that fails, creates the alternate one instead and returns false.
        /// </summary>
        public static bool CreateDirectoryWithAlternate(string path, string alternatePath)
        {
            try
            {
                Directory.CreateDirectory(path);
                return true;
            }
            catch (Exception)
            {
                try
                {
                    Directory.CreateDirectory(alternatePath);
                }
                catch (Exception)
                {
                }
                return false;
            }
        }
    }
}
