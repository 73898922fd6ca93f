/*
 * Shows the signed-in member's shipping addresses in a list and lets them add, edit or delete
 * entries. LoadData fetches the list when the page appears, and again whenever an OperationPage
 * opened for adding or editing raises its pushData callback. Server replies arrive in AsyncMsg
 * completion handlers, so UI changes and HUD messages are sent back with
 * Device.BeginInvokeOnMainThread. A successful delete removes the matching item from the bound
 * collection instead of reloading, so the list updates without another request.
 */
using com.norvirex.mall.Controls;
using com.norvirex.mall.Helpers;
using com.norvirex.mall.Models;
using com.norvirex.mall.Services;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace com.norvirex.mall.Views.PersonalCenter.AddressManage
{
    public partial class AddressPage : ContentPage
    {
        /// <summary>
        /// Backing store for QueryData; it stays null until QueryData is first read or a load
        /// replaces it.
        /// </summary>
        ObservableCollection<MemberAddress> _QueryData;
        private ObservableCollection<MemberAddress> QueryData
        {
            get
            {
                if (_QueryData == null)
                {
                    _QueryData = new ObservableCollection<MemberAddress>();
                }
                return _QueryData;
            }
            set
            {
                // Assigning a new collection rebinds the list view, while changes to the current
                // collection, as in OnDelete, reach the view through ObservableCollection
                // notifications.
                _QueryData = value;
                listView.ItemsSource = _QueryData;
                OnPropertyChanged("QueryData");
            }
        }
        public AddressPage()
        {
            InitializeComponent();
            // Adds 35 of top padding and 15 of bottom padding on iPhone X class devices.
            if (Common.IsIphoneX())
            {
                Thickness tk = new Thickness();
                tk.Left = 0;
                tk.Right = 0;
                tk.Top = 35;
                tk.Bottom = 15;
                this.Padding = tk;
            }
            NavigationPage.SetHasNavigationBar(this, false);
            lbl_Title.Text = "管理收货地址";
            tgr.Tapped += Tgr_Tapped;
            img_Close.GestureRecognizers.Add(tgr);
            btn_AddAddress.Clicked += Btn_AddAddress_Clicked;
            // Clearing the selection at once keeps rows from staying highlighted and lets the same
            // row raise ItemSelected again.
            listView.ItemSelected += (sender, e) =>
            {
                listView.SelectedItem = null;
            };
        }

        private void Tgr_Tapped(object sender, EventArgs e)
        {
            // Only taps whose sender is the close image close the page.
            if (sender.Equals(img_Close))
            {
                ViewHelper.ClosePage();
            }
        }

        private void Btn_AddAddress_Clicked(object sender, EventArgs e)
        {
            OperationPage op = new OperationPage();
            op.OperationType = "add";
            // The list is reloaded once the add page reports a change through pushData.
            op.pushData += () =>
            {
                LoadData();
            };
            ViewHelper.OpenPage(op, false, false);
        }

        iHUD ihud = DependencyService.Get<iHUD>();
        TapGestureRecognizer tgr = new TapGestureRecognizer();
        bool loadLocker = true;
        protected override void OnAppearing()
        {
            base.OnAppearing();
            if (loadLocker)
            {
                LoadData();
                loadLocker = true;
            }
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            Device.BeginInvokeOnMainThread(() =>
            {
                ihud.Dismiss();
            });
        }

        /// <summary>
        /// Requests the address list for the current member and replaces QueryData with it. An
        /// empty result leaves QueryData untouched, so rows already shown stay and only a status
        /// message appears.
        /// </summary>
        void LoadData()
        {
            AsyncMsg am = new AsyncMsg();
            string memloginid = LoginClass.Login_MemLoginID.ToString();
            string url = Common.appDomain + "address/" + memloginid;
            if (url == null)
            {
                url = "";
            }
            am.Completion += (senders, ee) =>
            {
                // The reply must contain an AddressList array, whose JSON text is deserialised
                // into MemberAddress objects.
                JObject result = NetHelper.LoadTryTwo(senders.ToString());
                var list = JsonConvert.DeserializeObject<List<MemberAddress>>(result["AddressList"].ToString());

                ObservableCollection<MemberAddress> MemberAddressCollection = new ObservableCollection<MemberAddress>(list);
                if (list.Count > 0)
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        QueryData = MemberAddressCollection;
                        ihud.Dismiss();
                    });
                }
                else
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        ihud.Show_StatusMessage("没有收货地址");
                        ihud.Dismiss();
                    });
                }
            };
            NetHelper.GetStringByUrl(url, am);
        }

        /// <summary>
        /// The button's CommandParameter must turn into a Guid string, or Guid.Parse throws; every
        /// row with that Guid is handed to the edit page as a list.
        /// </summary>
        void OnEdit(object sender, EventArgs args)
        {
            Button button = sender as Button;
            var getGuid = button.CommandParameter;
            Guid g = Guid.Parse(getGuid.ToString());
            var query = QueryData.Where(t => t.Guid == g);
            OperationPage optpage = new OperationPage();
            optpage.OperationType = "update";
            optpage.list = query.ToList();
            optpage.pushData += () =>
            {
                LoadData();
            };
            ViewHelper.OpenPage(optpage, false, false);
        }

        void OnDelete(object sender, EventArgs args)
        {
            AsyncMsg am = new AsyncMsg();
            string memloginid = LoginClass.Login_MemLoginID.ToString();

            Button button = sender as Button;
            var getGuid = button.CommandParameter;

            // The address Guid goes in the path and the member id goes in the query string.
            string url = Common.appDomain + "address/del/" + getGuid + "?memloginid=" + memloginid;
            Device.BeginInvokeOnMainThread(() =>
            {
                ihud.Show_Toast("删除中...");
            });
            am.Completion += (senders, ee) =>
            {
                JObject result = NetHelper.LoadTryTwo(senders.ToString());
                Device.BeginInvokeOnMainThread(() =>
                {
                    ihud.Dismiss();
                });
                // Return code 200 means deleted, 417 means the server refused, and any other code
                // is reported as an interface error.
                if (!string.IsNullOrEmpty(result.ToString()) && result["return"].ToString() == "200")
                {
                    foreach (var item in QueryData)
                    {
                        // This cast requires CommandParameter to be a boxed Guid, whereas OnEdit
                        // parses its string form.
                        if (item.Guid == (Guid)getGuid)
                        {
                            QueryData.Remove(item);
                            // Stopping right after the removal matters, because continuing a
                            // foreach over a modified ObservableCollection throws
                            // InvalidOperationException.
                            break;
                        }
                    }
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        ihud.Show_Success("删除收货地址成功！");
                    });
                }
                else if (result["return"].ToString() == "417")
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        ihud.Show_Error("删除收货地址失败！");
                    });
                }
                else
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        ihud.Show_Error("删除收货地址接口异常！");
                    });
                }
            };
            // On request failure the deleting toast is cleared and a network error toast is shown.
            am.Cancel += (tagee, exee) =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    ihud.Dismiss();
                    ihud.Show_Toast("网络错误，请连接网络重试");
                });
            };
            NetHelper.GetStringByUrl(url, am);
        }
    }
}
