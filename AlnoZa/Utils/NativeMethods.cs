using System.Windows.Forms;

namespace AlnoZa.Utils
{
    public static class NativeMethods
    {
        /// <summary>
        /// Non-zero when windows are drawn with visual styles.
        /// </summary>
        public static int IsThemeActive()
        {
            return Application.RenderWithVisualStyles ? 1 : 0;
        }
    }
}
