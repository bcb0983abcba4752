// Stand-in for the Facebook developer toolkit's REST proxy and the upload service behind it:
// uploads are stored in a local folder and the link points to the stored copy.
using System;
using System.IO;
using System.Threading;
using Facebook.Schema;
using Facebook.Session;
using Facebook.Utility;

namespace Facebook.Rest
{
    /// <summary>
    /// The stand-in service's settings.
    /// </summary>
    public static class Service
    {
        public static string UploadFolder = Path.Combine(Path.GetTempPath(), "facebook-uploads");
        public static long MaxVideoSize = 1024L * 1024 * 1024;
        public static int MaxVideoLength = 20 * 60;
        public static TimeSpan SessionLifetime = TimeSpan.FromHours(24);
        // Pause after each 64 KB written, to stand for the time a real network takes.
        public static TimeSpan ChunkDelay = TimeSpan.Zero;
        // Stands for the user closing the login window: the login returns no session.
        public static bool LoginCancelled;

        internal static string Store(DesktopSession session, FileInfo file)
        {
            if (string.IsNullOrEmpty(session.SessionSecret))
                throw new FacebookException("Session key invalid or no longer valid", 102, null);
            Directory.CreateDirectory(UploadFolder);
            string stored = Path.Combine(UploadFolder, Guid.NewGuid().ToString("N") + "_" + file.Name);
            string partial = stored + ".part";
            try
            {
                using (FileStream source = file.OpenRead())
                using (FileStream target = File.Create(partial))
                {
                    byte[] buffer = new byte[64 * 1024];
                    int read;
                    while ((read = source.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        target.Write(buffer, 0, read);
                        Thread.Sleep(ChunkDelay);
                    }
                }
                File.Move(partial, stored);
            }
            finally
            {
                File.Delete(partial);
            }
            return new Uri(stored).AbsoluteUri;
        }
    }

    public class Api
    {
        public Api(DesktopSession session)
        {
            Video = new Video(session);
            Photos = new Photos(session);
        }

        public Video Video { get; private set; }
        public Photos Photos { get; private set; }
    }

    public class Video
    {
        private readonly DesktopSession session;

        internal Video(DesktopSession session)
        {
            this.session = session;
        }

        public video_limits GetUploadLimits()
        {
            return new video_limits { size = Service.MaxVideoSize, length = Service.MaxVideoLength };
        }

        public video Upload(string title, string description, FileInfo file)
        {
            return new video { link = Service.Store(session, file) };
        }
    }

    public class Photos
    {
        private readonly DesktopSession session;

        internal Photos(DesktopSession session)
        {
            this.session = session;
        }

        public photo Upload(string albumId, string caption, FileInfo file)
        {
            return new photo { link = Service.Store(session, file) };
        }
    }
}
