using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Microsoft.Win32;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Helpers for driving the programs' windows: private members, and the answer to a modal dialog.
/// </summary>
static class Gui
{
    const BindingFlags All = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;

    public static T Get<T>(object o, string name)
    {
        for (Type t = o.GetType(); t != null; t = t.BaseType)
        {
            FieldInfo f = t.GetField(name, All);
            if (f != null)
                return (T)f.GetValue(o);
            PropertyInfo p = t.GetProperty(name, All);
            if (p != null)
                return (T)p.GetValue(o, null);
        }
        throw new MissingMemberException(name);
    }

    public static void Set(object o, string name, object value)
    {
        for (Type t = o.GetType(); t != null; t = t.BaseType)
        {
            FieldInfo f = t.GetField(name, All);
            if (f != null) { f.SetValue(o, value); return; }
        }
        throw new MissingMemberException(name);
    }

    public static object Call(object o, string name, params object[] args)
    {
        try
        {
            return o.GetType().GetMethod(name, All).Invoke(o, args);
        }
        catch (TargetInvocationException e)
        {
            throw e.InnerException;
        }
    }

    /// <summary>
    /// Runs act on the modal dialog (or message box) that is open, from the message loop, until
    /// act returns true.
    /// </summary>
    public static void OnDialog(Func<Form, bool> act)
    {
        Timer timer = new Timer { Interval = 100 };
        watchers.Add(timer);
        timer.Tick += (s, e) =>
        {
            Form dialog = Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Modal && f.Visible);
            if (dialog != null && act(dialog))
                timer.Dispose();
        };
        timer.Start();
    }

    static readonly System.Collections.Generic.List<Timer> watchers = new System.Collections.Generic.List<Timer>();

    /// <summary>Stops watching for dialogs, after a test that failed while it watched.</summary>
    public static void StopWatching()
    {
        watchers.ForEach(t => t.Dispose());
        watchers.Clear();
    }

    /// <summary>Accepts the next dialog, after fill; returns a reader of the dialog's texts.</summary>
    public static Func<string> AcceptDialog(Action<Form> fill = null)
    {
        string text = null;
        OnDialog(d =>
        {
            fill?.Invoke(d);
            text = Texts(d);
            if (d.AcceptButton != null)
                d.AcceptButton.PerformClick();
            else
                d.DialogResult = DialogResult.OK;
            return true;
        });
        return () => text;
    }

    /// <summary>The texts of a window and its controls; a message box's message too.</summary>
    public static string Texts(Control c)
    {
        FieldInfo message = c.GetType().GetField("msgbox_text", All);
        return c.Text + "\n" + (message == null ? "" : message.GetValue(c) + "\n") + string.Join("\n", c.Controls.Cast<Control>().Select(Texts));
    }

    public static void Pump(int ms)
    {
        for (DateTime end = DateTime.Now.AddMilliseconds(ms); DateTime.Now < end; System.Threading.Thread.Sleep(10))
            Application.DoEvents();
    }

    public static bool Until(Func<bool> condition, int ms = 30000)
    {
        for (DateTime end = DateTime.Now.AddMilliseconds(ms); !condition() && DateTime.Now < end; System.Threading.Thread.Sleep(20))
            Application.DoEvents();
        return condition();
    }

    /// <summary>Makes a clip with ffmpeg: a test picture and a tone, or a tone only for .mp3.</summary>
    public static string Clip(string dir, string name, int seconds = 2)
    {
        Directory.CreateDirectory(dir);
        string path = Path.Combine(dir, name);
        string video = name.EndsWith(".mp3") ? "" : "-f lavfi -i testsrc=duration=" + seconds + ":size=160x120:rate=10 ";
        using (var p = System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("ffmpeg",
            "-v error -y " + video + "-f lavfi -i sine=duration=" + seconds + " -shortest \"" + path + "\"") { UseShellExecute = false }))
            p.WaitForExit();
        return path;
    }

    /// <summary>A script that records its arguments in the file named log, for a program that must not really run.</summary>
    public static string Recorder(string dir, string log)
    {
        Directory.CreateDirectory(dir);
        string script = Path.Combine(dir, "record.sh");
        File.WriteAllText(script, "#!/bin/sh\necho \"$@\" >> \"" + log + "\"\n");
        System.Diagnostics.Process.Start("chmod", "+x \"" + script + "\"").WaitForExit();
        return script;
    }

    /// <summary>Forgets what a program stored: its registry key and its folders.</summary>
    public static void ResetProgram(string name)
    {
        Registry.CurrentUser.DeleteSubKeyTree(@"Software\AlnoZa\" + name, false);
        foreach (string dir in new[] { Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "AlnoZa", name),
                                       Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), name) })
            if (Directory.Exists(dir))
                Directory.Delete(dir, true);
    }
}
