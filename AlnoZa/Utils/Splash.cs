using System.Drawing;
using System.Windows.Forms;

namespace AlnoZa.Utils
{
    /// <summary>
    /// A picture shown in the middle of the screen while a program starts.
    /// </summary>
    public class Splash : Form
    {
        public static Splash ShowSplash(string programName, Bitmap picture)
        {
            Splash splash = new Splash
            {
                Text = programName,
                BackgroundImage = picture,
                ClientSize = picture.Size,
                FormBorderStyle = FormBorderStyle.None,
                StartPosition = FormStartPosition.CenterScreen,
                ShowInTaskbar = false,
                TopMost = true
            };
            splash.Show();
            splash.Refresh();
            return splash;
        }

        /// <summary>
        /// Closes the splash; closing it again does nothing.
        /// </summary>
        public new void Close()
        {
            if (!IsDisposed)
                base.Close();
        }
    }
}
