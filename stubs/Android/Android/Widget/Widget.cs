// Stand-in for the Android host: the Android.Widget members the Droid code uses. Headless: nothing is drawn.
using Android.Content;
using Android.Graphics;
using Android.Headless;
using Android.Views;

namespace Android.Widget
{
    public enum ToastLength
    {
        Short = 0,
        Long = 1
    }

    /// <summary>A toast: Show prints "TOAST: text" and the host keeps the text for tests.</summary>
    public class Toast : Java.Lang.Object
    {
        Toast(Context context, string text, ToastLength duration)
        {
            Context = context;
            Text = text;
            Duration = duration;
        }

        public Context Context { get; }
        public string Text { get; private set; }
        public ToastLength Duration { get; set; }

        /// <summary>As on Android, a toast can only be made on a thread with a looper (the main thread).</summary>
        public static Toast MakeText(Context context, string text, ToastLength duration)
        {
            if (!HeadlessHost.Queue.IsMainThread)
            {
                HeadlessHost.RecordToastOffMainThread(text);
                throw new Java.Lang.RuntimeException("Can't toast on a thread that has not called Looper.prepare()");
            }
            return new Toast(context, text, duration);
        }

        public void SetText(string text)
        {
            Text = text;
        }

        public void Show()
        {
            HeadlessHost.RecordToast(Text);
        }
    }

    public class TextView : View
    {
        public TextView(Context context)
            : base(context)
        {
        }

        public string Text { get; set; }

        public Typeface Typeface { get; set; } = Typeface.Default;

        /// <summary>The text size in scaled pixels (sp).</summary>
        public float TextSize { get; set; } = 14f;

        public PaintFlags PaintFlags { get; set; } = PaintFlags.AntiAlias;

        public bool SingleLine { get; private set; }

        public int Lines { get; private set; } = -1;

        public void SetSingleLine(bool singleLine)
        {
            SingleLine = singleLine;
            if (singleLine)
            {
                Lines = 1;
            }
        }

        public void SetLines(int lines)
        {
            Lines = lines;
        }
    }

    public class EditText : TextView
    {
        public EditText(Context context)
            : base(context)
        {
        }
    }

    public class ListView : ViewGroup
    {
        public ListView(Context context)
            : base(context)
        {
        }

        /// <summary>The row shown at the top and its distance from the top edge.</summary>
        public int FirstVisiblePosition { get; private set; }
        public int FirstVisibleOffset { get; private set; }

        public void SetSelectionFromTop(int position, int y)
        {
            FirstVisiblePosition = position;
            FirstVisibleOffset = y;
        }
    }
}
