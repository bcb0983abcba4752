using Microsoft.Win32;

namespace AlnoZa.Utils
{
    /// <summary>
    /// Writes values to a key under HKEY_CURRENT_USER: numbers and flags as DWORD, the rest as text.
    /// </summary>
    public class RegistryPropsWriter
    {
        private readonly string regKey;

        public RegistryPropsWriter(string regKey)
        {
            this.regKey = regKey;
        }

        public void Write(string name, object value)
        {
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(regKey))
            {
                if (value is int || value is bool)
                    key.SetValue(name, System.Convert.ToInt32(value), RegistryValueKind.DWord);
                else
                    key.SetValue(name, value == null ? "" : value.ToString());
            }
        }
    }
}
