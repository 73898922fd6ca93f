// Stand-in for the Android host: android.net.Uri.
namespace Android.Net
{
    public class Uri : Java.Lang.Object
    {
        readonly string text;

        Uri(string text)
        {
            this.text = text;
        }

        public static Uri Parse(string uriString)
        {
            return new Uri(uriString);
        }

        public static Uri FromFile(Java.IO.File file)
        {
            return new Uri(new System.Uri(file.AbsolutePath).AbsoluteUri);
        }

        public string Scheme
        {
            get
            {
                // Unlike Android, which ignores a colon after a slash, this stub ends the scheme
                // at any first colon.
                var colon = text.IndexOf(':');
                return colon > 0 ? text.Substring(0, colon) : null;
            }
        }

        public string Path
        {
            get { return System.Uri.TryCreate(text, System.UriKind.Absolute, out var uri) ? uri.AbsolutePath : text; }
        }

        public override string ToString()
        {
            return text;
        }
    }
}
