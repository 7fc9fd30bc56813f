namespace WNotify.Properties
{
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "2.0.0.0")]
    internal class Resources
    {

        private static global::System.Resources.ResourceManager resmgr;

        private static global::System.Globalization.CultureInfo resCulture;

        internal Resources()
        {
        }

        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if ((resmgr == null))
                {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("WNotify.Properties.Resources", typeof(Resources).Assembly);
                    resmgr = temp;
                }
                return resmgr;
            }
        }

        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture
        {
            get
            {
                return resCulture;
            }
            set
            {
                resCulture = value;
            }
        }

        internal static System.Drawing.Bitmap BLUE_SQUARE_LOADER
        {
            get
            {
                object obj = ResourceManager.GetObject("BLUE_SQUARE_LOADER", resCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
    }
}
