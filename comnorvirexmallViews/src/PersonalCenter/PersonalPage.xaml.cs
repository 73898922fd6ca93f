/*
 * Drives a member's personal-center screen. Each time the page appears it starts separate requests
 * through NetHelper.GetStringByUrl: referral members, order counts, rebate totals and a profile
 * refresh. Each request has its own AsyncMsg, whose Completion and Cancel handlers parse the raw
 * response and push UI changes onto the main thread. Much of what is displayed comes from static
 * LoginClass fields that Common.SaveUserInfo refreshes. Several tap handlers compare the sender
 * against named XAML elements to decide whether to open a page, show an overlay or start a hongbao
 * request.
 */
using AsNum.XFControls;
using com.norvirex.mall.Controls;
using com.norvirex.mall.Helpers;
using com.norvirex.mall.Models;
using com.norvirex.mall.Services;
using com.norvirex.mall.Views.Hongbao;
using com.norvirex.mall.Views.Profit;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace com.norvirex.mall.Views.PersonalCenter
{
  public partial class PersonalPage : ContentPage
  {
        /// <summary>
        /// LoadOrdweNumber sets these to the yipingjia and daipingjia counts, as strings, and the
        /// review page receives them. They stay null until that request has succeeded once.
        /// </summary>
        public string YPJ;
        public string WPJ;

        /// <summary>
        /// The backing field is created lazily by the getter, so reading NaProductMember never
        /// returns null unless null is assigned through the setter.
        /// </summary>
        private ObservableCollection<AccoutInfo> _NaProductMember;


        public string memLoginID { get; set; }
        /// <summary>
        /// Holds the referral members shown in listView_Vip. LoadFreeNumber appends each fetched
        /// page here, so earlier pages stay in the list.
        /// </summary>
        public ObservableCollection<AccoutInfo> NaProductMember
        {
            get
            {
                if (_NaProductMember == null)
                {
                    _NaProductMember = new ObservableCollection<AccoutInfo>();
                }
                return _NaProductMember;
            }
            set
            {
                _NaProductMember = value;
            }
        }

    /// <summary>
    /// Infinite scroll: the next page is requested when the third-from-last item becomes visible.
    /// With 20 items loaded, that is the item at index 17. With 3 or fewer items nothing is
    /// requested, which also keeps the index from going negative.
    /// </summary>
    private void ListView_Vip_ItemAppearing(object sender, ItemVisibilityEventArgs e)
    {
      if (NaProductMember.Count > 3)
      {
        var item = e.Item as AccoutInfo;
        if (item == NaProductMember[this.NaProductMember.Count - 3])
        {
          LoadFreeNumber();
        }
      }
    }
    #region 屏幕信息属性集合
    /// <summary>
    /// These services are resolved through DependencyService once per page instance. iwx is used by
    /// the share handlers.
    /// </summary>
    private iWX iwx = DependencyService.Get<iWX>();
    private iQQ iqq = DependencyService.Get<iQQ>();

    /// <summary>
    /// These values are passed to iwx.shareWebPage. The "Chat" branch passes title then content,
    /// and the "Friends" branch passes them in the opposite order.
    /// </summary>
    private string Shareurl = "http://share.example/hongbao.html";
    private string title = "一家只卖正品的电商平台";
    private string content = "你买正品我买单！现金红包请收好！";
    private string 分享图片 = "http://app.example/images/HongBaoLog.png";
    #endregion

    public PersonalPage()
        {
            InitializeComponent();
      // On devices where Common.IsIphoneX is true, the page gets 35 units of top padding and 15 of
      // bottom padding.
      if (Common.IsIphoneX())
      {
        Padding = new Thickness(0, 35, 0, 15);
      }
      NavigationPage.SetHasNavigationBar(this, false);

      // Field initializers run before this constructor body, so isShow is true here and the pulse
      // timer is started once per constructed page.
      if (isShow)
      {
        // Every 0.5 s the footer tip button and lbl_zhi alternate between enlarged and shifted
        // (scale 1.1, x 10) and normal, animated over 200 ms. Isanimation records which phase
        // comes next. The callback always returns true, so the timer keeps repeating, including
        // after the page is hidden.
        Device.StartTimer(TimeSpan.FromSeconds(0.5), () =>
        {
          if (Isanimation.Equals(true))
          {
            btn_Footer_tip.ScaleTo(1.1, 200);
            lbl_zhi.TranslateTo(10, 0, 200);
            Isanimation = false;

          }
          else
          {
            btn_Footer_tip.ScaleTo(1, 200);
            lbl_zhi.TranslateTo(0, 0, 200);
            Isanimation = true;
          }
          return true;
        });
        // After this, isShow serves as the footer navigation guard. OnAppearing sets it back to
        // true.
        isShow = false;
      }
    }

    /// <summary>
    /// Stateindex stays true until the first OnAppearing, so the size-dependent layout runs once.
    /// State is true while no referral page request is in flight. index is the 1-based number of
    /// the next referral page to fetch.
    /// </summary>
    bool Stateindex = true;
    bool isShow = true;
    bool Isanimation = true;
    int index = 1;
    bool State = true;
    IScanner iscan = DependencyService.Get<IScanner>();
    private iHUD ihud = DependencyService.Get<iHUD>();

    /// <summary>
    /// Fetches one page of up to 20 referred members for the logged-in member. The State flag lets
    /// only one request run at a time, and calls made while one is pending return at once. The
    /// Cancel path and every Completion path that reaches its end set State back to true. An empty
    /// first page shows the no-data label. An empty later page shows img_Noshop and leaves index
    /// unchanged, so the next trigger asks for that same page again.
    /// </summary>
    private void LoadFreeNumber()
    {    
      if (State.Equals(true))
      {
        State = false;
      }
      else
      {
        return;
      }
      AsyncMsg result = new AsyncMsg();
      // The page number comes from index. After two non-empty pages have loaded, index is 3 and
      // the request asks for pageIndex=3.
      string Urltwo = Common.appDomain + "member/GetByCommendPeople/" + LoginClass.Login_MemLoginID + "?pageSize=20&pageIndex=" + index;
      result.Completion += (sendersErr, ee) =>
      {
        // Parses the "Data" list of members out of the raw response text.
        List<AccoutInfo> datatwo = NetHelper.LoadTry<AccoutInfo>(sendersErr.ToString(), "Data");
        if (datatwo.Count < 1)
        {
          if (index.Equals(1))
          {
            Device.BeginInvokeOnMainThread(() => {
              listView_Vip.IsVisible = false;
              lbl_NoData.Text = "抱歉，您没有推荐人数";
              lbl_NoData.IsVisible = true;
            }
              );
            State = true;
            return;
          }
          else
          {
            Device.BeginInvokeOnMainThread(() => {
              img_Noshop.IsVisible = true;
            }
              );
            State = true;
            return;
          }
        }

        

        // For members with a nonzero isWDStore, Grade is set to the partner icon when Ispartner is
        // nonzero and to the VIP icon otherwise. Members with isWDStore 0 keep their Grade. Items
        // are added on the callback thread, before ItemsSource is set on the main thread.
        foreach (var item in new ObservableCollection<AccoutInfo>(datatwo))
        {

          if (item.isWDStore.Equals(0))
          {
          }
          else
          {
            if (!item.Ispartner.Equals(0))
            {
              item.Grade = "icon_Partner.png";
            }
            else
            {
              item.Grade = "icon_tvip.png";
            }
          }
          item.TimeString = item.RegeDate.ToString("yyyy/MM/dd");
          NaProductMember.Add(item);

        }
        // The page counter advances only after a non-empty page, so failed or empty fetches are
        // retried with the same pageIndex.
        index++;

        // State is released inside this main-thread block. The next page cannot start until the
        // list has been shown again.
        Device.BeginInvokeOnMainThread(() => {
          listView_Vip.ItemsSource = NaProductMember;
          listView_Vip.IsVisible = true;
          lbl_NoData.IsVisible = false;
          State = true;
        }
     );
       
      };

      // On a failed request the list is hidden and an error text is shown. index stays the same,
      // so a later trigger retries the same page.
      result.Cancel += (errorData, error) =>
      {
          Device.BeginInvokeOnMainThread(() =>
          {
              listView_Vip.IsVisible = false;
              lbl_NoData.IsVisible = true;
              lbl_NoData.Text = "抱歉，数据出错！";
              State = true;
          });
      };
      NetHelper.GetStringByUrl(Urltwo, result);
    }

    /// <summary>
    /// Runs on every appearance and starts all four loads without awaiting them, so their results
    /// can arrive in any order. LoadFreeNumber fetches the next page and appends it; it does not
    /// reload from page 1. Setting isShow to true re-enables the footer buttons.
    /// </summary>
    protected override async void OnAppearing()
    {
      base.OnAppearing();
      isShow = true;
      LoadFreeNumber();
      LoadOrdweNumber();
      LoadCalData();
      SaveUserInfo();

      // Runs once because of Stateindex. Heights scale with screen width: a width of 375 gives
      // Grid_img 127.5 and Stack_vip, img_vip and img_activity 56.25. The CalBinding label carries
      // further screen-derived numbers and becomes the page's BindingContext, so XAML bindings can
      // read them.
      if (Stateindex.Equals(true))
      {
        Label CalBinding = new Label();
        this.Grid_img.HeightRequest = App.ScreenWidth * 0.34;
        this.Stack_vip.HeightRequest = App.ScreenWidth * 0.15;
        this.img_vip.HeightRequest = App.ScreenWidth * 0.15;
        this.img_activity.HeightRequest = App.ScreenWidth * 0.15;

        CalBinding.HeightRequest = App.ScreenWidth * 0.24;
        CalBinding.WidthRequest = App.ScreenWidth * 0.09;
        CalBinding.MinimumWidthRequest = App.ScreenWidth *0.694;
        CalBinding.MinimumHeightRequest = App.ScreenHeight *0.694;
        CalBinding.TranslationX = App.ScreenWidth *0.83;
        CalBinding.TranslationY = App.ScreenHeight *0.81;
        CalBinding.AnchorY = App.ScreenHeight *0.139;
        CalBinding.AnchorX = App.ScreenHeight*0.06;
        CalBinding.RotationX = App.ScreenWidth*0.694;
        CalBinding.RotationY = App.ScreenHeight*0.18;
        CalBinding.FontSize = -(App.ScreenHeight*0.52);

        this.BindingContext = CalBinding;
        Stateindex = false;
      }

      // The log controls are shown only for accounts whose login contains "ceshi-". lbl_Open
      // reflects App.Logset ("Set" shows the close-log text). A suffix is appended when appDomain
      // equals the test API address.
      if (Settings.loginAccount.Contains("ceshi-"))
      {
        this.Stack_Data.IsVisible = true;
        string OnLine = string.Empty;
        if (Common.appDomain.Equals("http://testapp.example/api/"))
        {
          OnLine = "测试版";
        }

        if (App.Logset.Equals("Set"))
        {
          Device.BeginInvokeOnMainThread(() =>
          {
            lbl_Open.Text = "关闭日志" + OnLine;
          });
        }
        else
        {
          Device.BeginInvokeOnMainThread(() =>
          {
            lbl_Open.Text = "开启日志" + OnLine;
          });
        }
      }
      else
      {
        this.Stack_Data.IsVisible = false;
      }

      // isShowImage is a one-shot flag that is cleared before use. When a login image exists,
      // Stack_login slides down to a quarter of 52% of the screen height; a height of 800 gives
      // 104, animated over 500 ms.
      if (LoginClass.isShowImage.Equals(true))
      {
        LoginClass.isShowImage = false;
        if (!string.IsNullOrEmpty(LoginClass.LoginImg))
        {
          img_login.Source = LoginClass.LoginImg;
          Stack_company.IsVisible = true;
          Stack_login.IsVisible = true;
          await Stack_login.TranslateTo(0, (App.ScreenHeight*0.52) / 4, 500);
        }

      }


    }

    #region 更新图片

      /// <summary>
      /// Awaits Common.SaveUserInfo so the LoginClass fields are current, then applies them to the
      /// screen on the main thread. The catch wraps only the scheduling of that block.
      /// </summary>
      public async void SaveUserInfo()
    {
        await Common.SaveUserInfo(LoginClass.Login_MemLoginID);
      try
      {
        Device.BeginInvokeOnMainThread(() =>
        {
          if (!LoginClass.IsShowHoliDayImage.Equals(1))
          {
            img_activity.IsVisible = false;
          }

          // ishongbao is a one-shot flag. If IsRecieve is "0" and RecieveMoney is "0", the claim
          // prompt opens and a claim request starts. If IsRecieve is "0" with a nonzero amount,
          // that amount is shown and a request starts. If IsRecieve is "1", HongbaoCenter opens.
          // Any other combination does nothing.
          if (LoginClass.ishongbao.Equals(true))
          {
            LoginClass.ishongbao = false;
            if (LoginClass.IsRecieve.Equals("0") && LoginClass.RecieveMoney.Equals("0"))
            {
              Stack_back1.IsVisible = true;
              Stack_prompt.IsVisible = true;
              领取红包();
            }
            else if (LoginClass.IsRecieve.Equals("0") && !LoginClass.RecieveMoney.Equals("0"))
            {
              Stack_back1.IsVisible = true;
              Stack_youHB.IsVisible = true;
              lbl_HBmoneny.Text = "¥" + LoginClass.RecieveMoney;
              领取红包();
            }
            else if (LoginClass.IsRecieve.Equals("1"))
            {
              ViewHelper.OpenPage(new HongbaoCenter());
            }
          }

          lbl_Predeposit.Text = LoginClass.Login_AdvancePayment;

          // Login_isWDStore 1 selects the VIP layout. Within it, an Ispartner value other than "0"
          // shows the partner icon and hides XF_UpData; otherwise the VIP icon is shown and
          // XF_UpData becomes visible. The non-VIP branch leaves XF_UpData as it was.
          if (LoginClass.Login_isWDStore.Equals(1))
          {
            this.Stack_Novipcal.IsVisible = false;
            this.Stack_vipcal.IsVisible = true;

            this.lbl_Noviptext.IsVisible = false;
            this.lbl_viptext.IsVisible = true;

            this.lbl_novip.IsVisible = false;

            if (!LoginClass.Ispartner.Equals("0"))
            {
              this.grid_isvip.IsVisible = true;
              this.img_vipimage.Source = "icon_Partner.png";
              this.Grid_shop.IsVisible = false;
              this.grid_kaitong.IsVisible = false;              
              XF_UpData.IsVisible = false;
            }
            else
            {
              this.grid_isvip.IsVisible = true;
              this.img_vipimage.Source = "icon_tvip.png";
              this.Grid_shop.IsVisible = false;
              this.grid_kaitong.IsVisible = false;              
              XF_UpData.IsVisible = true;
            }
          }
          else
          {
            this.lbl_novip.IsVisible = true;
            this.Stack_Novipcal.IsVisible = true;
            this.Stack_vipcal.IsVisible = false;

            this.lbl_Noviptext.IsVisible = true;
            this.lbl_viptext.IsVisible = false;

            this.grid_isvip.IsVisible = false;
            this.img_vipimage.Source = "icon_novip.png";
            this.Grid_shop.IsVisible = true;
            this.grid_kaitong.IsVisible = true;                       
          }

          // The avatar and name are rewritten only when the displayed name differs from the
          // logged-in ID, which happens the first time and after an account change.
          if (!lbl_username.Text.Equals(LoginClass.Login_MemLoginID))
          {
            img_Headimg.Source = LoginClass.Login_Photo;
            img_vipimg.Source = LoginClass.Login_Photo;
            lbl_username.Text = LoginClass.Login_MemLoginID;
            lbl_calusername.Text = LoginClass.Login_MemLoginID;
          }
          if (!string.IsNullOrEmpty(LoginClass.BackGround))
          {
            img_topback.Source = LoginClass.BackGround;
          }
          lbl_Number.Text = LoginClass.Login_GetCommendPeopleCount.ToString();
        });
      }
      catch
      {
        Device.BeginInvokeOnMainThread(() => {
          ihud.Show_Toast("数据查询失败");
        });
        
      }
      
    }
    #endregion



    /// <summary>
    /// Dismisses any HUD that is still showing when the user leaves the page.
    /// </summary>
    protected override void OnDisappearing()
    {
      base.OnDisappearing();
      Device.BeginInvokeOnMainThread(() => {
        ihud.Dismiss();
      });
    }
    #region 获取订单信息
    /// <summary>
    /// Requests the member's order counts and parses them on the main thread. The screen is updated
    /// only when all six keys are present; otherwise the previous counts remain. For each status,
    /// "0" hides its badge grid and any other value shows it with that count.
    /// </summary>
    private void LoadOrdweNumber()
    {
      string Urlthree = Common.appDomain + "order/member/OrderListCount/?memLoginID=" + LoginClass.Login_MemLoginID;
      AsyncMsg orderResult = new AsyncMsg();

      orderResult.Completion += (oere, orderere) =>
      {
        Device.BeginInvokeOnMainThread(() => {
          JObject data = NetHelper.LoadTryTwo(oere.ToString());

          if (new[] { "daifukuan", "daifahuo", "daishouhuo", "daituikuan", "daipingjia", "yipingjia" }.All(k => data[k] != null))
          {
            if (data["daifukuan"].ToString().Equals("0"))
            {
             this.Grid_Dfk.IsVisible = false;
            }
            else
            {
              this.Grid_Dfk.IsVisible = true;
              lbl_Dfk.Text = data["daifukuan"].ToString();
            }

            if (data["daifahuo"].ToString().Equals("0"))
            {
              this.Grid_Dfh.IsVisible = false;
            }
            else
            {
              this.Grid_Dfh.IsVisible = true;
              lbl_Dfh.Text = data["daifahuo"].ToString();
            }

            if (data["daishouhuo"].ToString().Equals("0"))
            {
              this.Grid_Dsh.IsVisible = false;
            }
            else
            {
              this.Grid_Dsh.IsVisible = true;
              lbl_Dsh.Text = data["daishouhuo"].ToString();
            }

            if (data["daituikuan"].ToString().Equals("0"))
            {
              this.Grid_Dtk.IsVisible = false;
            }
            else
            {
              this.Grid_Dtk.IsVisible = true;
              lbl_Dtk.Text = data["daituikuan"].ToString();
            }

            // The pending-review count is also stored in WPJ. YPJ is always taken from yipingjia.
            if (data["daipingjia"].ToString().Equals("0"))
            {
              this.Grid_Dpj.IsVisible = false;
              WPJ = "0";
            }
            else
            {
              this.Grid_Dpj.IsVisible = true;
              lbl_Dpj.Text = data["daipingjia"].ToString();
              WPJ = data["daipingjia"].ToString();
            }

            YPJ = data["yipingjia"].ToString();
          }
          
        });
      };

      NetHelper.GetStringByUrl(Urlthree, orderResult);  
    }
    #endregion

        #region 返回首页
        /// <summary>
        /// Pops the whole app stack to its root. Returning true marks the press as handled, so the
        /// default back action does not also run.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            ViewHelper.AppNavigationPage.Navigation.PopToRootAsync();
            return true;
        }
        #endregion

        #region 查询返利关系
        /// <summary>
        /// Fetches five rebate amounts: gouwu, tuijian, youhui, yunfei and dingzhi. Each must be
        /// present and non-empty, otherwise a toast appears and nothing is shown. The amounts are
        /// then displayed and summed into lbl_Sum and lbl_sumd. For example, "10.5", "2", "0", "1"
        /// and "0" give a total of 13.5, displayed as "¥13.5".
        /// </summary>
        private void LoadCalData()
    {
      string Url = Common.appDomain + "member/MemberCalculator/?memloginid=" + LoginClass.Login_MemLoginID;
      AsyncMsg result = new AsyncMsg();

      result.Completion += (JsonData, Jsonee) =>
      {
        JObject obj = NetHelper.LoadTryTwo(JsonData.ToString());

        if (obj.ToString().Length > 0)
        {
          // A Data field that is not an object, or that has an empty gouwu, stops processing
          // before any label changes.
          if (!(obj["Data"] is JObject) || string.IsNullOrEmpty(obj["Data"]["gouwu"].ToString()))
          {
            Device.BeginInvokeOnMainThread(() => {
              ihud.Show_Toast("数据错误");
            });
            return;
          }
          if (string.IsNullOrEmpty(obj["Data"]["tuijianCount"].ToString()))
          {
            Device.BeginInvokeOnMainThread(() => {
              ihud.Show_Toast("数据错误");
            });
            return;
          }
          if (string.IsNullOrEmpty(obj["Data"]["tuijian"].ToString()))
          {
            Device.BeginInvokeOnMainThread(() => {
              ihud.Show_Toast("数据错误");
            });
            return;
          }
          if (string.IsNullOrEmpty(obj["Data"]["youhui"].ToString()))
          {
            Device.BeginInvokeOnMainThread(() => {
              ihud.Show_Toast("数据错误");
            });
            return;
          }
          if (string.IsNullOrEmpty(obj["Data"]["yunfei"].ToString()))
          {
            Device.BeginInvokeOnMainThread(() => {
              ihud.Show_Toast("数据错误");
            });
            return;
          }
          if (string.IsNullOrEmpty(obj["Data"]["dingzhi"].ToString()))
          {
            Device.BeginInvokeOnMainThread(() => {
              ihud.Show_Toast("数据错误");
            });
            return;
          }
          // The outer try covers only the dispatch to the main thread. The inner try catches
          // Convert.ToDecimal failures on non-numeric amounts, and labels set before the failing
          // value keep their new text.
          try
          {
            Device.BeginInvokeOnMainThread(() => {
              try
              {
              this.lbl_gouwu.Text = "¥" + obj["Data"]["gouwu"].ToString();
              decimal Sum = Convert.ToDecimal(obj["Data"]["gouwu"].ToString());
              this.lbl_tuijian.Text = "¥" + obj["Data"]["tuijian"].ToString();
              Sum += Convert.ToDecimal(obj["Data"]["tuijian"].ToString());
              this.lbl_youhui.Text = "¥" + obj["Data"]["youhui"].ToString();
              Sum += Convert.ToDecimal(obj["Data"]["youhui"].ToString());
              this.lbl_yunfei.Text = "¥" + obj["Data"]["yunfei"].ToString();
              Sum += Convert.ToDecimal(obj["Data"]["yunfei"].ToString());
              this.lbl_dingzhi.Text = "¥" + obj["Data"]["dingzhi"].ToString();
              Sum += Convert.ToDecimal(obj["Data"]["dingzhi"].ToString());
              this.lbl_Sum.Text = "¥" + Sum.ToString();
              this.lbl_sumd.Text = "¥" + Sum.ToString();
              }
              catch
              {
                ihud.Show_Toast("价格错误");
              }
            });
          }
          catch
          {
            Device.BeginInvokeOnMainThread(() => {
              ihud.Show_Toast("价格错误");
            });
          }
        }
      };

      // On failure nothing happens, and the rebate labels keep their previous values.
      result.Cancel += (errorData, error) =>
      {
      };

      NetHelper.GetStringByUrl(Url, result);
    }
    #endregion

    /// <summary>
    /// Sends a hongbao claim request. btn_true is disabled until a response or a failure arrives. A
    /// null parse result or a non-200 result shows an error, using the server's Message for the
    /// latter, and re-enables the button. On "200" the returned Money is displayed, except in the
    /// case handled next.
    /// </summary>
    private void 领取红包()
    {
      btn_true.IsEnabled = false;

      string Url = Common.appDomain + "AddHongBao/?memloginid=" + LoginClass.Login_MemLoginID ;
      AsyncMsg result = new AsyncMsg();

      result.Completion += (jsonData, jsonEve) =>
      {
        JObject data = NetHelper.LoadTryTwo(jsonData.ToString());

        if (data == null)
        {
          Device.BeginInvokeOnMainThread(() => {
            ihud.Show_Error("获取失败");
            btn_true.IsEnabled = true;
          }
          );
          return;
        }
        if (data["result"].ToString().Equals("200"))
        {
          // In this case lbl_HBmoneny already shows LoginClass.RecieveMoney, so the displayed
          // amount is kept and btn_true stays disabled.
          if (LoginClass.IsRecieve.Equals("0") && !LoginClass.RecieveMoney.Equals("0"))
          {
          }
          else
          {
            Device.BeginInvokeOnMainThread(() => {
              btn_true.IsEnabled = true;
              lbl_HBmoneny.Text = "¥" + data["Money"].ToString();
            });
          }
        }
        else
        {
          Device.BeginInvokeOnMainThread(() => {
            ihud.Show_Error(data["Message"].ToString());
            btn_true.IsEnabled = true;
          }
        );
          return;
        }

      };

      result.Cancel += (jsonError, jsonMessage) =>
      {

        Device.BeginInvokeOnMainThread(() => {
          ihud.Show_Error("获取失败请重试");
          btn_true.IsEnabled = true;
        }
      );
      };

      NetHelper.GetStringByUrl(Url, result);
    }
    #region 分享图片监听
    /// <summary>
    /// Share panel handler. st_black and img_Share_Close slide the panel down 200 units over 250 ms
    /// and then hide it. The two share targets hide the panel, record this page in LoginClass and
    /// call iwx.shareWebPage. lbl_replace swaps in new text only when LoginClass.text is longer
    /// than one character. Fra_copy passes the current text to ISaveImage.SaveTest.
    /// </summary>
    private async void TapGestureRecognizer_Tapped_2(object sender, EventArgs e)
    {
      if (sender.Equals(this.st_black))
      {
        this.st_black.IsVisible = false;
        await this.st_fenxiang.TranslateTo(0, 200, 250);
        this.st_fenxiang.IsVisible = false;
      }
      else if (sender.Equals(this.img_Share_Close))
      {
        this.st_black.IsVisible = false;
        await this.st_fenxiang.TranslateTo(0, 200, 250);
        this.st_fenxiang.IsVisible = false;
      }
      else if (sender.Equals(this.Stack_WXF))
      {
        this.st_fenxiang.IsVisible = false;
        this.st_black.IsVisible = false;
        LoginClass.isShare = true;
        LoginClass.JumpPage = this;
        iwx.shareWebPage(Shareurl, title, content, "Chat", 分享图片);
      }
      else if (sender.Equals(this.Stack_WXQ))
      {
        this.st_fenxiang.IsVisible = false;
        this.st_black.IsVisible = false;
        LoginClass.isShare = true;
        LoginClass.JumpPage = this;
        iwx.shareWebPage(Shareurl, content,title, "Friends", 分享图片);
      }
      else if (sender.Equals(this.lbl_replace))
      {
        if (LoginClass.text.Length > 1)
        {
          this.lbl_official.Text = Common.Getstring();
        }
      }
      else if (sender.Equals(this.Fra_copy))
      {
       Xamarin.Forms.DependencyService.Get<ISaveImage>().SaveTest(this.lbl_official.Text);
      }
    }
    #endregion
    #region 更新红包对话框
    /// <summary>
    /// Shows the hongbao dialog with an amount parsed as decimal and formatted to one decimal
    /// place; for example, "5" is displayed as "¥5.0". A non-numeric message throws FormatException
    /// to the caller.
    /// </summary>
    public void loadHongbao(string message)
    {
      lbl_HBmoneny.Text = "¥" + Convert.ToDecimal(message).ToString("0.0");
      Stack_back1.IsVisible = true;
      Stack_youHB.IsVisible = true;
    }
    #endregion

    #region 上部订单栏目点击
    /// <summary>
    /// Each order page receives the logged-in member ID. The review page also gets YPJ and WPJ,
    /// which are null if order counts have not loaded yet. Overlays opened here start at opacity 0
    /// and fade to 1 over 400 ms.
    /// </summary>
    private async void 上部与订单栏目点击(object sender, EventArgs e)
    {

      if (sender.Equals(stack_All))
      {
        ViewHelper.OpenPage(new Order.AllOrderPage() { orderType = "all", memLoginID = LoginClass.Login_MemLoginID });
      }
      else if (sender.Equals(btn_Dfk))
      {
        ViewHelper.OpenPage(new Order.PendingPayPage() { memLoginID = LoginClass.Login_MemLoginID });
      }
      else if (sender.Equals(btn_Dfh))
      {
        ViewHelper.OpenPage(new Order.PendingShipmentPage() { memLoginID = LoginClass.Login_MemLoginID });
      }
      else if (sender.Equals(btn_Dsh))
      {
        ViewHelper.OpenPage(new Order.PendingReceiptPage() { memLoginID = LoginClass.Login_MemLoginID });
      }
      else if (sender.Equals(btn_Dtk))
      {
        ViewHelper.OpenPage(new Order.PendingRefundPage() { memLoginID = LoginClass.Login_MemLoginID });
      }
      else if (sender.Equals(btn_Dpj))
      {
        ViewHelper.OpenPage(new Order.PendingEvaluatePage() { memLoginID = LoginClass.Login_MemLoginID , YPJ = YPJ, WPJ = WPJ});
      }
      else if (sender.Equals(Stack_vip))
      {
        ViewHelper.OpenPage(new Category.VipListPage());
      }
      else if (sender.Equals(img_NoVip))
      {
                ViewHelper.OpenPage(new VipContenPage());


            }
      else if (sender.Equals(lbl_Set))
      {
        ViewHelper.OpenPage(new setupPage());
      }
      else if (sender.Equals(lbl_details))
      {
        ViewHelper.OpenPage(new BillDetailedPage());
      }
      else if (sender.Equals(XF_UpData))
      {
        Helpers.ViewHelper.OpenPage(new Views.OrderDetail.AgentOrderPage());
      }
      else if (sender.Equals(this.img_Headimg))
      {
        ViewHelper.OpenPage(new setupPage());
      }
      else if (sender.Equals(this.Stack_Cal))
      {
        this.Stack_back.IsVisible = true;

        this.Stack_caldata.IsVisible = true;
        Stack_caldata.Opacity = 0;
        await Stack_caldata.FadeTo(1, 400);
      }
      else if (sender.Equals(this.Stack_Number))
      {
        // Requests the next referral page rather than reloading. The call is skipped if another
        // page request is still in flight.
        LoadFreeNumber();
        this.Stack_back.IsVisible = true;

        this.Frame_vip.IsVisible = true;
        Frame_vip.Opacity = 0;
        await Frame_vip.FadeTo(1, 400);
      }
    }
    #endregion

    #region 中部栏目点击
    /// <summary>
    /// The hongbao branch follows the same IsRecieve and RecieveMoney cases as SaveUserInfo, but it
    /// only opens the dialogs. The claim request starts later from btn_look. The earning entries
    /// require Login_isWDStore 1; otherwise they set lbl_text to the VIP prompt, which 弹窗点击 checks
    /// when Stack_Ido is tapped.
    /// </summary>
    private void 中间栏目点击(object sender, EventArgs e)
    {
      
      if (sender.Equals(this.Stack_HBicon))
      {
        if (LoginClass.IsRecieve.Equals("0") && LoginClass.RecieveMoney.Equals("0"))
        {
          Stack_back1.IsVisible = true;
          Stack_prompt.IsVisible = true;
        }
        else if (LoginClass.IsRecieve.Equals("0") && ! LoginClass.RecieveMoney.Equals("0"))
        {
          Stack_back1.IsVisible = true;
          Stack_youHB.IsVisible = true;
          lbl_HBmoneny.Text = "¥" + LoginClass.RecieveMoney;
          return;
        }
        else if (LoginClass.IsRecieve.Equals("1"))
        {
          ViewHelper.OpenPage(new HongbaoCenter());
        }

      }
      else if (sender.Equals(this.Stack_QZQ))
      {
        if (!LoginClass.Login_isWDStore.Equals(1))
        {
          lbl_text.Text = "开通VIP才能去赚钱";
          Stack_UpDataBlank.IsVisible = true;
          Stack_UpData.IsVisible = true;
        }else
        ViewHelper.OpenPage(new BillImagePage());
      }
      else if (sender.Equals(this.Stack_HHR))
      {
        if (!LoginClass.Login_isWDStore.Equals(1))
        {
          lbl_text.Text = "开通VIP才能去赚钱";
          Stack_UpDataBlank.IsVisible = true;
          Stack_UpData.IsVisible = true;
        }
        else
        ViewHelper.OpenPage(new ProfitPage());
      }
      else if (sender.Equals(this.Stack_VIPintersts))
      {
        ViewHelper.OpenPage(new vipInterestsPage());
      }
      else if (sender.Equals(this.Stack_ZPD))
      {
        ViewHelper.OpenPage(new Category.VipTaskPage());
      }
      else if (sender.Equals(this.Stack_MFN))
      {
        ViewHelper.OpenPage(new CenterFreeNaPage());
      }
      else if (sender.Equals(this.stack_Pintuan))
      {
        ViewHelper.OpenPage(new PinTuan.PinTuanListPage());
      }
      else if (sender.Equals(this.Stack_TX))
      {
       ViewHelper.OpenPage(new com.norvirex.mall.Views.PersonalCenter.AgentView.AgentPostlPage());
      }
      else if (sender.Equals(this.stack_Voucher))
      {
        ViewHelper.OpenPage(new MyVoucherPage() { memLoginID = LoginClass.Login_MemLoginID });
      }
      else if (sender.Equals(this.stack_shoucang))
      {
        ViewHelper.OpenPage(new MyCollectionPage() { Type = "Shop" });
      }
      else if (sender.Equals(this.stack_service))
      {
        ViewHelper.OpenPage(new ServicePage());
      }
      else if (sender.Equals(this.Stack_creditCard))
      {
        ViewHelper.OpenPage(new CreditCardModeul.ApplicationCreditPage(), false,true);
      }
      else if (sender.Equals(this.lbl_Open))
      {
        // The toggle matches lbl_Open's exact text and flips App.Logset between "Set" and "off".
        // OnAppearing reads that same "Set" value.
        if (lbl_Open.Text.Equals("开启日志"))
        {
                    App.Logset = "Set";
                    Device.BeginInvokeOnMainThread(() => 
                    {
         lbl_Open.Text = "关闭日志";
        });
        }
        else
        {
                    App.Logset = "off";
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        lbl_Open.Text = "开启日志";
                    });
        }
      }
      else if (sender.Equals(this.lbl_clear))
      {
        Settings.Log = string.Empty;
      }
      else if (sender.Equals(this.lbl_look))
      {
        // The toast appears only when the log is empty. HongbaoTime is cleared in every case.
        if (string.IsNullOrEmpty(Settings.Log))
        {
          ihud.Show_Toast("日志为空");
        }

                Settings.HongbaoTime = string.Empty;
            }
      else if (sender.Equals(this.img_activity))
      {

        ViewHelper.OpenPage(new com.norvirex.mall.Views.Category.VipTaskPage() { type = "activity" });
      }
    }
    #endregion

    #region 页脚点击
    /// <summary>
    /// Each navigation button clears isShow before navigating, so further taps are ignored until
    /// OnAppearing sets it true again. The center button does nothing.
    /// </summary>
    private async void 页脚点击(object sender, EventArgs e)
    {
      if (sender.Equals(this.btn_Footer_home))
      {
   
        if ( isShow.Equals (false))
        { return; }
        isShow = false;
        await ViewHelper.AppNavigationPage.Navigation.PopToRootAsync();
     
      }
      else if (sender.Equals(this.btn_Footer_tip))
      {
        if (!isShow)
        {
          return;
        }
        isShow = false;
        ViewHelper.OpenPage(ViewHelper.AgentListPage);
      }
      else if (sender.Equals(this.btn_Footer_cate))
      {

        if (!isShow)
        {
          return;
        }
        isShow = false;

        ViewHelper.OpenPage(ViewHelper.CatePage);
      }
      else if (sender.Equals(this.btn_Footer_cart))
      {
        if (!isShow)
        {

          return;
        }

        isShow = false;

        ViewHelper.OpenPage(ViewHelper.CartPage);
      }
      else if (sender.Equals(this.btn_Footer_center))
      {
      }
    }
    #endregion

    #region 弹窗点击
    /// <summary>
    /// Popup and overlay handler. The closing branches hide the element before its fade runs. The
    /// opening branches in 上部与订单栏目点击 reset Opacity to 0 before fading in, so the value left here is
    /// not relied on.
    /// </summary>
    private async void 弹窗点击(object sender, EventArgs e)
    {
      if (sender.Equals(this.Stack_back))
      {
        Stack_back.IsVisible = false;
        Stack_caldata.IsVisible = false;
        Frame_vip.IsVisible = false;
        Frame_vip.Opacity = 1;
        await Frame_vip.FadeTo(0, 400);
      }
      else if (sender.Equals(this.btn_true))
      {
        Stack_prompt.IsVisible = false;
        Stack_back1.IsVisible = true;
        Stack_youHB.IsVisible = true;
      }
      else if (sender.Equals(this.lbl_closehongbao))
      {
        Stack_prompt.IsVisible = false;
        Stack_back1.IsVisible = false;
      }
      else if (sender.Equals(this.lbl_youHBClose))
      {
        Stack_youHB.IsVisible = false;
        Stack_back1.IsVisible = false;
      }
      else if (sender.Equals(this.btn_look))
      {
        // Starts the claim request, then immediately closes the dialog and opens HongbaoCenter
        // without waiting for the response.
        领取红包();
        Stack_youHB.IsVisible = false;
        Stack_back1.IsVisible = false;
        ViewHelper.OpenPage(new HongbaoCenter());
      }
      else if (sender.Equals(this.img_Delete))
      {
        Stack_back.IsVisible = false;
        Frame_vip.IsVisible = false;
        Frame_vip.Opacity = 1;
        await Frame_vip.FadeTo(0, 400);
      }
      else if (sender.Equals(this.Grid_shop))
      {
        // Logged-in members go to AgentOrderPage. Otherwise LoginPage opens with this page as its
        // JumpPage.
        if (LoginClass.IsLogin)
        {
          ViewHelper.OpenPage(new OrderDetail.AgentOrderPage());
        }
        else
        {
          ViewHelper.OpenPage(new LoginPage() { JumpPage = this});
        }
      }
      else if (sender.Equals(Stack_Ido))
      {
        Stack_UpDataBlank.IsVisible = false;
        Stack_UpData.IsVisible = false;
        // VipContenPage opens only when the prompt text is the VIP message set in 中间栏目点击. lbl_ok's
        // colour is changed and restored within this same call.
        if (lbl_text.Text.Equals("开通VIP才能去赚钱"))
        {
          lbl_ok.TextColor = Xamarin.Forms.Color.GreenYellow;
          ViewHelper.OpenPage(new VipContenPage());
          lbl_ok.TextColor = Xamarin.Forms.Color.Red;
          }
      }
      else if (sender.Equals(Stack_company))
      {
        Stack_company.IsVisible = false;
        Stack_login.IsVisible = false;
      }
      else if (sender.Equals(this.img_calclose))
      {
        Stack_back.IsVisible = false;
        Stack_caldata.IsVisible = false;
        Stack_caldata.Opacity = 1;
        await Stack_caldata.FadeTo(0, 400);
      }
      else if (sender.Equals(this.img_login))
      {
        // Slides the login panel back to its origin over 250 ms before hiding it and
        // Stack_company.
        await Stack_login.TranslateTo(0, 0, 250);

        Stack_company.IsVisible = false;
        Stack_login.IsVisible = false;
      }

    }
    #endregion
  }
}
