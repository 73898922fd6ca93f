// Stand-in for the Android part of the AsNum.XFControls package (not served by any registry here): only the members the app calls.
namespace AsNum.XFControls.Droid
{
    /// <summary>
    /// On a device, calling this keeps the linker from stripping the package's Android renderers. The headless
    /// host draws nothing, so the package has no renderers here and there is nothing to hold.
    /// </summary>
    public static class AsNumAssemblyHelper
    {
        public static void HoldAssembly()
        {
        }
    }
}
