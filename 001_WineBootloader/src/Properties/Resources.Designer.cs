namespace WineBootloader.Properties
{
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    internal class Resources
    {
        private static global::System.Resources.ResourceManager resourceMan;

        private static global::System.Globalization.CultureInfo resourceCulture;

        internal Resources()
        {
        }

        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (object.ReferenceEquals(resourceMan, null))
                {
                    resourceMan = new global::System.Resources.ResourceManager("WineBootloader.Properties.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }

        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture
        {
            get
            {
                return resourceCulture;
            }
            set
            {
                resourceCulture = value;
            }
        }

        internal static global::System.Drawing.Bitmap BetterAnalysis
        {
            get
            {
                return ((global::System.Drawing.Bitmap)(ResourceManager.GetObject("BetterAnalysis", resourceCulture)));
            }
        }

        internal static global::System.Drawing.Bitmap IconInfo
        {
            get
            {
                return ((global::System.Drawing.Bitmap)(ResourceManager.GetObject("IconInfo", resourceCulture)));
            }
        }

        internal static global::System.Drawing.Bitmap RuntimeLogo
        {
            get
            {
                return ((global::System.Drawing.Bitmap)(ResourceManager.GetObject("RuntimeLogo", resourceCulture)));
            }
        }
    }
}
