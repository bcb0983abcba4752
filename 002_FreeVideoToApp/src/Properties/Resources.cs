using System.Drawing;
using System.Resources;

namespace FreeVideoToApp.Properties
{
    internal static class Resources
    {
        private static readonly ResourceManager resourceManager = new ResourceManager("FreeVideoToApp.Properties.Resources", typeof(Resources).Assembly);

        internal static Icon FormIcon
        {
            // GetObject returns null for a missing resource, so this then yields null.
            get { return (Icon)resourceManager.GetObject("FormIcon"); }
        }
    }
}
