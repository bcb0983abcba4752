using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Resources;
using System.Threading;
using System.Windows.Forms;
using AlnoZa.AppFxApi;
using AlnoZa.Utils;

namespace AlnoZa.AppFx
{
    /// <summary>
    /// Switches the user-interface language of every registered window, and stores the choice.
    /// </summary>
    public class LocalizationManager : ILocalizedFormList
    {
        private const string Culture_RN = "Culture";
        private readonly Regedit registry;
        private readonly List<ILocalizable> items = new List<ILocalizable>();

        public LocalizationManager(Regedit registry)
        {
            this.registry = registry;
            CurrentCulture = registry.GetValue(Culture_RN, "");
            SetThreadCulture();
        }

        // The culture name; empty for the system's language.
        public string CurrentCulture { get; private set; }

        public void Add(ILocalizable item)
        {
            if (!items.Contains(item))
                items.Add(item);
        }

        /// <summary>
        /// Applies the culture to every window; null applies the current one again.
        /// </summary>
        public void ApplyCultureForAll(string culture)
        {
            if (culture != null)
                CurrentCulture = culture;
            SetThreadCulture();
            // A window may register another while its culture is set.
            foreach (ILocalizable item in items.ToArray())
            {
                item.BeforeSetCulture();
                if (item is Form)
                    ApplyResources((Form)item);
                item.SetCulture(CurrentCulture);
                item.AfterSetCulture();
            }
        }

        public void WriteCurrentCulture()
        {
            registry.SetValueSafe(Culture_RN, CurrentCulture);
        }

        private void SetThreadCulture()
        {
            Thread.CurrentThread.CurrentUICulture = string.IsNullOrEmpty(CurrentCulture) ? CultureInfo.InstalledUICulture : new CultureInfo(CurrentCulture);
        }

        private static void ApplyResources(Form form)
        {
            // A window built without resources sets its texts in SetCulture.
            ComponentResourceManager resources = new ComponentResourceManager(form.GetType());
            try
            {
                foreach (Control control in form.Controls)
                    ApplyResources(resources, control);
                resources.ApplyResources(form, "$this");
            }
            catch (MissingManifestResourceException)
            {
            }
        }

        private static void ApplyResources(ComponentResourceManager resources, Control control)
        {
            // Enabled follows the window's state, not the language.
            bool enabled = control.Enabled;
            resources.ApplyResources(control, control.Name);
            control.Enabled = enabled;
            if (control.ContextMenuStrip != null)
                foreach (ToolStripItem item in control.ContextMenuStrip.Items)
                    resources.ApplyResources(item, item.Name);
            foreach (Control child in control.Controls)
                ApplyResources(resources, child);
        }
    }
}
