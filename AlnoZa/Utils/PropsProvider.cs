/*
 * Holds named settings in memory. Storable ones are seeded from a RegistryPropsReader and written
 * out in SaveTo; Set changes a value without marking it storable.
 */
using System;
using System.Collections.Generic;

namespace AlnoZa.Utils
{
    /// <summary>
    /// A set of named values. Storable values are read through the reader when they are added,
    /// and SaveTo writes them back; the others live only as long as the provider.
    /// </summary>
    public class PropsProvider
    {
        private readonly RegistryPropsReader reader;
        private readonly Dictionary<string, object> values = new Dictionary<string, object>();
        private readonly List<string> storableNames = new List<string>();

        public PropsProvider(RegistryPropsReader reader)
        {
            this.reader = reader;
        }

        public void AddStorableValue(string name, object defaultValue)
        {
            if (!storableNames.Contains(name))
                storableNames.Add(name);
            // Called again with the same name, the value is re-read but the name is not listed
            // twice.
            values[name] = reader.Read(name, defaultValue);
        }

        public void Set(string name, object value)
        {
            values[name] = value;
        }

        public T Get<T>(string name, T defaultValue)
        {
            object value;
            if (!values.TryGetValue(name, out value) || value == null)
                return defaultValue;
            // A missing or null entry gives the default. A value of another type is converted, so
            // a stored int 1 read as bool gives true, and an impossible conversion throws.
            if (value is T)
                return (T)value;
            return (T)Convert.ChangeType(value, typeof(T));
        }

        public string GetString(string name)
        {
            return Get<string>(name, null);
        }

        public int GetInt(string name)
        {
            // Throws KeyNotFoundException when the name was never added.
            return Convert.ToInt32(values[name]);
        }

        public bool ContainsKey(string name)
        {
            return values.ContainsKey(name);
        }

        public void SaveTo(RegistryPropsWriter writer)
        {
            // Writes the current values, including changes made through Set after reading.
            foreach (string name in storableNames)
                writer.Write(name, values[name]);
        }
    }
}
