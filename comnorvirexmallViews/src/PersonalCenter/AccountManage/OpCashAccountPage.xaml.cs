/*
 * Adds, edits or deletes one withdrawal bank account for the logged-in member, depending on
 * OperationType: "add" means add, and any other value is treated as an update. OnAppearing sets
 * the title and, in update mode, prefills the fields from list and copies its ID and default flag.
 * It then loads the selectable bank names into a popup list. Submit posts form-encoded fields to
 * addBank through a callback or to updateBank by awaiting the call; on a "return" of 200 it shows
 * success and closes the page. One shared tap recognizer dispatches by sender to close the page,
 * hide the popup or delete by id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using com.norvirex.mall.Helpers;
using com.norvirex.mall.Services;
using com.norvirex.mall.Models;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace com.norvirex.mall.Views.PersonalCenter.AccountManage
{
    public partial class OpCashAccountPage : ContentPage
    {
        TapGestureRecognizer tgr = new TapGestureRecognizer();

        /// <summary>
        /// Platform HUD resolved through DependencyService, used for toasts and success or error
        /// messages; it is dismissed when the bank list arrives and when the page disappears.
        /// </summary>
        iHUD ihud = DependencyService.Get<iHUD>();

        /// <summary>
        /// 类型 add 添加 update 修改
        /// </summary>
        public string OperationType { get; set; }

        /// <summary>
        /// Record handed over by the list page; OnAppearing and the update branch read it whenever
        /// OperationType is not "add".
        /// </summary>
        public MemberBank list { get; set; }

        /// <summary>
        /// 银行卡列表
        /// </summary>
        public List<Bank> bankList = new List<Bank>();

        /// <summary>
        /// Filled from list.ID only in update mode; it stays empty in add mode, which makes delete
        /// stop with a toast.
        /// </summary>
        string id = string.Empty;
        /// <summary>
        /// Default-account switch, preset from list.IsDefault and toggled by the radio; submit
        /// sends it as IsDefault "1" or "0".
        /// </summary>
        public bool flag;

        public OpCashAccountPage()
        {
            InitializeComponent();

            if (Common.IsIphoneX())
            {
                Padding = new Thickness(0, 35, 0, 15);
            }

            NavigationPage.SetHasNavigationBar(this, false);

            btn_Submit.Clicked += Btn_Submit_Clicked;

            //注册一个Gesture,用来返回跳转页面
            tgr.Tapped += Tgr_Tapped;
            // One recognizer is shared by three views, and Tgr_Tapped tells them apart by
            // comparing sender.
            st_top.GestureRecognizers.Add(tgr);
            img_Close.GestureRecognizers.Add(tgr);
            lbl_DeleteBank.GestureRecognizers.Add(tgr);

            //listView——绑定事件
            listView_Blank.ItemTapped += ListView_Blank_ItemTapped;
        }

        /// <summary>
        /// 点击Blank列表项
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ListView_Blank_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            var item = (Bank)e.Item;

            // Only the bank name is kept; submit later reads the chosen bank back from
            // lbl_Bank.Text.
            this.lbl_Bank.Text = item.BankName;

            //隐藏窗口
            st_fenxiang.IsVisible = false;
            st_top.IsVisible = false;
        }

        /// <summary>
        /// 提交表单
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async void Btn_Submit_Clicked(object sender, EventArgs e)
        {
            string _memloginid = LoginClass.Login_MemLoginID;

            string IsDefault = string.Empty;

            if (flag == true)
            {
                IsDefault = "1";
            }
            else
            {
                IsDefault = "0";
            }

            // Any value other than "add", including null, takes the update branch, which reads
            // list.ID.
            if (OperationType == "add")
            {
                //验证是否为空
                if ((!string.IsNullOrWhiteSpace(ety_Name.Text)) && (!string.IsNullOrWhiteSpace(ety_Account.Text)))
                {
                    AsyncMsg msg = new AsyncMsg();
                    string name = ety_Name.Text.Trim();
                    string bank = lbl_Bank.Text.Trim();
                    string account = ety_Account.Text.Trim();
                    string url = Common.appDomain + "account/addBank";
                    // Fields are joined as key=value pairs with &. For example, bank X, card 123,
                    // default on and name Li give
                    // "memloginid=<id>&BankName=X&BankCardID=123&IsDefault=1&RealName=Li".
                    string content = "memloginid=" + LoginClass.Login_MemLoginID + "&BankName=" + bank + "&BankCardID=" + account + "&IsDefault=" + IsDefault + "&RealName=" + name;

                    msg.Completion += (senders, ee) =>
                    {
                        JObject results = NetHelper.LoadTryTwo(senders.ToString());

                        // Only a "return" of 200 counts as success; 404 shows a plain failure, and
                        // any other code shows an interface-error message.
                        if ((!string.IsNullOrEmpty(results.ToString())) && (results["return"].ToString() == "200"))
                        {
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                ihud.Show_Success("添加提现账户成功！");

                                ViewHelper.RemovePage(this);
                                ViewHelper.ClosePage();
                            });
                        }
                        else if (results["return"].ToString() == "404")
                        {
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                ihud.Show_Error("添加提现账户失败！");
                            });
                        }
                        else
                        {
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                ihud.Show_Error("添加提现账户接口异常！");
                            });
                        }
                    };

                    NetHelper.Post_FormData(url, content, msg);
                }
                else
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        ihud.Show_Toast("请输入持卡人姓名、卡号信息！");
                    });
                }
            }
            else
            {
                //验证是否为空
                if ((!string.IsNullOrWhiteSpace(ety_Name.Text)) && (!string.IsNullOrWhiteSpace(ety_Account.Text)))
                {
                    string name = ety_Name.Text.Trim();
                    string bank = lbl_Bank.Text.Trim();
                    string account = ety_Account.Text.Trim();

                    string url = Common.appDomain + "account/updateBank";
                            // Same fields as the add request, plus the record's id so the server
                            // knows which account to change.
                            string content = "memloginid=" + LoginClass.Login_MemLoginID + "&id=" + list.ID +
                                             "&BankName=" + bank + "&BankCardID=" + account + "&IsDefault=" + IsDefault + "&RealName=" + name;

                    // Unlike the add branch, this awaits the response string from Post_FormData
                    // directly instead of using an AsyncMsg callback.
                    JObject results = NetHelper.LoadTryTwo(await NetHelper.Post_FormData(url, content));

                    if ((!string.IsNullOrEmpty(results.ToString())) && (results["return"].ToString() == "200"))
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            ihud.Show_Success("修改提现账户成功！");

                            ViewHelper.RemovePage(this);
                            ViewHelper.ClosePage();
                        });
                    }
                    else if (results["return"].ToString() == "404")
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            ihud.Show_Error("修改提现账户失败！");
                        });
                    }
                    else
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            ihud.Show_Error("修改提现账户接口异常！");
                        });
                    }
                }
                else
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        ihud.Show_Toast("请输入持卡人姓名、卡号信息！");
                    });
                }
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            if (OperationType == "add")
            {
                lbl_Title.Text = "添加提现账户";
                lbl_Bank.TextColor = Color.Silver;
            }
            else
            {
                lbl_Title.Text = "修改提现账户";
                lbl_Bank.TextColor = Color.Black;

                //数据显示
                ety_Name.Text = list.RealName;
                lbl_Bank.Text = list.BankName;
                ety_Account.Text = list.BankCardID;

                id = list.ID.ToString();

                //默认地址 1是;0否
                if (list.IsDefault == 1)
                {
                    img_Default.Source = "Radio_Checked.png";
                    flag = true;
                }
            }
            // The bank list is fetched on every appearance, in both modes.
            LoadBank();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            // Hides any HUD still showing when the user leaves the page.
            Device.BeginInvokeOnMainThread(() =>
            {
                ihud.Dismiss();
            });
        }

        /// <summary>
        /// 类别选择
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        void OnTap_Bank_Tapped(object sender, EventArgs args)
        {
            //显示窗口
            st_top.IsVisible = true;
            // st_top is also registered with the tap recognizer, so tapping it hides both views
            // again.
            st_fenxiang.IsVisible = true;
        }

        private void Tgr_Tapped(object sender, EventArgs e)
        {
            //返回
            if (sender.Equals(img_Close))
            {
                ViewHelper.ClosePage();
            }

            //关闭列表弹出框
            if (sender.Equals(st_top))
            {
                //隐藏窗口
                st_top.IsVisible = false;
                st_fenxiang.IsVisible = false;
            }

            //删除银行卡
            if (sender.Equals(lbl_DeleteBank))
            {
                // Add mode never sets id, so delete stops here with a toast before any request is
                // made.
                if (string.IsNullOrEmpty(id))
                {
                    ihud.Show_Toast("还没有添加银行卡，还不能删除哦");
                    return;
                }

                AsyncMsg msg = new AsyncMsg();
                string url = Common.appDomain + "account/deleteBank/";
                // Deletes by the record id taken from list in OnAppearing, together with the
                // member login ID.
                string content = "MemLoginId=" + LoginClass.Login_MemLoginID + "&id=" + id;

                msg.Completion += (obj, ee) =>
                    {
                        // Success is decided by whether the raw response text contains "200"
                        // anywhere, not by parsing a return field.
                        if (obj.ToString().Contains("200"))
                        {
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                ihud.Show_Success("删除成功");
                                ViewHelper.ClosePage();
                            });
                        }
                        else
                        {
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                ihud.Show_Error("删除失败");
                            });
                        }
                    };

                NetHelper.Post_FormData(url, content, msg);
            }
        }

        /// <summary>
        /// 默认单击事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        void OnTap_Radio_Tapped(object sender, EventArgs args)
        {
            //是 否
            if (flag == false)
            {
                img_Default.Source = "Radio_Checked.png";
                flag = true;
            }
            else
            {
                img_Default.Source = "Radio_Unchecked.png";
                flag = false;
            }
        }

        /// <summary>
        /// 加载银行卡
        /// </summary>
        private void LoadBank()
        {
            AsyncMsg msg = new AsyncMsg();

            string url = Common.appDomain + "GetBanklist";

            msg.Completion += (sender, ee) =>
            {
                JObject results = NetHelper.LoadTryTwo(sender.ToString());

                // Bank entries are read from the response's "ImageList" field.
                List<Bank> bank = JsonConvert.DeserializeObject<List<Bank>>(results["ImageList"].ToString());

                //数据显示
                Device.BeginInvokeOnMainThread(() => {
                    listView_Blank.ItemsSource = bank;
                    // Dismissing the HUD here clears any loading indicator once the list is bound.
                    ihud.Dismiss();
                });
            };

            NetHelper.GetStringByUrl(url, msg);
        }
    }
}
