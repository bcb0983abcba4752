using Microsoft.Win32;

namespace AlnoZa.Utils
{
    /// <summary>
    /// Reads stored values from a key under HKEY_CURRENT_USER.
    /// </summary>
    public class RegistryPropsReader
    {
        private readonly string regKey;

        public RegistryPropsReader(string regKey)
        {
            this.regKey = regKey;
        }

        public object Read(string name, object defaultValue)
        {
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(regKey))
            {
                object value = key == null ? null : key.GetValue(name);
                if (value == null)
                    return defaultValue;
                // A value is read back as the type of its default, so that a number stays a number.
                if (defaultValue is int && value is string)
                    return int.Parse((string)value);
                return value;
            }
        }
    }
}
