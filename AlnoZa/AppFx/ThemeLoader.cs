/*
 * Finds theme files in one folder and reads a chosen one through a PropertyManager. Until Load
 * succeeds, Loaded is false, GetProperty returns null, Id is null and so is Name. After a load,
 * Name falls back to the Id when the file sets no Name.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using AlnoZa.Utils;

namespace AlnoZa.AppFx
{
    /// <summary>
    /// Loads a theme: the properties of the file "&lt;id&gt;.theme" in the themes folder (Name,
    /// Borderless, BackColor, ForeColor, …).
    /// </summary>
    public class ThemeLoader
    {
        private readonly string folder;
        private PropertyManager properties;

        public ThemeLoader(string folder)
        {
            this.folder = folder;
        }

        public List<string> GetAvailableThemes()
        {
            // A missing folder gives an empty list rather than an exception. The names come back
            // sorted and without the ".theme" extension, ready to pass to Load.
            return Directory.Exists(folder)
                ? Directory.GetFiles(folder, "*.theme").Select(Path.GetFileNameWithoutExtension).OrderBy(n => n).ToList()
                : new List<string>();
        }

        public bool Loaded { get { return properties != null; } }
        public string Id { get; private set; }
        public string Name { get { return GetProperty("Name") ?? Id; } }
        public bool IsBorderless { get { return FormattingFunctions.IsTrueValue(GetProperty("Borderless")); } }

        public bool Load(string themeId)
        {
            string file = Path.Combine(folder, themeId + ".theme");
            // On a missing file the method returns false and keeps whatever theme was loaded
            // before, with its Id and properties.
            if (!File.Exists(file))
                return false;
            properties = new PropertyManager(file);
            Id = themeId;
            return true;
        }

        public string GetProperty(string name)
        {
            return properties == null ? null : properties[name];
        }
    }
}
