/*
 * Drives a shipping-address form that is used to add an address, edit one, or claim a free product
 * with a chosen spec. OnAppearing reads OperationType and either prefills the form from list[0],
 * fetches the member's default address, or also loads the product's spec rows. A three-level
 * region picker fills lbl_Area and lbl_AreaCode, and a spec picker keeps the spec string in step
 * with the spec rows. Btn_Submit_Clicked validates the fields and sends a GET to addressnew. In
 * claim mode, a successful save is chained into a second request that claims the product. Server
 * replies arrive on AsyncMsg.Completion, and every UI change is marshalled back with
 * Device.BeginInvokeOnMainThread.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using com.norvirex.mall.Controls;
using com.norvirex.mall.Helpers;
using com.norvirex.mall.Models;
using com.norvirex.mall.Services;
using com.norvirex.mall.ViewModels;
using com.norvirex.mall.Views.ImagePage;
using Region = com.norvirex.mall.Models.Region;

namespace com.norvirex.mall.Views.PersonalCenter.AddressManage
{
    public partial class OperationPage : ContentPage
    {
        /// <summary>
        /// Backing store for the regions currently in listView; replaced wholesale by each LoadArea
        /// response.
        /// </summary>
        List<Region> _RegionList;
        /// <summary>
        /// Lazily creates an empty list so OnTap_Area_Tapped can test Count before any region
        /// request has returned, without a null check.
        /// </summary>
        List<Region> RegionList
        {
            get
            {
                if (_RegionList == null)
                {
                    _RegionList = new List<Region>();
                }
                return _RegionList;
            }
            set
            {
                _RegionList = value;
            }
        }
        /// <summary>
        /// Chooses the title and loading in OnAppearing and the branch in Btn_Submit_Clicked:
        /// "add", "viptask", "Free", or anything else for edit. It must be non-null before the page
        /// appears, because the later comparisons call Equals on it.
        /// </summary>
        public string OperationType { get; set; }
        /// <summary>
        /// Holds the address being edited at index 0. Edit mode and the non-default Free path read
        /// list[0], and DefaultAddress replaces it with a one-element list.
        /// </summary>
        public List<MemberAddress> list { get; set; }
        /// <summary>
        /// Product guid used to fetch the spec list and sent as productguid when claiming.
        /// </summary>
        public string GuidData = string.Empty;
        public string type = string.Empty;
        /// <summary>
        /// Passed unchanged, with GuidData, to the FreeimagePage opened after a successful claim.
        /// </summary>
        public string imgData = string.Empty;
        public string imgurl = string.Empty;

        /// <summary>
        /// Comma-joined chosen spec values, one per spec row in row order, sent as the spec
        /// parameter of the claim request.
        /// </summary>
        string spec = string.Empty;
        /// <summary>
        /// Id of the last region tapped. OnTap_Area_Tapped passes it to LoadArea when no region
        /// list is loaded yet; it starts as "0", the same id lbl_one requests for the first level.
        /// </summary>
        string code = "0";
        /// <summary>
        /// Sent as the id parameter when a new address is created rather than an existing Guid
        /// being updated.
        /// </summary>
        int AddresDefault = -1;
        /// <summary>
        /// IsDefault flag sent with every save, 1 or 0. The red colour on img_Default marks 1 and
        /// the grey colour marks 0.
        /// </summary>
        int id = 1;
        /// <summary>
        /// Set to "Default" by DefaultAddress when the member has no default address. Submit then
        /// creates an address with AddresDefault instead of updating list[0].Guid.
        /// </summary>
        string addresstype = string.Empty;
        /// <summary>
        /// When "add", tapping the default toggle can only switch it on, and a successful add
        /// closes the page instead of calling pushData.
        /// </summary>
        public string order = string.Empty;
        /// <summary>
        /// One recognizer shared by the three level labels and the st_top overlay; Tap_Tapped tells
        /// them apart by sender.
        /// </summary>
        TapGestureRecognizer tap = new TapGestureRecognizer();
        iHUD ihud = DependencyService.Get<iHUD>();
        /// <summary>
        /// Callback run after a successful add or edit, just before the page is removed. The add
        /// path without order "add" and the edit path call it unguarded, so callers must set it.
        /// </summary>
        public System.Action pushData;

        /// <summary>
        /// Shared by Stack_Default and img_Close; Tgr_Tapped branches on which one raised the tap.
        /// </summary>
        TapGestureRecognizer tgr = new TapGestureRecognizer();
        /// <summary>
        /// Adds top padding on iPhone X screens, hides the navigation bar and wires every handler.
        /// The recognizers are attached to views here, so one handler instance serves all of them.
        /// </summary>
        public OperationPage()
        {
            InitializeComponent();
            if (Common.IsIphoneX())
            {
                this.Padding = new Thickness(0, 35, 0, 15);
            }
            NavigationPage.SetHasNavigationBar(this, false);
            //取消
            btn_Cancel.Clicked += Btn_Cancel_Clicked;
            //确定
            btn_Submit.Clicked += Btn_Submit_Clicked;
            Stack_Default.GestureRecognizers.Add(tgr);
            tap.Tapped += Tap_Tapped;
            lbl_one.GestureRecognizers.Add(tap);
            lbl_two.GestureRecognizers.Add(tap);
            lbl_three.GestureRecognizers.Add(tap);
            st_top.GestureRecognizers.Add(tap);
            listView.ItemTapped += ListView_ItemTapped;
            list_spec.ItemTapped += List_spec_ItemTapped;
            tgr.Tapped += Tgr_Tapped;
            img_Close.GestureRecognizers.Add(tgr);
        }

        /// <summary>
        /// Records a new value picked from list_spec and rebuilds spec. Each child of
        /// Stack_SpecificationList is a row StackLayout of [name label, value label] built by
        /// LoadSpec. For rows Color=Red and Size=M, picking Size=L gives spec "Red,L".
        /// </summary>
        private void List_spec_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            Specification model = e.Item as Specification;
            spec = string.Empty;
            for (int i = 0; i < Stack_SpecificationList.Children.Count; i++)
            {
                StackLayout ss = Stack_SpecificationList.Children[i] as StackLayout;
                // Every row contributes its current value label, so untouched rows keep their
                // earlier choice in the rebuilt string.
                string value = ((Label)ss.Children[1]).Text;
                if (((Label)ss.Children[0]).Text.Equals(model.SpecName))
                {
                    // The local value is updated at once so spec is correct even though the label
                    // text changes later on the main thread.
                    value = model.SpecValueName;
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        ((Label)ss.Children[1]).Text = model.SpecValueName;
                        // Choosing a value also closes the overlay and the spec list.
                        st_top.IsVisible = false;
                        st_spec.IsVisible = false;
                    });
                }
                spec = spec + value + ",";
            }
            // Drops the trailing comma. This needs at least one row, or Substring is given a
            // length of -1.
            spec = spec.Substring(0, spec.Length - 1);
        }

        /// <summary>
        /// Validates the form and saves the address, with four paths chosen by OperationType (and,
        /// in claim mode, by addresstype). Every request is a GET built by string concatenation,
        /// with user text passed through Uri.EscapeDataString. The outcome is read from the
        /// "return" code in the reply's JSON.
        /// </summary>
        void Btn_Submit_Clicked(object sender, EventArgs e)
        {
            // Claim mode saves the address first and only then requests the product. A new address
            // is created when there is no default address, and the default address is updated
            // otherwise.
            if (OperationType == "Free")
            {
                if (addresstype.Equals("Default"))
                {
                    #region 领取商品新增收货地址
                    // Blank or whitespace-only name, phone or detailed address stops the submit
                    // with a toast, before any request is sent.
                    if (string.IsNullOrWhiteSpace(ety_Name.Text) || string.IsNullOrWhiteSpace(ety_Phone.Text) || string.IsNullOrWhiteSpace(ety_Address.Text))
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            ihud.Show_Toast("请输入收货人、手机号、详细地址！");
                        });
                        return;
                    }
                    else if (!Common.IsTelphone(ety_Phone.Text))
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            ihud.Show_Toast("手机格式错误，请重新输入！");
                        });
                        return;
                    }
                    string strName = ety_Name.Text.Trim();
                    string strPhone = ety_Phone.Text.Trim();
                    string strAreaCode = lbl_AreaCode.Text.Trim();
                    string strAddress = ety_Address.Text.Trim();
                    string strMemLoginID = LoginClass.Login_MemLoginID;
                    string strAreaValue = lbl_Area.Text.Trim() + "|" + strAreaCode;

                    AsyncMsg dm = new AsyncMsg();
                    // Creates a new address: id is AddresDefault, and IsDefault takes the current
                    // id flag.
                    string strmsg = Common.appDomain + "addressnew/?id=" +  Convert.ToString(AddresDefault) + "&NAME=" + Uri.EscapeDataString(strName) + "&Address=" + Uri.EscapeDataString(strAddress) + "&Mobile=" + Uri.EscapeDataString(strPhone) + "&MemLoginID=" +
                           strMemLoginID + "&AddressCode=" + Uri.EscapeDataString(strAreaCode) + "&AddressValue=" + Uri.EscapeDataString(lbl_Area.Text.Trim())
                           + "&IsDefault=" + id;
                    // The sender is the raw response text, parsed by NetHelper.LoadTryTwo. A
                    // return code of 201 continues to the claim, 417 reports the save failed, and
                    // any other code reports an interface error.
                    dm.Completion += (senders, ee) =>
                    {
                        JObject results = NetHelper.LoadTryTwo(senders.ToString());
                        if (!string.IsNullOrEmpty(results.ToString()))
                        {
                            if (results["return"].ToString() == "201")
                            {
                                AsyncMsg ams = new AsyncMsg();
                                // The address parameter joins the area text and the detailed
                                // address with no separator, for example "P,C,D" + "Room 1" gives
                                // "P,C,DRoom 1".
                                string urls = Common.appDomain + "FreenaProduct/ReceiveFreeNaProduct20171101/?MemLoginID=" + LoginClass.Login_MemLoginID + "&productguid=" + GuidData + "&recivename=" + Uri.EscapeDataString(strName) +
                             "&mobile=" + Uri.EscapeDataString(strPhone) + "&address=" + Uri.EscapeDataString(lbl_Area.Text.Trim() + strAddress) + "&spec=" + Uri.EscapeDataString(spec);
                                // Second-stage handler for the claim reply.
                                ams.Completion += (tagess, eee) =>
                                {
                                    JObject messages = NetHelper.LoadTryTwo(tagess.ToString());
                                    // The raw body is tested for emptiness only after parsing. A
                                    // non-empty body falls through to the Data checks.
                                    if (string.IsNullOrEmpty(tagess.ToString()))
                                    {
                                        Device.BeginInvokeOnMainThread(() =>
                                        {
                                            ihud.Show_Toast("对不起，领取商品失败");
                                        });
                                        return;
                                    }
                                    else
                                    {
                                        // Data is matched by substring, in order: "200" opens the
                                        // success page, "400" or "error" shows a failure toast,
                                        // and any other text shows nothing.
                                        if (messages["Data"].ToString().Contains("200"))
                                        {
                                            Device.BeginInvokeOnMainThread(() =>
                                            {
                                                // Opens the success image page first and then
                                                // removes this page, so the user lands on the result
                                                // instead of returning to the form.
                                                ViewHelper.OpenPage(new FreeimagePage { type = "success", GuidData = GuidData, imgData = imgData, imgurl = imgurl }, false);
                                                ViewHelper.RemovePage(this);
                                            });
                                        }
                                        else if (messages["Data"].ToString().Contains("400"))
                                        {
                                            Device.BeginInvokeOnMainThread(() =>
                                            {
                                                ihud.Show_Toast("对不起，领取商品失败");
                                            });
                                        }
                                        else if (messages["Data"].ToString().Contains("error"))
                                        {
                                            Device.BeginInvokeOnMainThread(() =>
                                            {
                                                ihud.Show_Toast("对不起，领取商品失败");
                                            });
                                        }
                                    }
                                };
                                NetHelper.GetStringByUrl(urls, ams);
                            }
                            else if (results["return"].ToString() == "417")
                            {
                                Device.BeginInvokeOnMainThread(() =>
                                {
                                    ihud.Show_Error("新增收货地址失败！");
                                });
                            }
                            else
                            {
                                Device.BeginInvokeOnMainThread(() =>
                                {
                                    ihud.Show_Error("添加收货地址接口异常！");
                                });
                            }
                        }
                    };
                    NetHelper.GetStringByUrl(strmsg, dm);
                    #endregion
                }
                else
                {
                    // Claim mode with an existing default address updates list[0], which
                    // DefaultAddress filled on the main thread. If the reply has not arrived yet,
                    // list may still be unset here.
                    if (string.IsNullOrWhiteSpace(ety_Name.Text) || string.IsNullOrWhiteSpace(ety_Phone.Text) || string.IsNullOrWhiteSpace(ety_Address.Text))
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            ihud.Show_Toast("请输入收货人、手机号、详细地址！");
                        });
                        return;
                    }
                    else if (!Common.IsTelphone(ety_Phone.Text))
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            ihud.Show_Toast("手机格式错误，请重新输入！");
                        });
                        return;
                    }
                    AsyncMsg asyncs = new AsyncMsg();
                    string Name = ety_Name.Text.Trim();
                    string Phone = ety_Phone.Text.Trim();
                    string AreaCode = lbl_AreaCode.Text.Trim();
                    string Address = ety_Address.Text.Trim();
                    string MemLoginID = LoginClass.Login_MemLoginID;
                    string AreaValue = lbl_Area.Text.Trim() + "|" + AreaCode;

                    // Updates by Guid, so the expected success code below is 200 rather than the
                    // 201 used when creating.
                    string msg = Common.appDomain + "addressnew/?id=" + list[0].Guid + "&NAME=" + Uri.EscapeDataString(Name) + "&Address=" + Uri.EscapeDataString(Address) + "&Mobile=" + Uri.EscapeDataString(Phone) + "&MemLoginID=" +
                            MemLoginID + "&AddressCode=" + Uri.EscapeDataString(AreaCode) + "&AddressValue=" + Uri.EscapeDataString(lbl_Area.Text.Trim())
                            + "&IsDefault=" + id;
                    asyncs.Completion += (senders, ee) =>
                    {
                        JObject results = NetHelper.LoadTryTwo(senders.ToString());
                        if (!string.IsNullOrEmpty(results.ToString()))
                        {
                            // Only 200 leads on to the claim request; the claim handling that
                            // follows matches the create path.
                            if (results["return"].ToString() == "200")
                            {
                                AsyncMsg ams = new AsyncMsg();
                                string urls = Common.appDomain + "FreenaProduct/ReceiveFreeNaProduct20171101/?MemLoginID=" + LoginClass.Login_MemLoginID + "&productguid=" + GuidData + "&recivename=" + Uri.EscapeDataString(Name) +
                             "&mobile=" + Uri.EscapeDataString(Phone) + "&address=" + Uri.EscapeDataString(lbl_Area.Text.Trim() + Address) + "&spec=" + Uri.EscapeDataString(spec);
                                ams.Completion += (tagess, eee) =>
                                {
                                    JObject messages = NetHelper.LoadTryTwo(tagess.ToString());
                                    if (string.IsNullOrEmpty(tagess.ToString()))
                                    {
                                        Device.BeginInvokeOnMainThread(() =>
                                        {
                                            ihud.Show_Toast("对不起，领取商品失败");
                                        });
                                        return;
                                    }
                                    else
                                    {
                                        if (messages["Data"].ToString().Contains("200"))
                                        {
                                            Device.BeginInvokeOnMainThread(() =>
                                            {
                                                ViewHelper.OpenPage(new FreeimagePage { type = "success", GuidData = GuidData, imgData = imgData, imgurl = imgurl }, false);
                                                ViewHelper.RemovePage(this);
                                            });
                                        }
                                        else if (messages["Data"].ToString().Contains("400"))
                                        {
                                            Device.BeginInvokeOnMainThread(() =>
                                            {
                                                ihud.Show_Toast("对不起，领取商品失败");
                                            });
                                        }
                                        else if (messages["Data"].ToString().Contains("error"))
                                        {
                                            Device.BeginInvokeOnMainThread(() =>
                                            {
                                                ihud.Show_Toast("对不起，领取商品失败");
                                            });
                                        }
                                    }
                                };
                                NetHelper.GetStringByUrl(urls, ams);
                            }
                            else if (results["return"].ToString() == "417")
                            {
                                Device.BeginInvokeOnMainThread(() =>
                                {
                                    ihud.Show_Error("修改收货地址失败！");
                                });
                            }
                            else
                            {
                                Device.BeginInvokeOnMainThread(() =>
                                {
                                    ihud.Show_Error("修改收货地址接口异常！");
                                });
                            }
                        }
                    };
                    NetHelper.GetStringByUrl(msg, asyncs);
                }
            }
            else if (OperationType == "add")
            {
                #region "添加收货地址"
                // Add mode runs the same blank-field and phone-format checks before building the
                // request.
                if (string.IsNullOrWhiteSpace(ety_Name.Text) || string.IsNullOrWhiteSpace(ety_Phone.Text) || string.IsNullOrWhiteSpace(ety_Address.Text))
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        ihud.Show_Toast("请输入收货人、手机号、详细地址！");
                    });
                    return;
                }
                else if(!Common.IsTelphone(ety_Phone.Text)){
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        ihud.Show_Toast("手机格式错误，请重新输入！");
                    });
                    return;
                }
                AsyncMsg am = new AsyncMsg();
                string strName = ety_Name.Text.Trim();
                string strPhone = ety_Phone.Text.Trim();
                string strAreaCode = lbl_AreaCode.Text.Trim();
                string strAddress = ety_Address.Text.Trim();
                string strMemLoginID = LoginClass.Login_MemLoginID;
                string strAreaValue = lbl_Area.Text.Trim() + "|" + strAreaCode;

                // Creates an address with id AddresDefault, the same request as the claim-mode
                // create path.
                string strmsg = Common.appDomain + "addressnew/?id=" + Convert.ToString(AddresDefault) + "&NAME=" + Uri.EscapeDataString(strName) + "&Address=" + Uri.EscapeDataString(strAddress) + "&Mobile=" + Uri.EscapeDataString(strPhone) + "&MemLoginID=" +
                        strMemLoginID + "&AddressCode=" + Uri.EscapeDataString(strAreaCode) + "&AddressValue=" + Uri.EscapeDataString(lbl_Area.Text.Trim())
                        + "&IsDefault=" + id;
                am.Completion += (sender, e) =>
                {
                    JObject result = NetHelper.LoadTryTwo(sender.ToString());
                    if (!string.IsNullOrEmpty(result.ToString()))
                    {
                        // A return code of 201 counts as success for a new address.
                        if (result["return"].ToString() == "201")
                        {
                            // The lambda is async so it can wait without blocking the UI thread.
                            Device.BeginInvokeOnMainThread(async () =>
                            {
                                // Captures the page before the delay so RemovePage targets this
                                // instance after pushData has run.
                                var delpage = this;
                                // With order "add" the page just closes; otherwise it shows a
                                // success toast, waits 300 ms so the toast is visible, notifies
                                // the caller through pushData and removes itself.
                                if (order.Equals("add"))
                                {
                                    ViewHelper.ClosePage();
                                }
                                else
                                {
                                    ihud.Show_Success("新增收货地址成功！");
                                    await Task.Delay(300);
                                    pushData();
                                    ViewHelper.RemovePage(delpage);
                                }

                            });
                        }
                        else if (result["return"].ToString() == "417")
                        {
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                ihud.Show_Error("新增收货地址失败！");
                            });
                        }
                        else
                        {
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                ihud.Show_Error("添加收货地址接口异常！");
                            });
                        }
                    }
                };
                NetHelper.GetStringByUrl(strmsg, am);
                #endregion
            }
            else
            {
                #region "编辑收货地址"
                // The edit path, which also serves "viptask", checks only for blank fields; the
                // phone-format check used by the other paths is absent here.
                if (string.IsNullOrWhiteSpace(ety_Name.Text) || string.IsNullOrWhiteSpace(ety_Phone.Text) || string.IsNullOrWhiteSpace(ety_Address.Text))
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        ihud.Show_Toast("请输入收货人、手机号、详细地址！");
                    });
                    return;
                }
                AsyncMsg am = new AsyncMsg();
                string Name = ety_Name.Text.Trim();
                string Phone = ety_Phone.Text.Trim();
                string AreaCode = lbl_AreaCode.Text.Trim();
                string Address = ety_Address.Text.Trim();
                string MemLoginID = LoginClass.Login_MemLoginID;
                string AreaValue = lbl_Area.Text.Trim() + "|" + AreaCode;

                // When DefaultAddress found no default address (possible in viptask mode), the
                // request creates with AddresDefault; otherwise it updates list[0].Guid.
                string msg = Common.appDomain + "addressnew/?id=" + (addresstype.Equals("Default") ? Convert.ToString(AddresDefault) : list[0].Guid) + "&NAME=" + Uri.EscapeDataString(Name) + "&Address=" + Uri.EscapeDataString(Address) + "&Mobile=" + Uri.EscapeDataString(Phone) + "&MemLoginID=" +
                        MemLoginID + "&AddressCode=" + Uri.EscapeDataString(AreaCode) + "&AddressValue=" + Uri.EscapeDataString(lbl_Area.Text.Trim())
                        + "&IsDefault=" + id;
                am.Completion += (sender, e) =>
                {
                    JObject result = NetHelper.LoadTryTwo(sender.ToString());
                    if (!string.IsNullOrEmpty(result.ToString()))
                    {
                        // Accepts both 200 and 201 because the same request may update or create,
                        // depending on the id chosen above.
                        if (result["return"].ToString() == "200" || result["return"].ToString() == "201")
                        {
                            Device.BeginInvokeOnMainThread(async () =>
                            {
                                ihud.Show_Success("修改收货地址成功！");
                                await Task.Delay(300);
                                // pushData runs before ClosePage so the caller can refresh while
                                // this page is still on the stack.
                                pushData();
                                ViewHelper.ClosePage();
                            });
                        }
                        else if (result["return"].ToString() == "417")
                        {
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                ihud.Show_Error("修改收货地址失败！");
                            });
                        }
                        else
                        {
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                ihud.Show_Error("修改收货地址接口异常！");
                            });
                        }
                    }
                };
                NetHelper.GetStringByUrl(msg, am);
                #endregion
            }
        }

        /// <summary>
        /// Dismisses the dimmed overlay and the region picker without changing any selection.
        /// </summary>
        void Btn_Cancel_Clicked(object sender, EventArgs e)
        {
            st_top.IsVisible = false;
            st_fenxiang.IsVisible = false;

        }

        /// <summary>
        /// Runs on every appearance, so the default-address and spec requests are repeated each
        /// time the page is shown again.
        /// </summary>
        protected override void OnAppearing()
        {
            // Sets BindingContext to a Label whose HeightRequest is the screen width, so bindings
            // on the page resolve against that height.
            Label lbl = new Label();
            lbl.HeightRequest = App.ScreenWidth;
            this.BindingContext = lbl;
            if (OperationType == "add")
            {
                lbl_Title.Text = "添加收货地址";
            }
            else if (OperationType.Equals("viptask"))
            {
                lbl_Title.Text = "VIP领取商品";
                Fra_SpecificationList.IsVisible = false;
                DefaultAddress();
            }
            else if (OperationType.Equals("Free"))
            {
                lbl_Title.Text = "领取商品";
                Fra_SpecificationList.IsVisible = true;
                LoadSpec();
                DefaultAddress();
            }
            else
            {
                lbl_Title.Text = "修改收货地址";
                // Any other OperationType is treated as edit and needs list[0] to be set by the
                // caller.
                LoadData();
            }
        }


        protected override void OnDisappearing()
        {
            base.OnDisappearing();
        }


        /// <summary>
        /// Copies list[0] into the form. IsDefault 1 sets id to 1 and paints the toggle red; any
        /// other value sets id to 0 and paints it grey.
        /// </summary>
        void LoadData()
        {
            if (list[0].IsDefault.Equals(1))
            {
                img_Default.TextColor = Color.FromHex("#e94e46");
                id = 1;
            }
            else
            {
                img_Default.TextColor = Color.FromHex("#e4e4e4");
                id = 0;
            }
            ety_Name.Text = list[0].NAME;
            ety_Phone.Text = list[0].Mobile;
            lbl_Area.Text = list[0].AddressValue;
            ety_Address.Text = list[0].Address;
            lbl_AreaCode.Text = list[0].AddressCode;
        }

        /// <summary>
        /// Handles both img_Close and Stack_Default. The separate if statements mean each sender is
        /// checked even after the first match.
        /// </summary>
        void Tgr_Tapped(object sender, EventArgs e)
        {
            if (sender.Equals(img_Close))
            {
                ViewHelper.ClosePage();
            }
            if (sender.Equals(Stack_Default))
            {
                // With order "add" the default flag can only be turned on; in other cases each tap
                // flips id between 1 and 0.
                if (order.Equals("add"))
                {
                    img_Default.TextColor = Color.FromHex("#e94e46");
                    id = 1;
                }
                else
                {
                    if (id.Equals(1))
                    {
                        img_Default.TextColor = Color.FromHex("#e4e4e4");
                        id = 0;
                    }
                    else
                    {
                        img_Default.TextColor = Color.FromHex("#e94e46");
                        id = 1;
                    }
                }
            }
        }

        /// <summary>
        /// Steps through the three-level region picker. Levels 1 and 2 keep the tapped ID in the
        /// next label's ClassId and load its children into listView. Level 3 completes the choice.
        /// </summary>
        void ListView_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            Region model = e.Item as Region;
            if (model.CategoryLevel == 1)
            {
                lbl_one.Text = model.Name;
                lbl_two.Text = "请选择";
                lbl_one.TextColor = Color.FromHex("#363636");
                lbl_two.TextColor = Color.FromHex("#f3722e");
                lbl_three.TextColor = Color.FromHex("#363636");
                // Stored so a later tap on lbl_two can reload this region's children through
                // Tap_Tapped.
                lbl_two.ClassId = ((Region)(e.Item)).ID.ToString();

                code = ((Region)(e.Item)).ID.ToString();

                LoadArea(code);

            }
            else if (model.CategoryLevel == 2)
            {
                // The next label is made visible and highlighted in orange as the active level;
                // the others turn dark.
                lbl_two.IsVisible = true;
                lbl_two.Text = model.Name;
                lbl_three.Text = "请选择";
                lbl_one.TextColor = Color.FromHex("#363636");
                lbl_two.TextColor = Color.FromHex("#363636");
                lbl_three.TextColor = Color.FromHex("#f3722e");
                lbl_three.ClassId = ((Region)(e.Item)).ID.ToString();

                code = ((Region)(e.Item)).ID.ToString();

                LoadArea(code);

            }
            else if (model.CategoryLevel == 3)
            {
                lbl_three.IsVisible = true;
                lbl_three.Text = model.Name;

                code = ((Region)(e.Item)).ID.ToString();

                // Reloads the list of the level-2 region held in lbl_three.ClassId, so reopening
                // the picker shows the siblings of the chosen region.
                LoadArea(lbl_three.ClassId);
                lbl_AreaCode.Text = model.Code;
                // Area text joins the three names with commas, for example "P", "C", "D" gives
                // "P,C,D". The code sent as AddressCode comes from the level-3 Code, not from its
                // ID.
                lbl_Area.Text = lbl_one.Text + "," + lbl_two.Text + "," + lbl_three.Text;

                // Hides the picker list but leaves st_top visible.
                st_fenxiang.IsVisible = false;
            }
        }


        /// <summary>
        /// Lets the user step back to a level. lbl_one reloads the first level with id "0", and
        /// lbl_two or lbl_three reload from the parent ID saved in their ClassId. Tapping st_top
        /// closes the spec overlay.
        /// </summary>
        void Tap_Tapped(object sender, EventArgs e)
        {
            if (sender.Equals(lbl_one))
            {
                LoadArea("0");
                lbl_one.TextColor = Color.FromHex("#f3722e");
                lbl_two.TextColor = Color.FromHex("#363636");
                lbl_three.TextColor = Color.FromHex("#363636");
            }
            if (sender.Equals(lbl_two))
            {
                lbl_one.TextColor = Color.FromHex("#363636");
                lbl_two.TextColor = Color.FromHex("#f3722e");
                lbl_three.TextColor = Color.FromHex("#363636");

                // ClassId is empty until a region of the level above has been tapped, so that is
                // what LoadArea receives before any choice.
                string code = ((Label)sender).ClassId;
                LoadArea(code);
            }
            if (sender.Equals(lbl_three))
            {
                lbl_one.TextColor = Color.FromHex("#363636");
                lbl_two.TextColor = Color.FromHex("#363636");
                lbl_three.TextColor = Color.FromHex("#f3722e");

                string code = ((Label)sender).ClassId;
                LoadArea(code);

            }
            if (sender.Equals(st_top))
            {
                st_top.IsVisible = false;
                st_spec.IsVisible = false;
            }

        }

        /// <summary>
        /// Requests the child regions of the given id. The reply is parsed and bound on the main
        /// thread, replacing RegionList and listView's items.
        /// </summary>
        void LoadArea(string code)
        {
            AsyncMsg am = new AsyncMsg();
            string msg = Common.appDomain + "getaddressinfonew?id=" + code;
            am.Completion += (sender, e) =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    JObject results = NetHelper.LoadTryTwo(sender.ToString());
                    // Expects the JSON reply to have a Data array that deserializes into Region
                    // objects.
                    RegionList = JsonConvert.DeserializeObject<List<Region>>(results["Data"].ToString());
                    listView.ItemsSource = RegionList;

                });

            };
            NetHelper.GetStringByUrl(msg, am);

        }


        /// <summary>
        /// Opens the overlay and the region picker. A list is fetched only while RegionList is
        /// still empty; otherwise the last loaded list is shown again.
        /// </summary>
        void OnTap_Area_Tapped(object sender, EventArgs args)
        {
            st_top.IsVisible = true;
            st_fenxiang.IsVisible = true;

            if (RegionList.Count < 1)
            {
                lbl_one.TextColor = Color.FromHex("#f3722e");
                lbl_two.TextColor = Color.FromHex("#363636");
                lbl_three.TextColor = Color.FromHex("#363636");
                lbl_one.Text = "请选择";
                // code is "0" before any region is chosen, so the first open starts at the first
                // level.
                LoadArea(code);
            }
        }

        /// <summary>
        /// Loads the product's spec groups and builds one row per group from a name label and a
        /// value label defaulting to the first option. spec is seeded with those first options.
        /// With no groups, a single plain label is added and spec is left unchanged.
        /// </summary>
        void LoadSpec()
        {
            AsyncMsg asyncs = new AsyncMsg();
            string msg = Common.appDomain + "SpecificationList/" + GuidData;
            asyncs.Completion += (tages, ee) =>
            {
                // Parses the "SpecificationProudct" entries of the reply into a list; null or
                // empty both lead to the single-label case.
                var DataArr = NetHelper.LoadTry<SpecificationProudct>(tages, "SpecificationProudct");
                if (DataArr == null || DataArr.Count.Equals(0))
                {
                    Label lbl = new Label
                    {
                        Text = "默认规格",
                        TextColor = Color.Black,
                    };
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        Stack_SpecificationList.Children.Add(lbl);
                    });
                }
                else
                {
                    for (int i = 0; i < DataArr.Count; i++)
                    {
                        StackLayout stack = new StackLayout
                        {
                            BindingContext = DataArr[i],
                            Spacing = 5,
                        };
                        // Group name label; List_spec_ItemTapped matches it against the picked
                        // option's SpecName.
                        Label 大类 = new Label
                        {
                            Text = DataArr[i].SpecValueName,
                            TextColor = Color.Black,
                            FontSize = 14.0
                        };
                        // Current-value label, initially the group's first option, so each group
                        // needs at least one option here.
                        Label 小类 = new Label
                        {
                            Text = DataArr[i].Specification[0].SpecValueName,
                            TextColor = Color.Black,
                            FontSize = 14.0,
                            HorizontalOptions = LayoutOptions.FillAndExpand,
                            BackgroundColor = Color.FromHex("#e4e4e4")
                        };
                        // Seeds spec with the first option of each group, for example groups
                        // Color{Red,Blue} and Size{M} give "Red,M" after the trim.
                        spec = spec + DataArr[i].Specification[0].SpecValueName + ",";

                        // Rows are added on the main thread in the loop's order, which keeps the
                        // row order the same as the order of values in spec.
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            stack.Children.Add(大类);
                            stack.Children.Add(小类);
                            Stack_SpecificationList.Children.Add(stack);
                        });

                        // Each row gets its own recognizer, and the row's BindingContext carries
                        // the group model for the tap handler.
                        TapGestureRecognizer tagg = new TapGestureRecognizer();
                        stack.GestureRecognizers.Add(tagg);
                        tagg.Tapped += (sender, e) =>
                        {
                            SpecificationProudct model = (sender as StackLayout).BindingContext as SpecificationProudct;
                            // A group with one option shows a toast instead of opening a list with
                            // nothing else to choose.
                            if (model.Specification.Count.Equals(1))
                            {
                                Device.BeginInvokeOnMainThread(() =>
                                {
                                    ihud.Show_Toast("对不起，当前仅有一个规格");
                                });
                            }
                            else
                            {
                                list_spec.ItemsSource = model.Specification;
                                Device.BeginInvokeOnMainThread(() =>
                                {
                                    st_top.IsVisible = true;
                                    st_spec.IsVisible = true;
                                });
                            }
                        };
                    }
                    // Strips the trailing comma; this branch has at least one group, so the length
                    // is at least one.
                    spec = spec.Substring(0, spec.Length - 1);
                }
            };
            NetHelper.GetStringByUrl(msg, asyncs);

        }
        /// <summary>
        /// 获取会员的默认地址
        /// </summary>
        void DefaultAddress()
        {
            // Fetches the member's default address. With none, addresstype becomes "Default" and
            // the form stays empty, so submit creates an address. Otherwise the fields are filled
            // and list is replaced with that one address, which submit then updates by Guid.
            AsyncMsg am = new AsyncMsg();
            string strmsg = Common.appDomain + "getmemberaddressisdefault20171019/?GetMemberAddressIsDefault&MemLoginID=" + LoginClass.Login_MemLoginID;
            am.Completion += (senders1, ee1) =>
            {
                JObject resul1t = NetHelper.LoadTryTwo(senders1.ToString());
                // A null Data value deserializes to null, which selects the no-default path.
                MemberAddress model = (JsonConvert.DeserializeObject<MemberAddress>(resul1t["Data"].ToString()));
                if (model == null)
                {
                    addresstype = "Default";
                    return;
                }
                else
                {
                    // Field values and list are set together on the main thread, so list[0] is
                    // available to submit once the form shows the address.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        ety_Name.Text = model.NAME;
                        ety_Phone.Text = model.Mobile;
                        lbl_Area.Text = model.AddressValue;
                        ety_Address.Text = model.Address;
                        lbl_AreaCode.Text = model.AddressCode;
                        list = new List<MemberAddress>();
                        list.Add(model);
                    });
                }

            };
            NetHelper.GetStringByUrl(strmsg, am);
        }
    }

}
