// Stand-in for the Plugin.Settings package (not served by any registry here): only the members the app uses.
using System;
using Plugin.Settings.Abstractions;

namespace Plugin.Settings
{
    /// <summary>
    /// Entry point of the plugin: CrossSettings.Current is the app's one settings store.
    /// </summary>
    public static class CrossSettings
    {
        static readonly Lazy<ISettings> implementation = new Lazy<ISettings>(() => new MemorySettings());

        public static ISettings Current
        {
            get { return implementation.Value; }
        }
    }
}
