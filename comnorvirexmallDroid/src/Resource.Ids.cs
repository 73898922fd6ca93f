#pragma warning disable 1591

namespace com.norvirex.mall.Droid
{
    /// <summary>
    /// Ids of the resource files under Resources/ that the code names (the Android build tools generate these
    /// into Resource.Designer.cs). The headless host finds each file by its kind and name.
    /// </summary>
    public partial class Resource
    {
        public partial class Drawable
        {
            public const int ic_launcher = 0x7f020000;
            public const int icon = 0x7f020001;
        }

        public partial class Layout
        {
            public const int LayoutForoverlay = 0x7f030000;
        }

        public partial class Style
        {
            public const int Theme_Splash = 0x7f040000;
        }
    }
}
#pragma warning restore 1591
