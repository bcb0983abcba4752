// Stand-in for the maker's DVD burner program: burns nothing, it records the arguments it was given
// in burner.log beside it. "Burner --register" registers its path where the maker's programs find it.
using System;
using System.IO;
using Microsoft.Win32;

static class Burner
{
    static void Main(string[] args)
    {
        string self = new Uri(typeof(Burner).Assembly.CodeBase).LocalPath;
        if (args.Length == 1 && args[0] == "--register")
        {
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\AlnoZa\App Paths"))
                key.SetValue("FreeDVDVideoBurner", self);
            Console.WriteLine("Registered " + self);
            return;
        }
        File.AppendAllText(Path.Combine(Path.GetDirectoryName(self), "burner.log"), Environment.CommandLine + Environment.NewLine);
    }
}
