using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace AlnoZa.AppFx
{
    /// <summary>
    /// Keeps a window's initial control sizes and places, so that a layout can be adjusted to a
    /// theme and back.
    /// </summary>
    public class LayoutAdjusterBase
    {
        protected Form form;
        protected Dictionary<string, int> initialDimensions = new Dictionary<string, int>();
        protected Dictionary<string, Point> initialLocations = new Dictionary<string, Point>();

        public bool Initialized { get; private set; }

        public virtual void Init(Form form)
        {
            this.form = form;
            Initialized = true;
        }

        public virtual void Adjust(bool isThemeBorderless, bool recreateBackgrounds)
        {
        }
    }
}
