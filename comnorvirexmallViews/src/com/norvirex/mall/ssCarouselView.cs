/*
 * Swipeable carousel that shows the pages added through AddView one at a time, with one indicator
 * dot per page and optional left and right arrows. Two ContentViews take turns as the visible
 * centre and the spare. Each move fills the spare with the target page, places it just off-screen,
 * then slides both views for 250 ms so they trade places. A horizontal pan of at least 40 units,
 * or a tap on an arrow, calls Carousel_Left or Carousel_Right. Those methods update CarouselIndex,
 * which moves the highlighted dot.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;

namespace com.norvirex.mall
{
    public class ssCarouselView : ContentView
    {
        #region 样式
        bool _ShowArrow = true; //显示导航箭头
        /// <summary>
        /// 显示导航箭头
        /// </summary>
        public bool ShowArrow
        {
            get { return _ShowArrow; }
            // The setter shows or hides both arrow images together.
            set
            {
                _ShowArrow = value;
                img_Left.IsVisible = value;
                img_Right.IsVisible = value;
            }
        }
        #endregion

        #region 参数
        #region 轮播相关
        /// <summary>
        /// 决定中间视图位于V1或V2
        /// </summary>
        private bool vBool = true;
        /// <summary>
        /// 动态V1视图
        /// </summary>
        private ContentView v1
        {
            // v1 is the view currently at the centre and v2 is the spare. Flipping vBool swaps the
            // roles of cv_Center and cv_Hide without removing either from the layout.
            get
            {
                if (vBool) { return cv_Center; }
                else { return cv_Hide; }
            }
        }
        /// <summary>
        /// 动态V2视图
        /// </summary>
        private ContentView v2
        {
            get
            {
                if (vBool) { return cv_Hide; }
                else { return cv_Center; }
            }
        }
        int _CarouselIndex;
        /// <summary>
        /// 当前显示在话框中央的view序列
        /// </summary>
        private int CarouselIndex
        {
            get { return _CarouselIndex; }
            // The setter highlights the dot at the new index and resets every other dot. The casts
            // hold because AddView adds only Images to sl_PointList. An index with no matching dot
            // skips the dot update.
            set
            {
                _CarouselIndex = value;
                if (sl_PointList.Children.Count > value && sl_PointList.Children[value] is Image)
                {
                    ((Image)sl_PointList.Children[value]).Source = "ctrl_CarouselView_Foc.png";

                    for (int a = 0; a < sl_PointList.Children.Count; a++)
                    {
                        if (a != value)
                            ((Image)sl_PointList.Children[a]).Source = "ctrl_CarouselView.png";
                    }
                }
            }
        }
        /// <summary>
        /// 是否循环轮播
        /// </summary>
        bool _CarouselLoop = true;
        /// <summary>
        /// 是否循环轮播
        /// </summary>
        public bool CarouselLoop { get { return _CarouselLoop; } set { _CarouselLoop = value; } }
        #endregion

        #region 视图相关
        /// <summary>
        /// Pages in the order they were added; ViewList[n] belongs to dot n in sl_PointList.
        /// </summary>
        List<ContentView> ViewList = new List<ContentView>();
        double _Spacing;
        /// <summary>
        /// 视图间距
        /// </summary>
        public double Spacing { get { return _Spacing; } set { _Spacing = value; } }
        bool _AutoPlay;
        /// <summary>
        /// 自动播放
        /// </summary>
        public bool AutoPlay { get { return _AutoPlay; } set { _AutoPlay = value; } }
        #endregion
        #endregion

        #region 手势
        /// <summary>
        /// This single pan recognizer is attached to cv_Center and to every page that AddView adds.
        /// The single tap recognizer is shared by both arrows, and Tgp_Tapped tells the arrows
        /// apart by sender.
        /// </summary>
        PanGestureRecognizer panGesture = new PanGestureRecognizer();
        TapGestureRecognizer tgp = new TapGestureRecognizer();
        #endregion

        #region 静态模块
        RelativeLayout rl_Root = new RelativeLayout { HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.FillAndExpand };
        ContentView cv_Center = new ContentView();
        ContentView cv_Hide = new ContentView();
        StackLayout sl_PointList = new StackLayout { BackgroundColor = Color.Transparent, Orientation = StackOrientation.Horizontal };
        Image img_Left = new Image { Source = "ctrl_Left_Gray.png", Opacity=0.5 };
        Image img_Right = new Image { Source = "ctrl_Right_Gray.png", Opacity = 0.5 };
        #endregion

        #region 构造函数
        public ssCarouselView()
        {
            #region 显示项目
            // At rest, cv_Hide sits to the right of cv_Center, one width plus Spacing away, at the
            // same size. The dots and arrows are added last so they draw over both views.
            this.rl_Root.Children.Add(this.cv_Hide, Constraint.RelativeToView(this.cv_Center, (Parent, sibling) => { return sibling.X + sibling.Width + this.Spacing; }), Constraint.RelativeToView(this.cv_Center, (parent, sibling) => { return sibling.Y; }), Constraint.RelativeToParent(p => p.Width),Constraint.RelativeToParent(p => p.Height));
            this.rl_Root.Children.Add(this.cv_Center, Constraint.Constant(0), Constraint.Constant(0), Constraint.RelativeToParent(p => p.Width), Constraint.RelativeToParent(p => p.Height));
            // The dot strip spans the middle 70% of the width in a 20-unit band at the bottom. For
            // example, a width of 400 gives x 60 and width 280.
            this.rl_Root.Children.Add(this.sl_PointList, Constraint.RelativeToParent(p => p.Width * 0.15), Constraint.RelativeToParent(p => p.Height - 20), Constraint.RelativeToParent(p => p.Width * 0.7), Constraint.Constant(20));
            this.rl_Root.Children.Add(this.img_Left, Constraint.Constant(10), Constraint.RelativeToParent(p => { return p.Height / 2 - this.img_Left.Height / 2; }), Constraint.Constant(40), Constraint.Constant(40));
            // The arrows are 40 by 40, inset 10 from each side and centred vertically. For
            // example, a width of 400 puts the right arrow at x 350.
            this.rl_Root.Children.Add(this.img_Right, Constraint.RelativeToParent(p => { return p.Width - 40 - 10; }), Constraint.RelativeToParent(p => (p.Height / 2) - 20), Constraint.Constant(40), Constraint.Constant(40));
            Content = rl_Root;
            #endregion
            #region 手势绑定
            panGesture.TouchPoints = 1;
            panGesture.PanUpdated += PanGesture_PanUpdated;
            tgp.Tapped += Tgp_Tapped;
            this.cv_Center.GestureRecognizers.Add(panGesture);
            this.img_Left.GestureRecognizers.Add(tgp);
            this.img_Right.GestureRecognizers.Add(tgp);
            #endregion
        }

        private void Tgp_Tapped(object sender, EventArgs e)
        {
            if (sender.Equals(this.img_Left))
            {
                Carousel_Left();
            }
            else if(sender.Equals(this.img_Right))
            {
                Carousel_Right();
            }
        }

        double NewX;
        private void PanGesture_PanUpdated(object sender, PanUpdatedEventArgs e)
        {
            switch (e.StatusType)
            {
                case GestureStatus.Running:
                    // Only the latest TotalX is kept; it is judged when the gesture completes.
                    NewX = e.TotalX;
                    break;
                case GestureStatus.Completed:
                    // Drags shorter than 40 units either way are ignored. For example, a TotalX of
                    // 60 calls Carousel_Right, and a TotalX of −60 calls Carousel_Left.
                    if (Math.Abs(NewX) < 40)
                    {
                        return;
                    }
                    if (NewX > 0)
                    {
                        Carousel_Right();
                    }
                    else
                    {
                        Carousel_Left();
                    }
                    break;
            }
        }
        #endregion

        #region 轮播函数
        /// <summary>
        /// Advances to the next page. With 3 pages and index 2, looping gives index 0; without
        /// looping, nothing happens. With zero or one page the method returns at once.
        /// </summary>
        public void Carousel_Left()
        {
            if (ViewList.Count <= 1) { return; }

            int NewIndex = CarouselIndex + 1;
            if (NewIndex >= ViewList.Count) { if (CarouselLoop) { NewIndex = 0; } else { return; } }
            CarouselIndex = NewIndex;
            // This local NewX hides the pan field; it is the x the outgoing view slides to, one
            // width to the left.
            double NewX = -1 * cv_Center.Width;
            v2.Content = ViewList[NewIndex];
            // The spare view is first snapped one width to the right without animation, so the
            // slide always starts from that side wherever the spare was left by an earlier move.
            v2.Layout(new Rectangle(cv_Center.Width, cv_Center.Y, cv_Center.Width, cv_Center.Height));
            v2.LayoutTo(new Rectangle(0, cv_Center.Y, cv_Center.Width, cv_Center.Height), 250);
            // Flips which ContentView is v1 at once, before the 250 ms slide, so the incoming view
            // becomes the centre one for the next move.
            ContentView vOld = v1;
            vBool = !vBool;
            vOld.LayoutTo(new Rectangle(NewX, cv_Center.Y, cv_Center.Width, cv_Center.Height), 250);
        }

        /// <summary>
        /// Mirror of Carousel_Left. It steps back one page, wrapping from index 0 to the last page
        /// when looping. The incoming view enters from the left and the outgoing view leaves to the
        /// right.
        /// </summary>
        public void Carousel_Right()
        {
            if (ViewList.Count <= 1) { return; }

            int NewIndex = CarouselIndex - 1;
            if (NewIndex < 0) { if (CarouselLoop) { NewIndex = ViewList.Count - 1; } else { return; } }
            CarouselIndex = NewIndex;
            double NewX = cv_Center.Width;
            v2.Content = ViewList[NewIndex];
            // Snaps the spare view one width to the left before it slides to 0.
            v2.Layout(new Rectangle((-1 * cv_Center.Width), cv_Center.Y, cv_Center.Width, cv_Center.Height));
            v2.LayoutTo(new Rectangle(0, cv_Center.Y, cv_Center.Width, cv_Center.Height), 250);
            ContentView vOld = v1;
            vBool = !vBool;
            vOld.LayoutTo(new Rectangle(NewX, cv_Center.Y, cv_Center.Width, cv_Center.Height), 250);
        }
        #endregion

        /// <summary>
        /// 添加轮播试图
        /// </summary>
        public void AddView(ContentView view)
        {
            // The first page added goes straight into cv_Center. Every page gets a dot and the
            // shared pan recognizer, so swipes over its own content also move the carousel.
            ViewList.Add(view);
            if (ViewList.Count == 1) { this.cv_Center.Content = view; }

            // Each dot is a 4-unit-wide image spread evenly across the horizontal strip.
            Image img = new Image { WidthRequest = 4, VerticalOptions = LayoutOptions.FillAndExpand, HorizontalOptions = LayoutOptions.CenterAndExpand, Source = "ctrl_CarouselView.png", Opacity = 0.7 };
            this.sl_PointList.Children.Add(img);
            view.GestureRecognizers.Add(panGesture);
        }
    }
}
