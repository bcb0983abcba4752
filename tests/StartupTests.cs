/*
 * Starts the converter through its real launcher and checks what the user sees. Each test blocks
 * inside StartApplication while a message loop runs, so all checks run from a timer tick or a
 * dialog handler before that call returns. One test expects the splash to be gone once a visible
 * main window carrying the Convert button appears. The other hides the properties file beside the
 * assembly, expects an error report naming it, and expects no main window.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;
using DvdMain = FreeYouTubeToDVDConverter.Main;

public class StartupTests : IDisposable
{
    public StartupTests()
    {
        Gui.ResetProgram("FreeYouTubeToDVDConverter");
    }

    public void Dispose()
    {
        Gui.StopWatching();
    }

    [Fact]
    public void StartShowsTheSplashThenTheMainWindow()
    {
        AlnoZa.Utils.Splash splash = null;
        bool shown = false;
        // This is the Windows Forms timer, so Tick runs on the message loop that StartApplication
        // starts, polling every 100 ms.
        Timer timer = new Timer { Interval = 100 };
        timer.Tick += (s, e) =>
        {
            DvdMain main = Application.OpenForms.OfType<DvdMain>().FirstOrDefault(f => f.Visible);
            if (main == null)
                return;
            // Disposing the timer stops later ticks, so the checks run once.
            timer.Dispose();
            Gui.Pump(300);
            splash = Gui.Get<AlnoZa.Utils.Splash>(main, "splash");
            shown = main.Controls.OfType<Button>().Any(b => b.Text == ConverterTests.CommonDataText("Convert"));
            // Closing the main window lets the StartApplication call below return, so the
            // assertions can run.
            main.Close();
        };
        timer.Start();
        Launcher.StartupProgram.StartApplication();
        Assert.True(shown);
        Assert.NotNull(splash);
        Assert.True(splash.IsDisposed);
    }

    [Fact]
    public void FailureWhileBuildingTheMainWindowIsReportedWithoutAMessageLoop()
    {
        // CodeBase is a file URI, and LocalPath turns it into a plain path to the folder that
        // holds the properties file.
        string properties = Path.Combine(Path.GetDirectoryName(new Uri(typeof(DvdMain).Assembly.CodeBase).LocalPath), "FreeYouTubeToDVDConverter.properties");
        File.Move(properties, properties + ".away");
        try
        {
            string report = null;
            // The handler records the dialog's texts and closes the dialog with Cancel, so the
            // test is not left waiting on it.
            Gui.OnDialog(d => { report = Gui.Texts(d); d.DialogResult = DialogResult.Cancel; return true; });
            Launcher.StartupProgram.StartApplication();
            Assert.Contains("FreeYouTubeToDVDConverter.properties", report);
            Assert.Contains("Free You Tube To DVD Converter", report);
            Assert.DoesNotContain(Application.OpenForms.Cast<Form>(), f => f is DvdMain && f.Visible);
        }
        finally
        {
            // Restoring the file in finally keeps it in place for later tests, even when an
            // assertion fails.
            File.Move(properties + ".away", properties);
        }
    }
}
