/*
 * Icon button built on a RelativeLayout, holding an icon, a label, a small "has new" badge and an
 * optional underline. The constructor only creates these children. Setting TextDock places the
 * icon, label and badge. Setting LineSize places the underline. Position constraints read
 * TextDock, IcoSize and HasNewSize when the layout evaluates them, but the badge and line sizes
 * are fixed at the moment they are added.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;

namespace com.norvirex.mall
{
    public class ssImageButton : ContentView
    {
        #region 环境配置
        /// <summary>
        /// Right puts the label beside the icon; Footer puts it below.
        /// </summary>
        public enum TextDockEnum
        {
            Right,
            Footer
        }
        /// <summary>
        /// No child is added to rl_Root here, so nothing appears until TextDock or LineSize is
        /// assigned.
        /// </summary>
        public ssImageButton()
        {
            this.rl_Root = new RelativeLayout { HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.FillAndExpand, Padding = new Thickness(0, 0, 0, 0), BackgroundColor = Color.Transparent };
            this.img_Ico = new Image { Aspect = Aspect.AspectFit };
            this.lbl_Text = new Label { HorizontalTextAlignment = TextAlignment.Center, VerticalTextAlignment = TextAlignment.Center };
            this.img_HasNew = new Image { Aspect = Aspect.AspectFit, Source = "ctrl_HasNew.png", IsVisible = false };
            this.box_Line = new BoxView { IsVisible = false };
            this.Content = rl_Root;
        }
        #endregion

        #region 参数
        TextDockEnum _TextDock = ssImageButton.TextDockEnum.Right;
        /// <summary>
        /// 图片按钮显示状态
        /// </summary>
        public TextDockEnum TextDock
        {
            get { return _TextDock; }
            // Re-adds the icon, the label and then the badge, in that order, so the badge draws on
            // top. The underline is placed only by LineSize.
            set
            {
                _TextDock = value;
                ShowChildren_Ico();
                ShowChildren_Text();
                ShowChildren_HasNew();
            }
        }

        /// <summary>
        /// 图片按钮图标
        /// </summary>
        public ImageSource Ico
        {
            get { return this.img_Ico.Source; }
            set { this.img_Ico.Source = value; }
        }
        /// <summary>
        /// The icon and label constraints read this value each time they are evaluated, so it is
        /// not captured when TextDock is set.
        /// </summary>
        double _IcoSize = 20;
        /// <summary>
        /// 图片大小
        /// </summary>
        public double IcoSize
        {
            get { return _IcoSize; }
            set { _IcoSize = value; }
        }

        /// <summary>
        /// 图片按钮文本
        /// </summary>
        public string Text
        {
            get { return this.lbl_Text.Text; }
            set { this.lbl_Text.Text = value; }
        }
        /// <summary>
        /// 图片按钮文本大小
        /// </summary>
        public double TextSize
        {
            get { return this.lbl_Text.FontSize; }
            set { this.lbl_Text.FontSize = value; }
        }
        /// <summary>
        /// 图片按钮文本颜色
        /// </summary>
        public Color TextColor
        {
            get { return this.lbl_Text.TextColor; }
            set { this.lbl_Text.TextColor = value; }
        }

        bool _HasNew = false;
        /// <summary>
        /// 是否显示有新提示
        /// </summary>
        public bool HasNew
        {
            get { return _HasNew; }
            // Only toggles visibility; where the badge sits is set by ShowChildren_HasNew.
            set { _HasNew = value; img_HasNew.IsVisible = value; }
        }

        /// <summary>
        /// The badge's width and height take this value when TextDock is set, so it must be
        /// assigned before TextDock for its size to apply.
        /// </summary>
        double _HasNewSize = 10;
        /// <summary>
        /// 有新图片大小
        /// </summary>
        public double HasNewSize
        {
            get { return _HasNewSize; }
            set { _HasNewSize = value; }
        }

        /// <summary>
        /// 按钮下划线大小
        /// </summary>
        public double LineSize
        {
            get { return this.box_Line.HeightRequest; }
            // The line is re-added here because its height is fixed as a constant when it is
            // added.
            set { this.box_Line.HeightRequest = value; ShowChildren_Line(); }
        }

        /// <summary>
        /// 按钮下划线颜色
        /// </summary>
        public Color LineColor
        {
            get { return this.box_Line.BackgroundColor; }
            set { this.box_Line.BackgroundColor = value; }
        }

        /// <summary>
        /// 按钮下划线是否显示
        /// </summary>
        public bool LineVisible
        {
            // The box starts hidden, so the line shows only once LineSize has added it and this is
            // set to true.
            get { return this.box_Line.IsVisible; }
            set { this.box_Line.IsVisible = value; }
        }
        #endregion

        #region 静态模块
        RelativeLayout rl_Root;
        Image img_Ico;
        Label lbl_Text;
        Image img_HasNew;
        BoxView box_Line;
        #endregion

        #region 上下文更新函数
        private void ShowChildren_Ico()
        {
            // Removing before adding lets repeated calls replace the old constraints without
            // leaving duplicate children.
            if (this.rl_Root.Children.Contains(this.img_Ico))
            {
                this.rl_Root.Children.Remove(this.img_Ico);
            }

            // With Footer, the icon fills the full width and is IcoSize tall; with Right, it is
            // IcoSize wide and fills the full height.
            this.rl_Root.Children.Add(this.img_Ico
                , Constraint.Constant(0)
                , Constraint.Constant(0)
                , Constraint.RelativeToParent(parent => { return this.TextDock == TextDockEnum.Footer ? parent.Width : this.IcoSize; })
                , Constraint.RelativeToParent(parent => { return this.TextDock == TextDockEnum.Right ? parent.Height : this.IcoSize; }));
        }

        private void ShowChildren_Text()
        {
            if (this.rl_Root.Children.Contains(this.lbl_Text))
            {
                this.rl_Root.Children.Remove(this.lbl_Text);
            }

            // With Right, the label starts at x = IcoSize and its width is clamped at zero. For
            // example, a width of 100 and an IcoSize of 20 give width 80, and a width of 15 gives
            // 0. With Footer, the label starts at y = IcoSize and its height is clamped the same
            // way.
            this.rl_Root.Children.Add(this.lbl_Text
                , Constraint.RelativeToParent(parent => { return this.TextDock == TextDockEnum.Right ? this.IcoSize : 0; })
                , Constraint.RelativeToParent(parent => { return this.TextDock == TextDockEnum.Right ? 0 : this.IcoSize; })
                , Constraint.RelativeToParent(parent => { return this.TextDock == TextDockEnum.Right ? parent.Width - this.IcoSize > 0 ? parent.Width - this.IcoSize : 0 : parent.Width; })
                , Constraint.RelativeToParent(parent => { return this.TextDock == TextDockEnum.Right ? parent.Height : parent.Height - this.IcoSize > 0 ? parent.Height - this.IcoSize : 0; }));
        }

        private void ShowChildren_HasNew()
        {
            if (this.rl_Root.Children.Contains(this.img_HasNew))
            {
                this.rl_Root.Children.Remove(this.img_HasNew);
            }

            // The badge's bottom-right corner sits at 80% of the width and 30% of the height. For
            // example, a 100 by 50 button with size 10 puts the badge at (70, 5), ending at (80,
            // 15).
            this.rl_Root.Children.Add(this.img_HasNew
                , Constraint.RelativeToParent(parent => { return 0.8 * parent.Width - this.HasNewSize; })
                , Constraint.RelativeToParent(parent => { return (0.3 * parent.Height) - this.HasNewSize; })
                , Constraint.Constant(this.HasNewSize)
                , Constraint.Constant(this.HasNewSize));
        }

        private void ShowChildren_Line()
        {
            if (this.rl_Root.Children.Contains(this.box_Line))
            {
                this.rl_Root.Children.Remove(this.box_Line);
            }

            // The line spans the full width along the bottom edge, starting LineSize above the
            // bottom.
            this.rl_Root.Children.Add(this.box_Line
                , Constraint.Constant(0)
                , Constraint.RelativeToParent(parent => { return parent.Height - this.LineSize; })
                , Constraint.RelativeToParent(parent => { return parent.Width; })
                , Constraint.Constant(this.LineSize));
        }
        #endregion
    }
}
