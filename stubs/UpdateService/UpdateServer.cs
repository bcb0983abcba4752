// Stand-in for the maker's update service: answers every request with the newest version it was
// given. Run: UpdateService <prefix, e.g. http://127.0.0.1:8765/> <version>
using System;
using System.Net;
using System.Text;
using System.Threading;

public class UpdateServer : IDisposable
{
    private readonly HttpListener listener = new HttpListener();

    public UpdateServer(string prefix, string version)
    {
        Version = version;
        listener.Prefixes.Add(prefix);
        listener.Start();
        new Thread(Serve) { IsBackground = true }.Start();
    }

    public string Version { get; set; }

    private void Serve()
    {
        while (listener.IsListening)
        {
            HttpListenerContext context;
            try
            {
                context = listener.GetContext();
            }
            catch (HttpListenerException)
            {
                return;
            }
            byte[] body = Encoding.ASCII.GetBytes(Version);
            context.Response.ContentLength64 = body.Length;
            context.Response.OutputStream.Write(body, 0, body.Length);
            context.Response.Close();
        }
    }

    public void Dispose()
    {
        listener.Close();
    }

    static void Main(string[] args)
    {
        using (new UpdateServer(args[0], args[1]))
        {
            Console.WriteLine("Update service on {0}, newest version {1}", args[0], args[1]);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
