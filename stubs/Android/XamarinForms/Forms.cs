// Stand-in for Xamarin.Forms.Platform.Android: Forms.Init and the ExportRenderer attribute.
using System;
using Android.Content;
using Android.OS;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Platform.Android;

namespace Xamarin.Forms
{
    /// <summary>Starts Xamarin.Forms on the (headless) Android host.</summary>
    public static class Forms
    {
        static bool dialogsSubscribed;

        [Obsolete("Context is obsolete as of version 2.5. Please use a local context instead.")]
        public static Context Context { get; private set; }

        public static bool IsInitialized { get; private set; }

        /// <summary>
        /// As on a device: the activity becomes Forms.Context, Device.PlatformServices the host's services
        /// (main-thread queue, timers, named sizes), the renderers and [assembly: Dependency] classes of the
        /// loaded assemblies are registered, and the system resources provider is in DependencyService.
        /// </summary>
        public static void Init(Context activity, Bundle bundle)
        {
            Context = activity;
            Device.PlatformServices = new HeadlessPlatformServices();
            Device.Info = new HeadlessDeviceInfo(activity.Resources.DisplayMetrics);
            Device.SetIdiom(TargetIdiom.Phone);
            DependencyService.Register<ISystemResourcesProvider, HeadlessSystemResourcesProvider>();
            Registrar.RegisterAll(new[] { typeof(ExportRendererAttribute) });
            if (!dialogsSubscribed)
            {
                dialogsSubscribed = true;
                HeadlessDialogs.Subscribe();
            }
            IsInitialized = true;
        }
    }

    /// <summary>Registers a renderer class for an element type.</summary>
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class ExportRendererAttribute : HandlerAttribute
    {
        public ExportRendererAttribute(Type handler, Type target)
            : base(handler, target)
        {
        }

        public ExportRendererAttribute(Type handler, Type target, Type[] supportedVisuals)
            : base(handler, target, supportedVisuals)
        {
        }
    }
}
