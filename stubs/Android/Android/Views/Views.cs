// Stand-in for the Android host: the Android.Views members the Droid code uses. Headless: nothing is drawn.
using Android.Content;

namespace Android.Views
{
    public enum WindowFeatures
    {
        OptionsPanel = 0,
        NoTitle = 1,
        Progress = 2,
        ActionBar = 8
    }

    /// <summary>A native view: it keeps its state; nothing is drawn.</summary>
    public class View : Java.Lang.Object
    {
        public View(Context context)
        {
            Context = context;
        }

        public Context Context { get; }

        /// <summary>The layout resource it was inflated from (0 when built in code).</summary>
        public int LayoutResource { get; internal set; }

        public Android.Graphics.Color BackgroundColor { get; private set; }

        public virtual void SetBackgroundColor(Android.Graphics.Color color)
        {
            BackgroundColor = color;
        }
    }

    public class ViewGroup : View
    {
        public ViewGroup(Context context)
            : base(context)
        {
        }
    }

    /// <summary>Builds a view from a layout resource (the file must be there, as the build would check).</summary>
    public class LayoutInflater : Java.Lang.Object
    {
        readonly Context context;

        LayoutInflater(Context context)
        {
            this.context = context;
        }

        public static LayoutInflater FromContext(Context context)
        {
            return new LayoutInflater(context);
        }

        public View Inflate(int resource, ViewGroup root)
        {
            context.Resources.GetResourcePath(resource);
            return new ViewGroup(context) { LayoutResource = resource };
        }
    }
}
