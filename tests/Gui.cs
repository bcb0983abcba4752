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
    /// Runs act on the next modal dialog (or message box) that opens, from the message loop.
    /// </summary>
    public static void OnDialog(Action<Form> act)
    {
        Timer timer = new Timer { Interval = 100 };
        timer.Tick += (s, e) =>
        {
            Form dialog = Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Modal && f.Visible);
            if (dialog == null)
                return;
            timer.Dispose();
            act(dialog);
        };
        timer.Start();
    }

    /// <summary>Accepts the next dialog and returns its texts.</summary>
    public static Func<string> AcceptDialog()
    {
        string text = null;
        OnDialog(d => { text = Texts(d); ((Control)d.AcceptButton ?? d.Controls.OfType<Button>().First()).Select(); d.DialogResult = DialogResult.OK; });
        return () => text;
    }

    public static string Texts(Control c)
    {
        return c.Text + "\n" + string.Join("\n", c.Controls.Cast<Control>().Select(Texts));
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
