/*
 * A gray activity indicator centred in its space and always running, so showing or hiding this
 * view is all a page needs to do.
 */
using Xamarin.Forms;

namespace com.norvirex.mall.ViewModels
{
    /// <summary>
    /// 加载中：一个转动的指示器，随 IsVisible 显示或隐藏
    /// </summary>
    public class LoadingViews : ContentView
    {
        public LoadingViews()
        {
            Content = new ActivityIndicator
            {
                IsRunning = true,
                Color = Color.Gray,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
        }
    }
}
