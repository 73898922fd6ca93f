// Stand-in for the Android host: the app's resources and assets, read from its Resources/ and Assets/ folders.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Android.Headless;
using Android.Util;

namespace Android.Content.Res
{
    public class Resources : Java.Lang.Object
    {
        internal static readonly Resources App = new Resources();

        public class NotFoundException : Java.Lang.RuntimeException
        {
            public NotFoundException(string message)
                : base(message)
            {
            }
        }

        /// <summary>A phone screen of 1080 x 1920 pixels at 3 pixels a dp.</summary>
        public DisplayMetrics DisplayMetrics { get; } = new DisplayMetrics
        {
            WidthPixels = 1080,
            HeightPixels = 1920,
            Density = 3f,
            ScaledDensity = 3f,
            DensityDpi = 480
        };

        /// <summary>
        /// The file of a resource id: the id is a constant of the app's Resource class (Resource.Drawable.icon),
        /// and its file is Resources/&lt;kind&gt;/&lt;name&gt;.* beside the app.
        /// </summary>
        public string GetResourcePath(int id)
        {
            // The app's own Resource class first: other assemblies may have one of the same name.
            var app = HeadlessHost.LauncherActivity?.Assembly;
            var assemblies = AppDomain.CurrentDomain.GetAssemblies().OrderBy(a => a == app ? 0 : 1);
            foreach (var assembly in assemblies)
            {
                if (assembly.IsDynamic)
                {
                    continue;
                }
                Type[] types;
                try
                {
                    types = assembly.GetTypes();
                }
                catch (ReflectionTypeLoadException e)
                {
                    types = e.Types.Where(t => t != null).ToArray();
                }
                foreach (var resource in types.Where(t => t.Name == "Resource" && !t.IsNested))
                {
                    foreach (var kind in resource.GetNestedTypes())
                    {
                        foreach (var field in kind.GetFields(BindingFlags.Public | BindingFlags.Static))
                        {
                            if (field.FieldType == typeof(int) && (int)field.GetValue(null) == id)
                            {
                                var folder = Path.Combine(HeadlessHost.AppDirectory, "Resources", kind.Name.ToLowerInvariant());
                                if (Directory.Exists(folder))
                                {
                                    var file = Directory.GetFiles(folder, field.Name + ".*").FirstOrDefault();
                                    if (file != null)
                                    {
                                        return file;
                                    }
                                }
                                throw new NotFoundException("Resource ID #0x" + id.ToString("x") + " (" + kind.Name.ToLowerInvariant() + "/" + field.Name + ") has no file");
                            }
                        }
                    }
                }
            }
            throw new NotFoundException("Resource ID #0x" + id.ToString("x"));
        }

        public Stream OpenRawResource(int id)
        {
            return File.OpenRead(GetResourcePath(id));
        }
    }

    /// <summary>The app's assets: files under Assets/ beside the app.</summary>
    public class AssetManager : Java.Lang.Object
    {
        internal static readonly AssetManager App = new AssetManager();

        public string GetPath(string fileName)
        {
            return Path.Combine(HeadlessHost.AppDirectory, "Assets", fileName);
        }

        public Stream Open(string fileName)
        {
            var path = GetPath(fileName);
            if (!File.Exists(path))
            {
                throw new Java.IO.FileNotFoundException(fileName);
            }
            return File.OpenRead(path);
        }
    }
}
