/*
 * Drives Uploader against Service, whose settings are static and so are reset in each constructor.
 * xUnit builds a new instance per test, so each test gets its own temp folder and its own
 * uploader, and Dispose tears both down. Uploads run in the background. The tests poll
 * IsInProgress, the Complete count and the upload folder, then check Result, VideoLink and the
 * stored copy. Together they cover the size and duration limits, missing sessions, cancel,
 * dispose, and a cancel that races the end of an upload.
 */
using System;
using System.IO;
using System.Threading;
using AlnoZa.FacebookUploader;
using AlnoZa.Utils;
using Facebook.Rest;
using Xunit;
using UploadResult = AlnoZa.Utils.WebRelatedTypes.UploadResult;

public class UploaderTests : IDisposable
{
    /// <summary>
    /// The "N" format gives 32 hex digits without hyphens, so parallel runs do not share a folder.
    /// </summary>
    private readonly string dir = Path.Combine(Path.GetTempPath(), "uploader-tests-" + Guid.NewGuid().ToString("N"));
    private readonly StringWriter logText = new StringWriter();
    private readonly Uploader uploader;
    private int completeCount;

    public UploaderTests()
    {
        Directory.CreateDirectory(dir);
        Service.UploadFolder = Path.Combine(dir, "uploads");
        // The limits are 1048576 bytes and 60. The login log shows them as 1048576 / 1024 = 1024
        // Kb and 60 / 60 = 1 min.
        Service.MaxVideoSize = 1024 * 1024;
        Service.MaxVideoLength = 60;
        // A zero delay lets uploads finish almost at once. The cancel test raises it to keep an
        // upload running.
        Service.ChunkDelay = TimeSpan.Zero;
        Service.LoginCancelled = false;
        uploader = new Uploader(new PropsProvider(new RegistryPropsReader(@"Software\AlnoZa\UploaderTests")), new LogWriter(logText));
        // Interlocked keeps the count right if Complete is raised off the test thread.
        uploader.Complete += (s, e) => Interlocked.Increment(ref completeCount);
    }

    public void Dispose()
    {
        uploader.Dispose();
        Directory.Delete(dir, true);
    }

    private string MakeFile(string name, int size)
    {
        string path = Path.Combine(dir, name);
        File.WriteAllBytes(path, new byte[size]);
        return path;
    }

    private void WaitForEnd()
    {
        // Waits at most 200 × 50 ms = 10 s, until no upload is running and Complete has fired. On
        // timeout it returns quietly and the assertions report the failure.
        for (int i = 0; i < 200 && (uploader.IsInProgress || completeCount == 0); i++)
            Thread.Sleep(50);
    }

    private string[] Stored()
    {
        // The folder may not exist before the first upload, so an empty array stands in for no
        // files.
        return Directory.Exists(Service.UploadFolder) ? Directory.GetFiles(Service.UploadFolder) : new string[0];
    }

    [Fact]
    public void LoginOpensSessionAndLogsLimits()
    {
        uploader.Login();
        Assert.True(uploader.IsLoggedIn);
        Assert.False(uploader.SessionExpired);
        Assert.Contains("Size/duration limits: 1024 Kb / 1 min", logText.ToString());
    }

    [Fact]
    public void UploadVideoStoresCopyAndReturnsItsLink()
    {
        uploader.Login();
        string file = MakeFile("clip.AVI", 1000);
        uploader.Upload(file, "title", "desc", 10);
        WaitForEnd();
        Assert.Equal(UploadResult.Ok, uploader.Result);
        Assert.Equal(1, completeCount);
        string stored = new Uri(uploader.VideoLink).LocalPath;
        Assert.Equal(Service.UploadFolder, Path.GetDirectoryName(stored));
        Assert.Equal(File.ReadAllBytes(file), File.ReadAllBytes(stored));
    }

    [Fact]
    public void UploadOtherFileGoesAsPhotoWithoutLimits()
    {
        uploader.Login();
        // At 2097152 bytes the photo is twice the video size limit, yet it still succeeds.
        uploader.Upload(MakeFile("picture.jpg", 2 * 1024 * 1024), "title", "desc", 0);
        WaitForEnd();
        Assert.Equal(UploadResult.Ok, uploader.Result);
        Assert.True(File.Exists(new Uri(uploader.VideoLink).LocalPath));
    }

