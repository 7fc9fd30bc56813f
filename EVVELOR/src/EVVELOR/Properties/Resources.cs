using System.Drawing;
using System.Resources;

namespace EVVELOR.Properties
{
    /// <summary>
    /// The library's own images, read from EVVELOR.Properties.Resources.resx.
    /// </summary>
    internal class Resources
    {
        private static ResourceManager resourceManager = new ResourceManager("EVVELOR.Properties.Resources", typeof(Resources).Assembly);

        internal static Image view_collapse
        {
            get { return (Image)resourceManager.GetObject("view_collapse"); }
        }

        internal static Image view_expand
        {
            get { return (Image)resourceManager.GetObject("view_expand"); }
        }
    }
}
