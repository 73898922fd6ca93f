// Stand-in for the Android support library: the members the Droid code uses.
using Android.Content;
using Android.Content.PM;

namespace Android.Support.V4.Content
{
    public static class ContextCompat
    {
        public static Permission CheckSelfPermission(Context context, string permission)
        {
            return (Permission)context.CheckSelfPermission(permission);
        }
    }
}
