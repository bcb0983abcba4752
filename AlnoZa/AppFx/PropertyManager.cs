using System;
using System.Collections.Generic;
using System.IO;

namespace AlnoZa.AppFx
{
    /// <summary>
    /// The properties of a file of "name=value" lines ('#' starts a comment line). An absent
    /// property reads as null.
    /// </summary>
    public class PropertyManager
    {
        private readonly Dictionary<string, string> values = new Dictionary<string, string>();

        public PropertyManager(string fileName)
        {
            foreach (string line in File.ReadAllLines(fileName))
            {
                int eq = line.IndexOf('=');
                if (eq > 0 && !line.TrimStart().StartsWith("#"))
                    values[line.Substring(0, eq).Trim()] = line.Substring(eq + 1).Trim();
            }
        }

        public string this[string name]
        {
            get
            {
                string value;
                return values.TryGetValue(name, out value) ? value : null;
            }
        }

        /// <summary>
        /// An object of the type whose assembly-qualified name the property holds, or null when
        /// the property is not set.
        /// </summary>
        public object GetCodeObject(string name)
        {
            string typeName = this[name];
            return string.IsNullOrEmpty(typeName) ? null : Activator.CreateInstance(Type.GetType(typeName, true));
        }
    }

    /// <summary>
    /// Holds the application's properties.
    /// </summary>
    public class Controller
    {
        // Prefix of the properties that switch parts of the user interface.
        public const string UI_EN = "UI.";

        public Controller(string propertiesFile)
        {
            PropMan = new PropertyManager(propertiesFile);
        }

        public PropertyManager PropMan { get; private set; }
    }
}
