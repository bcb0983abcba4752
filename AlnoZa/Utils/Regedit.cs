/*
 * Wraps one subkey under HKCU or HKLM and opens it afresh on each read or write, so no handle is
 * kept between calls.
 */
using System;
using Microsoft.Win32;

namespace AlnoZa.Utils
{
    /// <summary>
    /// Reads and writes the values of one registry key.
    /// </summary>
    public class Regedit
    {
        public enum HKEY
        {
            HKEY_CURRENT_USER,
            HKEY_LOCAL_MACHINE
        }

        private readonly string keyPath;
        private readonly RegistryKey root;

        public Regedit(string keyPath, HKEY root, bool create)
        {
            this.keyPath = keyPath;
            this.root = root == HKEY.HKEY_LOCAL_MACHINE ? Registry.LocalMachine : Registry.CurrentUser;
            // create makes the key up front and closes the handle at once.
            if (create)
                this.root.CreateSubKey(keyPath).Close();
        }

        public string GetValue(string name, string defaultValue)
        {
            using (RegistryKey key = root.OpenSubKey(keyPath))
            {
                object value = key == null ? null : key.GetValue(name);
                // A missing key or value gives the default; other stored types come back as their
                // ToString text.
                return value == null ? defaultValue : value.ToString();
            }
        }

        public bool IsValueExists(string name)
        {
            using (RegistryKey key = root.OpenSubKey(keyPath))
                return key != null && key.GetValue(name) != null;
        }

        /// <summary>
        /// Stores the value; returns false instead of throwing when it cannot.
        /// </summary>
        public bool SetValueSafe(string name, string value)
        {
            try
            {
                // CreateSubKey opens the key for writing and creates it first if it is missing;
                // any failure, such as missing rights, returns false.
                using (RegistryKey key = root.CreateSubKey(keyPath))
                    key.SetValue(name, value);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
