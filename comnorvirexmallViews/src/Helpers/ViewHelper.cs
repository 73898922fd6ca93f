/*
 * Central navigation through AppNavigationPage, which has to be assigned before any open, close or
 * remove call. Each operation runs on the main thread, either at once or posted there. Footer
 * pages are created on first access and then reused, so one instance keeps its state between
 * visits. OpenPage moves a page already in the stack to the top rather than pushing it a second
 * time.
 */
using System.Linq;
using com.norvirex.mall.Views;
using com.norvirex.mall.Views.Category;
using com.norvirex.mall.Views.PersonalCenter;
using com.norvirex.mall.Views.ShoppingCart;
using Xamarin.Forms;

namespace com.norvirex.mall.Helpers
{
    /// <summary>
    /// The app's one navigation stack and the pages the footer keeps (login, personal centre, cart,
    /// category, agent list): each is made once and opened again from there.
    /// </summary>
    public static class ViewHelper
    {
        public static NavigationPage AppNavigationPage;
        /// <summary>
        /// 首页
        /// </summary>
        public static Views.MainView.MainView mainview;

        static LoginPage loginPage;
        static PersonalPage centerPage;
        static CartPage cartPage;
        static CategoryPage catePage;
        static AgentListPage agentListPage;

        public static LoginPage LoginPage
        {
            // Created on first access and the same instance afterwards; AgentListPage below is
            // created with PageSource "GPS".
            get { return loginPage ?? (loginPage = new LoginPage()); }
        }

        public static PersonalPage CenterPage
        {
            get { return centerPage ?? (centerPage = new PersonalPage()); }
        }

        public static CartPage CartPage
        {
            get { return cartPage ?? (cartPage = new CartPage()); }
        }

        public static CategoryPage CatePage
        {
            get { return catePage ?? (catePage = new CategoryPage()); }
        }

        public static AgentListPage AgentListPage
        {
            get { return agentListPage ?? (agentListPage = new AgentListPage { PageSource = "GPS" }); }
        }

        /// <summary>
        /// 打开页面：IsCreateCurrentThreadNavigation 为 true 时在当前（主）线程直接打开，否则交给主线程；
        /// 已在栈中的页面先移出，再放到最前
        /// </summary>
        public static void OpenPage(Page page, bool IsCreateCurrentThreadNavigation = true, bool animated = true)
        {
            System.Action open = () =>
            {
                var navigation = AppNavigationPage.Navigation;
                // A page already on top is left as it is. One lower in the stack is removed and
                // pushed again, so it comes to the top without appearing twice.
                if (navigation.NavigationStack.Contains(page))
                {
                    if (navigation.NavigationStack.Last() == page)
                    {
                        return;
                    }
                    navigation.RemovePage(page);
                }
                // PushAsync is not awaited, so OpenPage returns before the page is shown.
                navigation.PushAsync(page, animated);
            };
            // Passing false, or calling from another thread, posts the push so that it runs after
            // the main thread's current work, even when the call is already on the main thread.
            if (IsCreateCurrentThreadNavigation && !Device.IsInvokeRequired)
            {
                open();
            }
            else
            {
                Device.BeginInvokeOnMainThread(open);
            }
        }

        /// <summary>
        /// 关闭最前的页面
        /// </summary>
        public static void ClosePage()
        {
            OnMainThread(() =>
            {
                // The root page is never popped, so ClosePage with only the root open does
                // nothing.
                if (AppNavigationPage.Navigation.NavigationStack.Count > 1)
                {
                    AppNavigationPage.Navigation.PopAsync();
                }
            });
        }

        /// <summary>
        /// 从栈中移出页面：在主线程当前的工作之后进行，所以紧接着的 ClosePage 先关闭最前的页面
        /// </summary>
        public static void RemovePage(Page page)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                var navigation = AppNavigationPage.Navigation;
                // A null page, a page not in the stack and the root page are all ignored.
                if (page == null || !navigation.NavigationStack.Contains(page) || navigation.NavigationStack.First() == page)
                {
                    return;
                }
                if (navigation.NavigationStack.Last() == page)
                {
                    // A page on top is popped without animation instead of being removed in place.
                    navigation.PopAsync(false);
                }
                else
                {
                    navigation.RemovePage(page);
                }
            });
        }

        static void OnMainThread(System.Action action)
        {
            if (Device.IsInvokeRequired)
            {
                Device.BeginInvokeOnMainThread(action);
            }
            else
            {
                action();
            }
        }
    }
}
