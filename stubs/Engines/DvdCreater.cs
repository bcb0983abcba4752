// Stand-in for the maker's DVD-Video engine: turns the movies into DVD MPEG-2 with ffmpeg and
// writes a VIDEO_TS folder with dvdauthor. The progress callback gets percents and stops the work
// when it writes -1 back.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace AlnoZa.DVSDVDVideoCreater
{
    public delegate void DvdProgressHandler(ref short progress);

    /// <summary>A layout of the DVD's titles, applied before the DVD is saved.</summary>
    public interface IWizardDVDBase
    {
        void Apply();
        void Close();
    }

    public class CDVDCreaterClass
    {
        private readonly List<string> movies = new List<string>();
        private string tempDirectory = Path.GetTempPath();
        private bool titlePerMovie;

        public event DvdProgressHandler Progress;

        public int MovieCount { get { return movies.Count; } }

        public void MovieAdd(string file)
        {
            if (!File.Exists(file))
                throw new FileNotFoundException(file);
            movies.Add(file);
        }

        public void MovieRemoveAt(int index)
        {
            movies.RemoveAt(index);
        }

        public void SetTempDirectory(string dir)
        {
            tempDirectory = dir;
        }

        /// <summary>0: the single movie as one title; 1: one title a movie.</summary>
        public object GetWizard(int index)
        {
            return new Wizard(this, index == 1);
        }

        public void Save(string dvdFolder)
        {
            List<string> parts = new List<string>();
            try
            {
                for (int i = 0; i < movies.Count; i++)
                {
                    string part = Path.Combine(tempDirectory, "movie" + i + ".mpg");
                    Run("ffmpeg", "-y -nostdin -v error -i " + Engines.Tool.PathArg(movies[i]) + " -target pal-dvd -aspect 4:3 " + Engines.Tool.PathArg(part), i * 90 / movies.Count);
                    parts.Add(part);
                }
                string files = string.Join(" ", parts.Select(Engines.Tool.PathArg));
                string titles = titlePerMovie ? string.Join(" ", parts.Select(p => "-t " + Engines.Tool.PathArg(p))) : "-t " + files;
                // dvdauthor adds its titles to a DVD already in the folder; the new DVD stands alone.
                if (Directory.Exists(Path.Combine(dvdFolder, "VIDEO_TS")))
                    Directory.Delete(Path.Combine(dvdFolder, "VIDEO_TS"), true);
                Run("dvdauthor", "-o " + Engines.Tool.PathArg(dvdFolder) + " " + titles, 90);
                Run("dvdauthor", "-o " + Engines.Tool.PathArg(dvdFolder) + " -T", 99);
                Report(100);
            }
            finally
            {
                foreach (string part in parts)
                    File.Delete(part);
            }
        }

        private void Run(string program, string arguments, int percent)
        {
            Report(percent);
            using (Process process = Engines.Tool.Start(program, arguments))
            {
                while (!process.WaitForExit(200))
                    if (!Report(percent))
                    {
                        process.Kill();
                        throw new OperationCanceledException();
                    }
                if (process.ExitCode != 0)
                    throw new IOException(program + " failed");
            }
        }

        // False when the callback asks to stop.
        private bool Report(int percent)
        {
            short progress = (short)percent;
            Progress?.Invoke(ref progress);
            return progress != -1;
        }

        private class Wizard : IWizardDVDBase
        {
            private readonly CDVDCreaterClass creater;
            private readonly bool titlePerMovie;

            public Wizard(CDVDCreaterClass creater, bool titlePerMovie)
            {
                this.creater = creater;
                this.titlePerMovie = titlePerMovie;
            }

            public void Apply()
            {
                creater.titlePerMovie = titlePerMovie;
            }

            public void Close()
            {
            }
        }
    }
}
