// Stand-in for the Android host: the Android.Runtime members the Droid code uses.
using System;

namespace Android.Runtime
{
    /// <summary>Marks an int parameter that Java declares as an enum.</summary>
    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue)]
    public sealed class GeneratedEnumAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Interface | AttributeTargets.Method | AttributeTargets.Field | AttributeTargets.Property | AttributeTargets.Constructor)]
    public sealed class RegisterAttribute : Attribute
    {
        public RegisterAttribute(string name)
        {
            Name = name;
        }

        public string Name { get; }
    }

    /// <summary>
    /// Resource ids. On a device the build tools number the app's resources; here the ids are those of the
    /// app's Resource class, and <see cref="Android.Content.Res.Resources"/> finds each file by the field's name.
    /// </summary>
    public static class ResourceIdManager
    {
        public static void UpdateIdValues()
        {
        }
    }
}
