namespace WShellClean.Properties
{
    /// <summary>The program's images, from WShellClean.Properties.Resources.resx.</summary>
    internal class Resources
    {
        private static global::System.Resources.ResourceManager resmgr;

        internal static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if ((resmgr == null))
                {
                    resmgr = new global::System.Resources.ResourceManager("WShellClean.Properties.Resources", typeof(Resources).Assembly);
                }
                return resmgr;
            }
        }

        internal static System.Drawing.Bitmap WD_Icon_48_and_above_at48
        {
            get
            {
                return ((System.Drawing.Bitmap)(ResourceManager.GetObject("WD_Icon_48_and_above_at48")));
            }
        }
    }
}
