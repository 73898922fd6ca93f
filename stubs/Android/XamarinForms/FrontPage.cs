// Stand-in for Xamarin.Forms.Platform.Android: which page is in front, and its Appearing / Disappearing.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Xamarin.Forms.Platform.Android
{
    /// <summary>
    /// On a device the renderers send Appearing when a page comes on screen and Disappearing when it leaves.
    /// Headless, after each main-thread message the visible chain of pages is worked out (the top modal page,
    /// else the main page, then each container's current page) and the pages that joined or left it are told.
    /// </summary>
    public static class FrontPage
    {
        static List<Page> visible = new List<Page>();

        /// <summary>The page in front (the innermost visible page), or null.</summary>
        public static Page Current
        {
            get { return visible.LastOrDefault(); }
        }

        /// <summary>Raised with the new front page each time it changes.</summary>
        public static event Action<Page> Changed;

        internal static void Reset()
        {
            visible = new List<Page>();
        }

        static List<Page> VisibleChain()
        {
            var chain = new List<Page>();
            var app = Application.Current;
            var page = app?.MainPage;
            if (page == null)
            {
                return chain;
            }
            var modals = page.Navigation.ModalStack;
            if (modals.Count > 0)
            {
                page = modals[modals.Count - 1];
            }
            while (page != null && !chain.Contains(page))
            {
                chain.Add(page);
                switch (page)
                {
                    case NavigationPage navigation:
                        page = navigation.CurrentPage;
                        break;
                    case MasterDetailPage masterDetail:
                        if (masterDetail.IsPresented && masterDetail.Master != null)
                        {
                            chain.Add(masterDetail.Master);
                        }
                        page = masterDetail.Detail;
                        break;
                    case FlyoutPage flyout:
                        if (flyout.IsPresented && flyout.Flyout != null)
                        {
                            chain.Add(flyout.Flyout);
                        }
                        page = flyout.Detail;
                        break;
                    case IPageContainer<Page> container:
                        page = container.CurrentPage;
                        break;
                    default:
                        page = null;
                        break;
                }
            }
            return chain;
        }

        /// <summary>
        /// As the platform does once a page is on screen: the root page is laid out to the whole screen (in dp),
        /// which lays out the pages and views inside it; a visible page not yet laid out gets the screen too.
        /// </summary>
        static void LayOut(List<Page> chain)
        {
            if (chain.Count == 0)
            {
                return;
            }
            var screen = Device.Info != null ? Device.Info.ScaledScreenSize : new Size(360, 640);
            var bounds = new Rectangle(0, 0, screen.Width, screen.Height);
            chain[0].Layout(bounds);
            foreach (var page in chain.Skip(1))
            {
                if (page.Width <= 0 || page.Height <= 0)
                {
                    page.Layout(bounds);
                }
            }
        }

        /// <summary>Works the visible chain out again and sends Disappearing / Appearing where it changed.</summary>
        public static void Update()
        {
            if (Application.Current == null)
            {
                return;
            }
            var before = visible;
            var now = VisibleChain();
            if (before.SequenceEqual(now))
            {
                return;
            }
            visible = now;
            foreach (var page in before.Where(p => !now.Contains(p)).Reverse())
            {
                page.SendDisappearing();
            }
            foreach (var page in now.Where(p => !before.Contains(p)))
            {
                // A page on screen has its renderer: the platform is enabled for it (its pending alerts go out).
                page.IsPlatformEnabled = true;
                page.SendAppearing();
            }
            LayOut(now);
            if (before.LastOrDefault() != now.LastOrDefault() && now.Count > 0)
            {
                Changed?.Invoke(now.Last());
            }
        }
    }
}
