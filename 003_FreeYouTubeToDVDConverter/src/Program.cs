using System;

[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("Tests")]

static class Program
{
    /// <summary>
    /// The launcher's forms need a single-threaded apartment.
    /// </summary>
    [STAThread]
    static void Main()
    {
        Launcher.StartupProgram.StartApplication();
    }
}
