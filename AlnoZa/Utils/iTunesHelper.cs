using Microsoft.Win32;

namespace AlnoZa.Utils
{
    public static class iTunesHelper
    {
        /// <summary>
        /// True when iTunes has registered itself on this machine.
        /// </summary>
        public static bool IsITtunesInstalled
        {
            get
            {
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Apple Computer, Inc.\iTunes"))
                    return key != null;
            }
        }
    }
}
