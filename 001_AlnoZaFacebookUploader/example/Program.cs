using System;
using System.Threading;
using AlnoZa.FacebookUploader;
using AlnoZa.Utils;

// Uploads the file named on the command line: UploaderExample <file> [duration in seconds]
class Program
{
    static void Main(string[] args)
    {
        using (ManualResetEvent complete = new ManualResetEvent(false))
        using (Uploader uploader = new Uploader(new PropsProvider(new RegistryPropsReader(@"Software\AlnoZa\UploaderExample")), new LogWriter(Console.Out)))
        {
            // Subscribed before Upload, so a quick finish still sets the event that WaitOne below
            // waits for.
            uploader.Complete += (sender, e) => complete.Set();
            uploader.Login();
            // A file argument is required. The duration defaults to 0 when omitted and must
            // otherwise parse as an integer.
            uploader.Upload(args[0], "Example upload", "Uploaded by the example", args.Length > 1 ? int.Parse(args[1]) : 0);
            complete.WaitOne();
            Console.WriteLine("Result: {0}", uploader.Result);
            Console.WriteLine("VideoLink: {0}", uploader.VideoLink);
            uploader.Logout();
        }
    }
}
