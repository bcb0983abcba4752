// Stand-in for the maker's HTTP video download engine: downloads with .NET's HTTP client, in one
// request or, multithreaded, in two ranges at once; reports the bytes done and stops on request.
using System;
using System.IO;
using System.Net;
using System.Threading;

namespace AlnoZa.HttpVideoDownloader
{
    public delegate void DownloadProgressHandler(int bytesDone, ref short cancel);

    public class CHttpVideoDownloadClass
    {
        private string url;
        private volatile bool cancelled;

        public event DownloadProgressHandler Progress;

        public long Size { get; private set; }
        public int EnableMT { get; set; }

        /// <summary>Opens the address and reads the size.</summary>
        public void Open(string url)
        {
            this.url = url;
            cancelled = false;
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
            request.Method = "HEAD";
            using (WebResponse response = request.GetResponse())
                Size = response.ContentLength;
        }

        public void CancelProcess()
        {
            cancelled = true;
        }

        /// <summary>Saves the opened address to the file; throws OperationCanceledException when stopped.</summary>
        public void Save(string fileName)
        {
            long done = 0;
            object progressLock = new object();
            Action<long> reportDone = n =>
            {
                lock (progressLock)
                {
                    done += n;
                    short cancel = 0;
                    Progress?.Invoke((int)done, ref cancel);
                    if (cancel != 0)
                        cancelled = true;
                }
            };
            try
            {
                if (EnableMT != 0 && Size > 1)
                {
                    long half = Size / 2;
                    Exception error = null;
                    Thread second = new Thread(() => { try { Fetch(fileName + ".part2", half, Size - 1, reportDone); } catch (Exception e) { error = e; } });
                    second.Start();
                    Fetch(fileName, 0, half - 1, reportDone);
                    second.Join();
                    if (error != null)
                        throw error;
                    using (FileStream target = new FileStream(fileName, FileMode.Append))
                    using (FileStream part = File.OpenRead(fileName + ".part2"))
                        part.CopyTo(target);
                }
                else
                    Fetch(fileName, 0, -1, reportDone);
            }
            catch
            {
                File.Delete(fileName);
                throw;
            }
            finally
            {
                File.Delete(fileName + ".part2");
            }
        }

        private void Fetch(string fileName, long from, long to, Action<long> reportDone)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
            if (to >= 0)
                request.AddRange(from, to);
            using (WebResponse response = request.GetResponse())
            using (Stream source = response.GetResponseStream())
            using (FileStream target = File.Create(fileName))
            {
                byte[] buffer = new byte[32 * 1024];
                int read;
                long received = 0;
                while ((read = source.Read(buffer, 0, buffer.Length)) > 0)
                {
                    if (cancelled)
                        throw new OperationCanceledException();
                    target.Write(buffer, 0, read);
                    received += read;
                    reportDone(read);
                }
                // A connection that ends early is a failed download.
                if (!cancelled && response.ContentLength >= 0 && received < response.ContentLength)
                    throw new IOException("The connection closed after " + received + " of " + response.ContentLength + " bytes");
            }
            if (cancelled)
                throw new OperationCanceledException();
        }
    }
}
