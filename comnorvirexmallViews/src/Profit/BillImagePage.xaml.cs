/*
 * Shows a member's bill and poster images, lets the user preview, save and share them, and shows
 * group QR codes. On first appearance it fires several background GET requests. Their handlers
 * store image URLs and a voucher code in fields, or set them on controls, always on the main
 * thread. Tap handlers then put a stored URL into the preview overlay and into Saveimage, which
 * the save button writes out. One shared gesture recognizer drives closing, opening the share
 * panel and sharing to WeChat or QQ, with a flag that blocks overlapping taps.
 */
using System;
using Newtonsoft.Json.Linq;
using com.norvirex.mall.Helpers;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using com.norvirex.mall.Services;

namespace com.norvirex.mall.Views.Profit
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class BillImagePage : ContentPage
	{
		/// <summary>
		/// Toast service used to report failed requests and the disabled QQ share.
		/// </summary>
		iHUD ihud = DependencyService.Get<iHUD>();
		/// <summary>
		/// URL of the type=1 bill image, filled by LoadImage and shown by
		/// TapGestureRecognizer_Tapped; null until that response arrives.
		/// </summary>
		string myimgdata = null;
		/// <summary>
		/// URL of the type=0 bill image, filled by LoadImage1, which only runs after
		/// TapGestureRecognizer_Tapped_1.
		/// </summary>
		string imgdata = null;
        /// <summary>
        /// Image URL filled by loadHbData and previewed by TapGestureRecognizer_Tapped_3.
        /// </summary>
        string hbData = null;

        ISaveImage isaveimage = DependencyService.Get<ISaveImage>();

        /// <summary>
        /// URL of the image currently in the preview, which Button_Clicked passes to SaveNetImage;
        /// null until a preview tap or a completed LoadImage1 sets it.
        /// </summary>
        string Saveimage;

        iWX iwx = DependencyService.Get<iWX>();
        iQQ iqq = DependencyService.Get<iQQ>();
        /// <summary>
        /// Set to false on iOS in OnAppearing, after which both QQ share targets show a toast
        /// instead of sharing.
        /// </summary>
        private Boolean QQState = true;

        /// <summary>
        /// Share link carrying the member ID, built once when the page is created, so a later
        /// change of login is not reflected.
        /// </summary>
        string url = Common.wfxDomain + "vipCenter.aspx?CommendPeople=" + Models.LoginClass.Login_MemLoginID;
        /// <summary>
        /// A single recognizer serves every tappable view, so Tap_Tapped must tell the views apart
        /// by sender.
        /// </summary>
        TapGestureRecognizer tap = new TapGestureRecognizer();
        /// <summary>
        /// Voucher code inserted into every share text; it stays empty until loadPwd succeeds, so
        /// an early share sends empty brackets.
        /// </summary>
        string daijinmima = string.Empty;
        /// <summary>
        /// Limits the network loads in OnAppearing to the first appearance.
        /// </summary>
        bool Frist = true;
        /// <summary>
        /// Gate for Tap_Tapped, cleared while a tap is handled so taps during the awaited
        /// animations are ignored.
        /// </summary>
        bool isClick = true;

        public BillImagePage ()
		{
			InitializeComponent ();
            NavigationPage.SetHasNavigationBar(this, false);
            #region 点击事件
            tap.Tapped += Tap_Tapped;
            img_Close.GestureRecognizers.Add(tap);
            if (Common.IsIphoneX())
            {
                this.Padding = new Thickness(0, 35, 0, 15);
            }

            lbl_fengxian.GestureRecognizers.Add(tap);
            st_black.GestureRecognizers.Add(tap);
            Stack_HY .GestureRecognizers.Add(tap);
            Stack_KJ.GestureRecognizers.Add(tap);
            Stack_WXF.GestureRecognizers.Add(tap);
            Stack_WXQ.GestureRecognizers.Add(tap);
            img_Share_Close.GestureRecognizers.Add(tap);
            lbl_closeimage.GestureRecognizers.Add(tap);
            #endregion
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();


            // Later appearances, for example returning from ActivityPage, reuse the values already
            // fetched instead of requesting again.
            if (Frist)
            {
                LoadQR();
                LoadImage();
                loadPwd();
                loadHbData();
                // These sizes scale with screen width, and the label becomes the BindingContext so
                // the XAML can bind to them; at width 375, WidthRequest is 322.5 and TranslationY
                // is 174.75.
                Label labe = new Label();
                labe.HeightRequest = App.ScreenWidth * 0.916;
                labe.TranslationX = App.ScreenWidth *0.13;
                labe.MinimumHeightRequest = App.ScreenWidth * 0.86;
                labe.WidthRequest = App.ScreenWidth * 0.86;
                labe.TranslationY = App.ScreenWidth * 0.466;
                labe.RotationY = App.ScreenHeight * 0.8;
                labe.RotationX = App.ScreenWidth * 0.8;
                this.BindingContext = labe;

                // 添加是否为ios平台
                if (Device.RuntimePlatform.ToString() == "iOS")
                {
                    // QQState and the greyed label colours are set together, so the QQ targets
                    // look disabled and also refuse to share.
                    Device.BeginInvokeOnMainThread(() =>
                    {

                        QQState = false;
                        lbl_HY.TextColor = Color.FromHex("#9a999a"); //分享图标设置颜色
                        lbl_KJ.TextColor = Color.FromHex("#9a999a");
                    });
                }
                Frist = false;

            }
        }

        /// <summary>
        /// Stores only the URL and updates no control, so a preview opened before the response
        /// arrives shows the previous or null value. The Cancel handler is empty, so a cancelled
        /// request leaves hbData unchanged without notice.
        /// </summary>
        private void loadHbData()
        {
            string url1 = Common.appDomain + "GetHongBaoImgPath/?memloginid=" + Models.LoginClass.Login_MemLoginID;
            AsyncMsg msg = new AsyncMsg();
            msg.Completion += (jsonData, jsonEve) =>
            {
                // A null result means the response could not be parsed and is reported with a
                // toast.
                JObject jobj = NetHelper.LoadTryTwo(jsonData.ToString());
                if (jobj == null)
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        ihud.Show_Toast("对不起，数据获取失败");
                    });
                    return;
                }
                Device.BeginInvokeOnMainThread(() =>
                {
                    hbData = jobj["Data"].ToString();              
                });

            };
            msg.Cancel += (jsonError, errorMessage) =>
            {
            };
            NetHelper.GetStringByUrl(url1, msg);
        }
        /// <summary>
        /// The image source and the voucher code come from the same response and are applied
        /// together on the main thread.
        /// </summary>
        private void loadPwd()
        {
            string url1 = Common.appDomain + "GetDaiJinPwdImgPath/?Memloginid=" + Models.LoginClass.Login_MemLoginID;
            AsyncMsg msg = new AsyncMsg();
            msg.Completion += (jsonData, jsonEve) =>
            {
                // Any exception inside the handler, such as a missing key making ToString run on
                // null, is swallowed, so the image and the code keep their earlier values.
                try
                {
                    JObject jobj = NetHelper.LoadTryTwo(jsonData.ToString());
                    if (jobj == null)
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            ihud.Show_Toast("对不起，数据获取失败");
                        });
                        return;
                    }
                    string data = jobj["Data"].ToString();
                    string pwd = jobj["daijinpwd"].ToString().Trim();
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        img_vip4.Source = data;
                        daijinmima = pwd;
                    });
                }
                catch
                {

                }



            };
            msg.Cancel += (jsonError, jsonMessage) =>
            {
            };
            NetHelper.GetStringByUrl(url1, msg);
        }

        /// <summary>
        /// Requests the type=1 image but only stores its URL; nothing is displayed until
        /// TapGestureRecognizer_Tapped copies it into the preview.
        /// </summary>
        private void LoadImage()
        {
            string url1 = Common.appDomain + "GetBillImgPath/?memloginid="+Models.LoginClass.Login_MemLoginID+"&type=1";
            AsyncMsg msg = new AsyncMsg();
            msg.Completion += (JsonData, ee) =>
            {
                JObject jobj = NetHelper.LoadTryTwo(JsonData.ToString());
                if (jobj == null)
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {

                        ihud.Show_Toast("对不起，数据获取失败");
                    });
                    return;
                }
                Device.BeginInvokeOnMainThread(() =>
                {                    
                    myimgdata = jobj["Data"].ToString();
                  
                });


            };
            NetHelper.GetStringByUrl(url1, msg);
        }

        /// <summary>
        /// Requests the type=0 image and, unlike LoadImage, shows it at once and makes it the image
        /// to save.
        /// </summary>
        private void LoadImage1()
        {
            string url1 = Common.appDomain + "GetBillImgPath/?memloginid=" + Models.LoginClass.Login_MemLoginID + "&type=0";
            AsyncMsg msg = new AsyncMsg();
            msg.Completion += (JsonData, ee) =>
            {
                JObject jobj = NetHelper.LoadTryTwo(JsonData.ToString());
                if (jobj == null)
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {

                        ihud.Show_Toast("对不起，数据获取失败");
                    });
                    return;
                }
                Device.BeginInvokeOnMainThread(() =>
                { 
                 imgdata = jobj["Data"].ToString();
                 Saveimage = imgdata;
                     img_Fenxiang.Source = imgdata;
                 
                });


            };
            NetHelper.GetStringByUrl(url1, msg);
        }


        /// <summary>
        /// Each branch sets isClick back to true itself; a sender that matches no branch leaves it
        /// false, which blocks later taps.
        /// </summary>
        async void Tap_Tapped(object sender, EventArgs e)
        {
            if (!isClick)
            {
                return;
            }
            isClick = false;
            if (sender.Equals(img_Close))
            {
                ViewHelper.ClosePage();
                isClick = true;
            }
            else if (sender.Equals(lbl_closeimage))
            {
                st_top.IsVisible = false;
                Grid_NewVip.IsVisible = false;
                isClick = true;

            }
            else if (sender.Equals(lbl_fengxian))
            {
                // The panel first slides 200 down, then the backdrop appears and the panel slides
                // back up, so it enters from below.
                await st_fenxiang.TranslateTo(0, 200);
                st_black.IsVisible = true;

                await st_fenxiang.TranslateTo(0, 0);
                st_fenxiang.IsVisible = true;
                isClick = true;
            }
            else if (sender.Equals(st_black))
            {
                // Hides the backdrop first, then slides the panel down before hiding it, so the
                // exit animation stays visible.
                st_black.IsVisible = false;
                await st_fenxiang.TranslateTo(0, 200);
                st_fenxiang.IsVisible = false;
                isClick = true;
            }
            else if (sender.Equals(img_Share_Close))
            {
                st_black.IsVisible = false;
                await st_fenxiang.TranslateTo(0, 200);
                st_fenxiang.IsVisible = false;
                isClick = true;
            }
            else if (sender.Equals(Stack_WXF))
            {
                // The fourth argument picks the WeChat target: "Chat" here, "Friends" in the next
                // branch. The texts are the same.
                iwx.shareWebPage(url, "优品集vip会员", "我是优品集vip，价值3000元的代金码【" + daijinmima + "】分享给你，优品集-会员制电商创导者", "Chat", "https://wfx.mall.example/images/vip/VipCenter.png");
                isClick = true;
            }
            else if (sender.Equals(Stack_WXQ))
            {
                iwx.shareWebPage(url, "优品集vip会员", "我是优品集vip，价值3000元的代金码【" + daijinmima + "】分享给你，优品集-会员制电商创导者", "Friends", "https://wfx.mall.example/images/vip/VipCenter.png");
                isClick = true;
            }
            else if (sender.Equals(Stack_HY))
            {
                // On iOS, QQState is false, so the tap only shows a toast.
                if (!QQState)
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        ihud.Show_Toast("正在开通敬请期待");
                    });
                }
                else
                {
                    iqq.QQShare(url, "优品集vip会员", "我是优品集vip，价值3000元的代金码【" + daijinmima + "】分享给你，优品集-会员制电商创导者", "https://wfx.mall.example/images/vip/VipCenter.png", "hy");
                }
                isClick = true;
            }
            else if (sender.Equals(Stack_KJ))
            {
                // Same as the branch above, except that the QQ target argument is "kj".
                if (!QQState)
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        ihud.Show_Toast("正在开通敬请期待");
                    });
                }
                else
                {
                    iqq.QQShare(url, "优品集vip会员", "我是优品集vip，价值3000元的代金码【" + daijinmima + "】分享给你，优品集-会员制电商创导者", "https://wfx.mall.example/images/vip/VipCenter.png", "kj");
                }
                isClick = true;
            }
            else if (sender.Equals(img_vip4))
            {
                // Opens the share panel with the same animation as the lbl_fengxian branch.
                await st_fenxiang.TranslateTo(0, 200);
                st_black.IsVisible = true;

                await st_fenxiang.TranslateTo(0, 0);
                st_fenxiang.IsVisible = true;
                isClick = true;
            }
        }

        #region 加载二维码图片
        /// <summary>
        /// Unlike the other loaders, a failed parse returns silently without a toast. Each field is
        /// applied only when non-empty, so an empty value leaves the XAML default in place.
        /// </summary>
        private void LoadQR()
        {
            //加载VIP二维码
            string url = Common.appDomain + "QunImgPath/";
            AsyncMsg msg1 = new AsyncMsg();
            msg1.Completion += (JsonData, Jsonee) =>
            {
                JObject job = NetHelper.LoadTryTwo(JsonData.ToString());
                if (job == null)
                {
                    return;
                }

                if (!string.IsNullOrEmpty(job["WeiXinImg"].ToString()))
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        img_WX.Source = job["WeiXinImg"].ToString();
                    });
                }
                if (!string.IsNullOrEmpty(job["QQImg"].ToString()))
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        this.img_QQ.Source = job["QQImg"].ToString();
                    });
                }
                if (!string.IsNullOrEmpty(job["QQNum"].ToString()))
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        lbl_QQnum.Text = "QQ群:" + job["QQNum"].ToString();

                    });
                }



            };
            NetHelper.GetStringByUrl(url, msg1);
        }
        #endregion




        /// <summary>
        /// Previews the type=1 image from the stored URL without a new request.
        /// </summary>
        private void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            st_top.IsVisible = true;
            Grid_NewVip.IsVisible = true;
            img_Fenxiang.Source = myimgdata;
            Saveimage = myimgdata;
   


        }

        /// <summary>
        /// The URL shown here is whatever imgdata held before this tap. LoadImage1 then replaces
        /// the preview and Saveimage when its response arrives, so the first tap starts with a null
        /// image.
        /// </summary>
        private void TapGestureRecognizer_Tapped_1(object sender, EventArgs e)
        {
            st_top.IsVisible = true;
            Grid_NewVip.IsVisible = true;
            img_Fenxiang.Source = imgdata;
            Saveimage = imgdata;
            LoadImage1();

        }

        /// <summary>
        /// Saves whichever URL the last preview tap or LoadImage1 left in Saveimage.
        /// </summary>
        private void Button_Clicked(object sender, EventArgs e)
        {
            isaveimage.SaveNetImage(Saveimage);
        }

        private void TapGestureRecognizer_Tapped_2(object sender, EventArgs e)
        {
            // Opens ActivityPage on a web page for the member, with Type "Bill".
            ViewHelper.OpenPage(new ActivityPage() { Type = "Bill", WebSource = Common.wfxDomain + "/jiemi.aspx?MemLoginID=" + Models.LoginClass.Login_MemLoginID }, false);
        }

        /// <summary>
        /// Shows the current hbData, then refetches it; the refetch only updates the field, so a
        /// changed URL appears on the next tap.
        /// </summary>
        private void TapGestureRecognizer_Tapped_3(object sender, EventArgs e)
        {
            st_top.IsVisible = true;
            Grid_NewVip.IsVisible = true;
            Saveimage = hbData;
            img_Fenxiang.Source = hbData;

            loadHbData();
        }
    }
}
