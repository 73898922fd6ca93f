/*
 * Shows a holiday gift product in a web view and lets the logged-in member choose it as their
 * package for the given Holiday. Each time the page appears, LoadData asks the server whether the
 * member already chose. Depending on the answer, the select button is locked or Msg is stored.
 * While Msg is non-empty, the button opens a confirmation overlay; the overlay's confirm button
 * calls PostData, which submits the choice. guid and Holiday go into every request URL, so callers
 * must set them before the page appears.
 */
using com.norvirex.mall.Controls;
using System;
using com.norvirex.mall.Helpers;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using com.norvirex.mall.Models;
using com.norvirex.mall.Services;
using Newtonsoft.Json.Linq;

namespace com.norvirex.mall.Views.CompanyCustomer
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class HolidayGiftsDetilPage : ContentPage
    {
        iHUD ihud
       = DependencyService.Get<iHUD>();
        /// <summary>
        /// Read in OnAppearing, LoadData and PostData; if left empty, the requests carry an empty
        /// id.
        /// </summary>
        public string guid = string.Empty;
        public string Holiday = string.Empty;
        /// <summary>
        /// Set only by LoadData when the server reports both IsChange and IsChoose as yes; while
        /// non-empty, the first click shows this text instead of posting.
        /// </summary>
        string Msg = string.Empty;
        public HolidayGiftsDetilPage()
        {
            InitializeComponent();
            if (Common.IsIphoneX())
            {
                this.Padding = new Thickness(0, 35, 0, 15);
            }
            NavigationPage.SetHasNavigationBar(this, false);
        }
        protected override void OnAppearing()
        {
            base.OnAppearing();
            // The label is never placed in the layout and serves only as the BindingContext. Its
            // rotation properties hold scaled screen sizes: a screen width of 375 gives 375 ×
            // 0.694 = 260.25.
            Label lbl = new Label()
            {
                RotationX = App.ScreenWidth * 0.694,
                RotationY = App.ScreenHeight * 0.18
            };
            this.BindingContext = lbl;
            // This runs on every appearance, so returning to the page reloads the web view and
            // re-queries the choice state.
            Web_Detil.Source = Common.wfxDomain + "appProductDetail.aspx?id=" + guid;
            LoadData();
        }
        void Button_Clicked(object sender, EventArgs e)
        {
            // When the member may switch packages, both overlay panels are shown with the server's
            // message; posting then happens through btn_UpData_clicked.
            if (!string.IsNullOrEmpty(Msg))
            {
                lbl_text.Text = Msg;
                Stack_UpData.IsVisible = true;
                Stack_UpDataBlank.IsVisible = true;
                return;
            }
            PostData();
        }
        private void PostData()
        {
            Stack_UpData.IsVisible = false;
            Stack_UpDataBlank.IsVisible = false;
            // Disabled to block duplicate submits while the request runs. Every handled outcome
            // except 200 re-enables it, but an unlisted result code leaves it disabled.
            Btn_True.IsEnabled = false;
            string strUrl = "";
            strUrl = Common.appDomain + "AddHoliDayOrder/?" +
                "Memloginid=" + LoginClass.Login_MemLoginID +
                "&ProductGuid=" + guid+
                "&Holiday="+Holiday;
            AsyncMsg asyncMsg = new AsyncMsg();
            asyncMsg.Completion += delegate (object jsonData, string jsonEve)
            {
                try
                {
                    JObject Data = NetHelper.LoadTryTwo(jsonData.ToString());
                    if (Data == null)
                    {
                        // Callback work reaches the controls through BeginInvokeOnMainThread.
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            Btn_True.IsEnabled = true;
                        });
                        return;
                    }
                    // On success, a toast shows the message and the button is locked with the same
                    // chosen look that LoadData applies.
                    if (Data["result"].ToString().Equals("200"))
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            ihud.Show_Toast(Data["Msg"].ToString());
                            Btn_True.Text = "您已选择此套餐";
                            Btn_True.BackgroundColor = Color.FromHex("#9e9e9e");
                            Btn_True.TextColor = Color.White;
                            Btn_True.IsEnabled = false;
                        });
                    }
                    else if (Data["result"].ToString().Equals("201"))
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            ihud.Show_Toast(Data["Msg"].ToString());
                            Btn_True.IsEnabled = true;
                        });
                    }
                    else if (Data["result"].ToString().Equals("202"))
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            ihud.Show_Toast(Data["Msg"].ToString());
                            Btn_True.IsEnabled = true;
                        });
                    }
                    else if (Data["result"].ToString().Equals("401"))
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            ihud.Show_Toast(Data["Msg"].ToString());
                            Btn_True.IsEnabled = true;
                        });
                    }
                    else if (Data["result"].ToString().Equals("402"))
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            ihud.Show_Toast(Data["Msg"].ToString());
                            Btn_True.IsEnabled = true;
                        });
                    }
                }
                catch
                {
                    // A missing "result" key makes ToString throw, which lands here and re-enables
                    // the button.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        Btn_True.IsEnabled = true;
                    });
                }
            };
            asyncMsg.Cancel += delegate (object jsonError, string jsonMessage)
            {
                // A cancelled request also re-enables the button so the member can retry.
                Device.BeginInvokeOnMainThread(() =>
                {
                    Btn_True.IsEnabled = true;
                });
            };
            NetHelper.GetStringByUrl(strUrl, asyncMsg);
        }

        void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            if (sender.Equals(img_Close))
            {
                ViewHelper.ClosePage();
            }
        }
        private void LoadData()
        {
            string strUrl = "";
            // The query is keyed on member and Holiday only; whether this product is the chosen
            // one is decided by comparing ProductGuid with guid.
            strUrl = Common.appDomain + "CheckIsHoliDayOrder/?Memloginid=" + LoginClass.Login_MemLoginID + "&Holiday=" + Holiday;
            AsyncMsg asyncMsg = new AsyncMsg();
            asyncMsg.Completion += delegate (object jsonData, string jsonEve)
            {
                try
                {
                    JObject Data = NetHelper.LoadTryTwo(jsonData.ToString());
                    if (Data == null)
                    {
                        return;
                    }
                    else if (Data["ProductGuid"] != null && Data["ProductGuid"].ToString().Equals(guid))
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            Btn_True.Text = "您已选择此套餐";
                            Btn_True.BackgroundColor = Color.FromHex("#9e9e9e");
                            Btn_True.TextColor = Color.White;
                            Btn_True.IsEnabled = false;
                        });

                    }
                    else if (Data["IsChange"].ToString().ToLower().Equals("no"))
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            Btn_True.BackgroundColor = Color.FromHex("#9e9e9e");
                            Btn_True.TextColor = Color.White;
                            Btn_True.IsEnabled = false;
                            Btn_True.Text = Data["Msg"].ToString();
                        });
                    }
                    else if (Data["IsChange"].ToString().ToLower().Equals("yes") && Data["IsChoose"].ToString().ToLower().Equals("yes"))
                    {
                        // The button stays enabled, and the next click shows this message in the
                        // overlay.
                        Msg = Data["Msg"].ToString();
                    }
                }
                catch
                {
                }
            };
            asyncMsg.Cancel += delegate (object jsonError, string jsonMessage)
            {
                return;
            };
            NetHelper.GetStringByUrl(strUrl, asyncMsg);
        }

        /// <summary>
        /// The overlay's confirm action posts directly and skips the Msg check.
        /// </summary>
        void btn_UpData_clicked(object sender, EventArgs e)
        {
            PostData();
        }
        /// <summary>
        /// Hides the overlay but keeps Msg, so the next button click shows the prompt again.
        /// </summary>
        private void btn_closebtn_Clicked(object sender, EventArgs e)
        {
            Stack_UpData.IsVisible = false;
            Stack_UpDataBlank.IsVisible = false;
        }

        /// <summary>
        /// Tapping outside the overlay dismisses it the same way the close button does.
        /// </summary>
        private void Tgr_Tapped(object sender, EventArgs e)
        {
            Stack_UpData.IsVisible = false;
            Stack_UpDataBlank.IsVisible = false;
        }
    }
}
