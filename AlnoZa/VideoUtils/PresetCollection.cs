/*
 * Loads a profile XML into category names and a flat preset list in which each preset is tagged
 * with its category, and saves them back in the same layout. Attributes map to Preset properties
 * by name through reflection and use the invariant culture, so a frame rate such as 29.97 reads
 * the same in every locale.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;

namespace AlnoZa.VideoUtils
{
    /// <summary>
    /// The presets of a profile file: &lt;Presets DefaultCategory=".."&gt; holding one &lt;Category Name=".."&gt;
    /// a category, each holding &lt;Preset&gt; elements whose attributes are the Preset's properties.
    /// </summary>
    public class PresetCollection
    {
        /// <summary>
        /// Set by Load and used by Save, so Load must come first.
        /// </summary>
        private string fileName;

        public PresetCollection()
        {
            Categories = new List<string>();
            Presets = new List<Preset>();
        }

        public IList<string> Categories { get; internal set; }
        public IList<Preset> Presets { get; internal set; }
        public string DefaultCategory { get; set; }

        public void Load(string fileName)
        {
            XElement root = XDocument.Load(fileName).Root;
            List<string> categories = new List<string>();
            List<Preset> presets = new List<Preset>();
            // New lists are assigned only at the end, so a file that fails to parse or convert
            // leaves the collection as it was.
            foreach (XElement category in root.Elements("Category"))
            {
                string name = (string)category.Attribute("Name");
                categories.Add(name);
                foreach (XElement element in category.Elements("Preset"))
                {
                    Preset preset = new Preset();
                    foreach (PropertyInfo property in typeof(Preset).GetProperties())
                    {
                        XAttribute value = element.Attribute(property.Name);
                        if (value != null)
                            property.SetValue(preset, System.Convert.ChangeType(value.Value, property.PropertyType, CultureInfo.InvariantCulture), null);
                    }
                    // The enclosing element's Name takes the place of any Category attribute on
                    // the preset.
                    preset.Category = name;
                    presets.Add(preset);
                }
            }
            Categories = categories;
            Presets = presets;
            // When the attribute is absent, the default is the first category, or null if there
            // are none. An empty attribute, as Save writes for a null default, stays "" on reload.
            DefaultCategory = (string)root.Attribute("DefaultCategory") ?? categories.FirstOrDefault();
            this.fileName = fileName;
        }

        public void Save()
        {
            XElement root = new XElement("Presets", new XAttribute("DefaultCategory", DefaultCategory ?? ""));
            foreach (string category in Categories)
            {
                XElement element = new XElement("Category", new XAttribute("Name", category));
                // Only presets whose Category is in Categories are written, grouped in the order
                // of that list.
                foreach (Preset preset in Presets.Where(p => p.Category == category))
                    element.Add(new XElement("Preset", typeof(Preset).GetProperties()
                        .Where(p => p.Name != "Category")
                        .Select(p => new XAttribute(p.Name, System.Convert.ToString(p.GetValue(preset, null), CultureInfo.InvariantCulture)))));
                root.Add(element);
            }
            new XDocument(root).Save(fileName);
        }
    }
}
