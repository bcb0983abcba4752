using System.Windows.Forms;
using AlnoZa.AppFxApi;

namespace AlnoZa.AppFx
{
    /// <summary>
    /// A window that the localization manager switches to another language: after BeforeSetCulture
    /// its texts are read again from its resources, then SetCulture and AfterSetCulture run.
    /// </summary>
    public class LocalizableForm : Form, ILocalizable
    {
        public delegate void SystemThemeChangedHandler(bool visualStylesEnabled);

        public virtual void BeforeSetCulture()
        {
        }

        public virtual void SetCulture(string culture)
        {
        }

        public virtual void AfterSetCulture()
        {
        }

        public virtual void OnSystemThemeChanged(bool visualStylesEnabled)
        {
        }
    }
}