    [Fact]
    public void VideoAtSizeOrDurationLimitIsRefused()
    {
        uploader.Login();
        // Both limits are refused at the limit itself: 1048576 bytes with a duration of 1, then 10
        // bytes with a duration of 60.
        uploader.Upload(MakeFile("big.mp4", 1024 * 1024), "title", "desc", 1);
        WaitForEnd();
        Assert.Equal(UploadResult.FileSizeOrDurationLimitExceeded, uploader.Result);

        // Resetting the count makes WaitForEnd wait for the second upload's Complete.
        completeCount = 0;
        uploader.Upload(MakeFile("long.mov", 10), "title", "desc", 60);
        WaitForEnd();
        Assert.Equal(UploadResult.FileSizeOrDurationLimitExceeded, uploader.Result);
        Assert.Null(uploader.VideoLink);
        Assert.Empty(Stored());
    }

    [Fact]
    public void UploadWithoutSessionIsNotAuthenticated()
    {
        string file = MakeFile("clip.mp4", 10);
        // Without a session, Upload throws at once and sets Result, with nothing left running.
        Assert.Throws<MemberAccessException>(() => uploader.Upload(file, "title", "desc", 1));
        Assert.Equal(UploadResult.NotAuthenticated, uploader.Result);

        uploader.Login();
        uploader.Logout();
        Assert.False(uploader.IsLoggedIn);
        Assert.True(uploader.SessionExpired);
        Assert.Throws<MemberAccessException>(() => uploader.Upload(file, "title", "desc", 1));
        Assert.Equal(UploadResult.NotAuthenticated, uploader.Result);
        Assert.False(uploader.IsInProgress);
        Assert.Empty(Stored());

        // A login that the user cancels returns without a session.
        Service.LoginCancelled = true;
        uploader.Login();
        Assert.False(uploader.IsLoggedIn);
        Assert.Throws<MemberAccessException>(() => uploader.Upload(file, "title", "desc", 1));
    }

    [Fact]
    public void CancelAndDisposeStopUploadInProgress()
    {
        Service.ChunkDelay = TimeSpan.FromMilliseconds(100);
        uploader.Login();
        string file = MakeFile("slow.mp4", 1000 * 1000);
        // The same sequence runs once with Cancel and once with Dispose.
        foreach (Action stop in new Action[] { uploader.Cancel, uploader.Dispose })
        {
            completeCount = 0;
            uploader.Upload(file, "title", "desc", 1);
            // A file in the upload folder shows the worker has begun writing the copy.
            while (Stored().Length == 0)
                Thread.Sleep(20);
            Assert.True(uploader.IsInProgress);
            stop();
            Assert.Equal(UploadResult.UploadCanceled, uploader.Result);
            Assert.False(uploader.IsInProgress);
            // The pause gives the stopped worker time to raise Complete. The test expects exactly
            // one, with the partial copy removed.
            Thread.Sleep(200);
            Assert.Equal(1, completeCount);
            Assert.Empty(Stored());
        }
    }

    [Fact]
    public void CancelAsTheUploadFinishesReturns()
    {
        uploader.Login();
        string file = MakeFile("clip.mp4", 1000);
        // Holding the uploader's lock, as Cancel does, keeps the finished worker waiting to raise
        // Complete when the cancel comes.
        Thread cancel = new Thread(() =>
        {
            lock (uploader)
            {
                uploader.Upload(file, "title", "desc", 1);
                while (Stored().Length == 0)
                    Thread.Sleep(20);
                // With no chunk delay, 300 ms lets the 1000-byte upload finish, so the worker is
                // blocked on the lock when Cancel runs.
                Thread.Sleep(300);
                uploader.Cancel();
            }
        }) { IsBackground = true };
        cancel.Start();
        // The 10-second join catches a Cancel that waits for a worker that is itself waiting on
        // the lock this thread holds.
        Assert.True(cancel.Join(10000));
        Assert.Equal(UploadResult.UploadCanceled, uploader.Result);
        Assert.False(uploader.IsInProgress);
        Assert.Equal(1, completeCount);
    }
}
