// Stand-in for the video site: serves a folder of clips on 127.0.0.1. A clip "name.mp4" (or .flv)
// is the video "name" with its watch page /watch?v=name, a "name.txt" is a page without a video, a
// sub-folder is a playlist (/playlist?list=folder) of its clips, and /media/ serves the files.
// Run: VideoSite <folder> <port>
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;

public class VideoSite : IDisposable
{
    private readonly HttpListener listener = new HttpListener();
    private readonly string folder;

    public VideoSite(string folder, int port)
    {
        this.folder = folder;
        listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
        listener.Start();
        new Thread(Serve) { IsBackground = true }.Start();
    }

    // Slows the media down to this many bytes a second; 0 serves at full speed.
    public int BytesPerSecond { get; set; }

    private void Serve()
    {
        while (listener.IsListening)
        {
            HttpListenerContext context;
            try
            {
                context = listener.GetContext();
            }
            catch (Exception)
            {
                return;
            }
            ThreadPool.QueueUserWorkItem(_ => Answer(context));
        }
    }

    private void Answer(HttpListenerContext context)
    {
        HttpListenerResponse response = context.Response;
        try
        {
            string path = context.Request.Url.AbsolutePath;
            string id = context.Request.QueryString["v"] ?? context.Request.QueryString["list"] ?? "";
            if (path == "/watch" && Clips(id).Length > 0)
                Page(response, Path.GetFileName(id), Clips(id).Where(f => !f.EndsWith(".txt")).Select(f =>
                    string.Format("<a data-format=\"{0}\" href=\"/media/{1}\">{2}</a>", f.EndsWith(".flv") ? "FlvHighQualityNew" : "Mp4HighQuality", Rel(f), Path.GetExtension(f))));
            else if (path == "/playlist" && id != "" && Directory.Exists(Path.Combine(folder, id)))
                Page(response, id, Directory.GetFiles(Path.Combine(folder, id)).Select(f => Path.GetFileNameWithoutExtension(f)).Distinct().OrderBy(n => n).Select(n =>
                    string.Format("<a class=\"video\" href=\"/watch?v={0}\">{1}</a>", WebUtility.UrlEncode(id + "/" + n), WebUtility.HtmlEncode(n))));
            else if (path.StartsWith("/media/") && File.Exists(Path.Combine(folder, Uri.UnescapeDataString(path.Substring(7)))))
                Media(context, Path.Combine(folder, Uri.UnescapeDataString(path.Substring(7))));
            else
                response.StatusCode = 404;
            response.Close();
        }
        catch (Exception)
        {
            response.Abort();
        }
    }

    private string[] Clips(string id)
    {
        string dir = Path.GetDirectoryName(Path.Combine(folder, id));
        return id == "" || !Directory.Exists(dir) ? new string[0] : Directory.GetFiles(dir, Path.GetFileName(id) + ".*");
    }

    private string Rel(string file)
    {
        return string.Join("/", file.Substring(folder.TrimEnd('/').Length + 1).Split('/').Select(Uri.EscapeDataString));
    }

    private static void Page(HttpListenerResponse response, string title, System.Collections.Generic.IEnumerable<string> links)
    {
        byte[] body = Encoding.UTF8.GetBytes("<html><head><title>" + WebUtility.HtmlEncode(title) + "</title></head><body>\n" + string.Join("\n", links) + "\n</body></html>");
        response.ContentType = "text/html; charset=utf-8";
        response.ContentLength64 = body.Length;
        response.OutputStream.Write(body, 0, body.Length);
    }

    private void Media(HttpListenerContext context, string file)
    {
        HttpListenerResponse response = context.Response;
        long length = new FileInfo(file).Length, from = 0, to = length - 1;
        string range = context.Request.Headers["Range"];
        if (range != null && range.StartsWith("bytes="))
        {
            string[] parts = range.Substring(6).Split('-');
            from = long.Parse(parts[0]);
            if (parts[1] != "")
                to = Math.Min(to, long.Parse(parts[1]));
            response.StatusCode = 206;
            response.AddHeader("Content-Range", string.Format("bytes {0}-{1}/{2}", from, to, length));
        }
        response.ContentLength64 = to - from + 1;
        if (context.Request.HttpMethod == "HEAD")
            return;
        using (FileStream source = File.OpenRead(file))
        {
            source.Position = from;
            byte[] buffer = new byte[BytesPerSecond > 0 ? 1024 : 16 * 1024];
            for (long left = to - from + 1; left > 0;)
            {
                // A stopped site drops the connection.
                if (!listener.IsListening)
                    throw new IOException("The site stopped");
                int read = source.Read(buffer, 0, (int)Math.Min(buffer.Length, left));
                response.OutputStream.Write(buffer, 0, read);
                left -= read;
                if (BytesPerSecond > 0)
                    Thread.Sleep(read * 1000 / BytesPerSecond);
            }
        }
    }

    public void Dispose()
    {
        listener.Close();
    }

    static void Main(string[] args)
    {
        using (new VideoSite(Path.GetFullPath(args[0]), int.Parse(args[1])))
        {
            Console.WriteLine("Video site on http://127.0.0.1:{0}/ serving {1}", args[1], args[0]);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
