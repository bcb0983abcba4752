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
    }
}
