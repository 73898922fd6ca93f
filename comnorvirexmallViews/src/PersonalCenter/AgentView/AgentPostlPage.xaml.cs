/*
 * This page lets a member withdraw their balance to an Alipay account or to a WeChat QR code. One
 * tap handler serves every tappable element and branches on the sender: it switches the payout
 * method, picks a QR image, opens an explanation page, clears the amount, closes the page, or
 * submits. Each time the page appears, the amount box is filled with the stored advance-payment
 * balance and the saved account details are fetched, which may supply a saved QR image URL. A
 * submit first checks the amount against the shown balance and then posts form data; a newly
 * picked image is uploaded first and the returned path is posted instead. PostState blocks a
 * second submit while one is running, and the rejection branches and request callbacks set it back
 * to true.
 */
using System;
using System.IO;
using Newtonsoft.Json.Linq;
using com.norvirex.mall.Controls;
using com.norvirex.mall.Helpers;
using com.norvirex.mall.Models;
using com.norvirex.mall.Services;
using com.norvirex.mall.Views.Pay;
using Plugin.Media;
using Plugin.Media.Abstractions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace com.norvirex.mall.Views.PersonalCenter.AgentView
{
    public partial class AgentPostlPage : ContentPage
    {
        /// <summary>
        /// A single recognizer is attached to every tappable view, so Tgr_Tapped has to tell the
        /// taps apart by comparing the sender.
        /// </summary>
        TapGestureRecognizer tgr = new TapGestureRecognizer();
        iHUD ihud = DependencyService.Get<iHUD>();
        iReduceImage ReduceImage= DependencyService.Get<iReduceImage>();
        /// <summary>
        /// Alipay and WeChat record the selected payout method; Alipay starts selected, and each
        /// selection branch sets one flag true and the other false.
        /// </summary>
        Boolean Alipay = true ;
        bool WeChat;
        /// <summary>
        /// Holds the QR image URL from the saved account data; the WeChat submit uses it only when
        /// no new image has been picked.
        /// </summary>
        string imgurl = string.Empty;
        /// <summary>
        /// Becomes true only when the image control requests the picked photo's stream, not at the
        /// moment of picking.
        /// </summary>
        bool isimage;
        /// <summary>
        /// Base64 text of the resized picked image, with '+' escaped, sent as the upload content.
        /// </summary>
        string imgByte = string.Empty;
        /// <summary>
        /// True when no submission is in progress; the submit branch clears it before validating.
        /// </summary>
        Boolean PostState = true;

        public AgentPostlPage()
        {
            InitializeComponent();
            // Adds top and bottom padding when Common.IsIphoneX reports such a device, since the
            // navigation bar is hidden below.
            if (Common.IsIphoneX())
            {
                Padding = new Thickness(0, 35, 0, 15);
            }
            NavigationPage.SetHasNavigationBar(this, false);

            // The handler is subscribed once and the same recognizer is added to all seven views.
            tgr.Tapped += Tgr_Tapped;
            img_Close.GestureRecognizers.Add(tgr);
            Stack_Alipay.GestureRecognizers.Add(tgr);
            Stack_WeChat.GestureRecognizers.Add(tgr);
            Grid_Submit.GestureRecognizers.Add(tgr);
            lbl_postimg.GestureRecognizers.Add(tgr);
            lbl_postExplain.GestureRecognizers.Add(tgr);
            img_closicon.GestureRecognizers.Add(tgr);
        }

        /// <summary>
        /// The branches are separate ifs rather than else-ifs, but a sender equals at most one of
        /// the compared views, so one branch runs per tap.
        /// </summary>
        async void Tgr_Tapped(object sender, EventArgs e)
        {
            if (sender.Equals(img_Close))
            {
                ViewHelper.ClosePage();
            }
            if (sender.Equals(Stack_Alipay))
            {
                img_Alipay.Source = "icon_Check.png";
                img_WeChat.Source = "icon_CarNoCheck.png";
                Stack_AlipayUpdata.IsVisible = true;
                Stack_WeChatUpdata.IsVisible = false;
                Alipay = true;
                WeChat = false;
            }
            if (sender.Equals(Stack_WeChat))
            {
                img_Alipay.Source = "icon_CarNoCheck.png";
                img_WeChat.Source = "icon_Check.png";
                Stack_AlipayUpdata.IsVisible = false;
                Stack_WeChatUpdata.IsVisible = true;
                Alipay = false;
                WeChat = true;
            }
            if (sender.Equals(Grid_Submit))
            {
                // A tap while a submission is still in progress falls to the else branch below and
                // is ignored.
                if (PostState)
                {
                    PostState = false;
                    // Rejects text that Common.IsNumber does not accept before any Convert call,
                    // and releases the guard so the user can correct it.
                    if (Common.IsNumber(ety_Number.Text) == false)
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            ihud.Show_Toast("请输入正确的金额");
                        });
                        PostState = true;
                        return;
                    }
                    string number = ety_Number.Text;
                    if (!string.IsNullOrWhiteSpace(number))
                    {
                        var resultone = Convert.ToDouble(number);
                        // The balance is read back from the label that OnAppearing filled, not
                        // from LoginClass directly.
                        var resulttwo = Convert.ToDouble(lbl_sum.Text);
                        // Only inputs that are not plain integers (for example "12.5") reach the
                        // inner check, which tests the already parsed double value.
                        if (!System.Text.RegularExpressions.Regex.IsMatch(number, @"^-?[1-9]\d*$|^0$"))
                        {
                            if (resultone <= 0)
                            {
                                Device.BeginInvokeOnMainThread(() =>
                                {
                                    ihud.Show_Toast("请输入正确的金额");
                                });
                                PostState = true;
                                return;
                            }
                        }
                        // Compares against the balance shown in lbl_sum using the parsed double
                        // values, so fractional amounts and balances are not rounded.
                        if (resultone > resulttwo)
                        {
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                ihud.Show_Toast("对不起，您输入的金额超出可提现金额");
                                PostState = true;
                            });
                            PostState = true;
                            return;
                        }
                        // Convert.ToInt32 rounds to the nearest integer, with ties going to even.
                        // With a balance of 0.3 and an amount of 0.2, the amount check above
                        // passes, but 0.3 rounds to 0, so the request is rejected here as having
                        // nothing to withdraw.
                        if (Convert.ToInt32(resulttwo) <= 0)
                        {
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                ihud.Show_Toast("对不起，您暂无可提现金额");
                                PostState = true;
                            });
                            PostState = true;
                            return;
                        }

                        // The Alipay path requires both the name and the account number; their
                        // text is concatenated as-is into the form body together with the member
                        // id and the amount.
                        if (Alipay)
                        {
                            if (!string.IsNullOrWhiteSpace(ety_AlipayName.Text) && !string.IsNullOrWhiteSpace(ety_AlipayNumber.Text))
                            {
                                AsyncMsg msg2 = new AsyncMsg();

                                string posturl = Common.appDomain + "yucunkuantixiantoalipay/";
                                string Postdata = "MemloginId=" + LoginClass.Login_MemLoginID + "&WithdrawPrice=" + ety_Number.Text +"&AliPayAccount="+ety_AlipayNumber.Text+ "&OwnerName="+ety_AlipayName.Text;

                                msg2.Completion += (Result, E) =>
                                {
                                    // Success is decided only by whether the response text
                                    // contains "200"; on success the page closes from the main
                                    // thread.
                                    if (Result.ToString().Contains("200"))
                                    {
                                        Device.BeginInvokeOnMainThread(() =>
                                        {
                                            ihud.Show_Toast("提交成功，请等待提现成功");
                                            ViewHelper.ClosePage();
                                            PostState = true;
                                        });

                                    }
                                    else
                                    {
                                        Device.BeginInvokeOnMainThread(() =>
                                        {
                                            ihud.Show_Toast("提交失败，请稍候重试");
                                            PostState = true;
                                        });
                                    }

                                };
                                NetHelper.Post_FormData(posturl, Postdata, msg2);
                            }
                            else
                            {
                                Device.BeginInvokeOnMainThread(() => {
                                    ihud.Show_Toast("支付宝的账号和姓名不能为空");
                                    PostState = true;

                                });
                            }
                        }
                        else if (WeChat)
                        {
                            // A newly picked image is first posted as JSON {"content": imgByte}.
                            // The ImgPath field of the reply then becomes the WeiXinQcrd value in
                            // a second form post, so the two requests run one after the other
                            // through nested callbacks.
                            if (isimage)
                            {
                                AsyncMsg msg1 = new AsyncMsg();
                                string PostImgurl = Common.appDomain + "ProductComment/WiXinQRcodeImgSave/";

                                msg1.Completion += (Result, E) =>
                                {
                                    // Any reply containing "error" counts as a failed upload; any
                                    // other reply is parsed and must carry an ImgPath field.
                                    if (Result.ToString().Contains("error"))
                                    {
                                        Device.BeginInvokeOnMainThread(() =>
                                        {
                                            ihud.Show_Toast("上传失败");
                                            PostState = true;
                                        });

                                    }
                                    else
                                    {
                                        JObject jsonGetVerify = NetHelper.LoadTryTwo(Result.ToString());
                                        string imgret = (jsonGetVerify["ImgPath"]).ToString();

                                        AsyncMsg msg2 = new AsyncMsg();

                                        string posturl = Common.appDomain + "/yucunkuantixiantoweixin";
                                        string Postdata = "MemloginId=" + LoginClass.Login_MemLoginID + "&WithdrawPrice=" + ety_Number.Text + "&WeiXinQcrd=" + imgret;

                                        msg2.Completion += (tage, E1) =>
                                        {
                                            if (tage.ToString().Contains("200"))
                                            {
                                                Device.BeginInvokeOnMainThread(() =>
                                                {
                                                    ihud.Show_Toast("提交成功，请等待提现成功");
                                                    ViewHelper.ClosePage();
                                                    PostState = true;
                                                });

                                            }
                                            else
                                            {
                                                Device.BeginInvokeOnMainThread(() =>
                                                {
                                                    ihud.Show_Toast("提交失败，请稍候重试");
                                                    PostState = true;
                                                });
                                            }

                                        };
                                        NetHelper.Post_FormData(posturl, Postdata, msg2);
                                    }
                                };
                                NetHelper.Post_Data(PostImgurl, "{\"content\":\"" + imgByte + "\"}", msg1);
                            }
                            else
                            {
                                // Without a newly picked image, the submit falls back to the QR
                                // URL that LoadAccountData stored; if neither is present, the user
                                // is asked to upload a picture.
                                if (!string.IsNullOrEmpty(imgurl))
                                {
                                    AsyncMsg msg2 = new AsyncMsg();

                                    string posturl = Common.appDomain + "yucunkuantixiantoweixin/";
                                    string Postdata = "MemloginId=" + LoginClass.Login_MemLoginID + "&WithdrawPrice=" + ety_Number.Text + "&WeiXinQcrd=" + imgurl;

                                    msg2.Completion += (tage, E1) =>
                                    {
                                        if (tage.ToString().Contains("200"))
                                        {
                                            Device.BeginInvokeOnMainThread(() =>
                                            {
                                                ihud.Show_Toast("提交成功，请等待提现成功");
                                                ViewHelper.ClosePage();
                                                PostState = true;
                                            });
                                        }
                                        else
                                        {
                                            Device.BeginInvokeOnMainThread(() =>
                                            {
                                                ihud.Show_Toast("提交失败，请稍候重试");
                                                PostState = true;
                                            });
                                        }

                                    };
                                    NetHelper.Post_FormData(posturl, Postdata, msg2);
                                }
                                else
                                {
                                    Device.BeginInvokeOnMainThread(() =>
                                    {
                                        Device.BeginInvokeOnMainThread(() =>
                                        {
                                            ihud.Show_Toast("请上传图片");
                                            PostState = true;
                                        });
                                    });
                                }
                            }

                        }
                    }
                    else
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            ihud.Show_Toast("请勿重新提交");
                        });
                    }
                   
                }
                else
                {
                    return;
                }
            }
           
            if (sender.Equals(lbl_postimg))
            {
                // Ends early with an alert when the device cannot pick photos.
                if (!CrossMedia.Current.IsPickPhotoSupported)
                {
                    await DisplayAlert("Photos Not Supported", ":( Permission not granted to photos.", "OK");
                    return;
                }
                // A cancelled pick returns null and leaves the previous image and flags unchanged.
                var file = await CrossMedia.Current.PickPhotoAsync(new PickMediaOptions { PhotoSize = PhotoSize.Medium });
                if (file == null)
                {
                    return;
                }
                else
                {
                    // StreamToBytes rewinds the stream after reading it, so the same stream can
                    // still be handed to the image control below.
                    var stream = file.GetStream();
                    byte[] bytearr = StreamToBytes(stream);

                    // The bytes are resized by the platform iReduceImage service with the
                    // arguments 400 and 600 before being Base64-encoded for the upload.
                    byte[] bytes= ReduceImage.ResizeImage(bytearr, 400, 600);
                    imgByte = ByteToBase64String(bytes);//图片用
                    // This lambda runs when the image control loads the source. It marks that an
                    // image was picked, disposes the media file, and returns the already-read
                    // stream.
                    img_Camera.Source = ImageSource.FromStream(() =>
                    {
                        isimage = true;
                        file.Dispose();
                        return stream;
                    });
                }
            }
            if (sender.Equals(lbl_postExplain))
            {
                // Opens PayPage in its "Explain" mode on an introduction page under
                // Common.wfxDomain.
                ViewHelper.OpenPage(new PayPage { Type = "Explain", url = Common.wfxDomain + "uploadIntroduction1.html" }, false, false);
            }
            if (sender.Equals(img_closicon))
            {
                // Clearing the amount leaves the balance label untouched, so the next submit still
                // compares against the same balance.
                Device.BeginInvokeOnMainThread(() =>
                {
                    ety_Number.Text = "";
                });
            }
        }
        /// <summary>
        /// Runs on every appearance, so returning to the page resets the amount to the full balance
        /// and reloads the account data.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();
            // The label serves only as the BindingContext, with sizes derived from
            // App.ScreenWidth; a width of 375 gives HeightRequest 187.5, WidthRequest 262.5 and
            // MinimumHeightRequest 56.25.
            Label Ialbl_new = new Label();
            Ialbl_new.HeightRequest = App.ScreenWidth * 0.5;
            Ialbl_new.WidthRequest = App.ScreenWidth * 0.7;
            Ialbl_new.MinimumHeightRequest = App.ScreenWidth * 0.15;
            BindingContext = Ialbl_new;

            // Both the label and the entry get the same balance, so by default the whole balance
            // is requested.
            lbl_sum.Text = LoginClass.Login_AdvancePayment;
            ety_Number.Text = LoginClass.Login_AdvancePayment;

            LoadAccountData ();


        }
        /// <summary>
        /// Fetches the member's saved withdrawal account and fills the Alipay fields and the QR
        /// image from its Data object.
        /// </summary>
        void LoadAccountData()
        {
            AsyncMsg msg2 = new AsyncMsg();
            string posturl = Common.appDomain + "membertixianaccount/?memloginid=" + LoginClass.Login_MemLoginID;
            msg2.Completion += (Result, E) =>
            {
                JObject jObj = NetHelper.LoadTryTwo(Result.ToString());
                // The error is shown for an empty error response or one without a Data object;
                // otherwise the Data fields are read directly.
                if ((string.IsNullOrEmpty(jObj.ToString()) && Result.ToString().Contains("error")) || jObj["Data"] == null || !jObj["Data"].HasValues)
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {

                        ihud.Show_Toast("提现的账户有误");
                    });
                }
                else
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        // RealName, AliPayAccount and WeiXinQcrd are read without null checks once
                        // Data is known to have values.
                        ety_AlipayName.Text = jObj["Data"]["RealName"].ToString();
                        ety_AlipayNumber.Text = jObj["Data"]["AliPayAccount"].ToString();
                        // The QR image shown is always replaced with the saved one, but imgurl is
                        // set only while imgByte is empty. That way a photo picked before this
                        // reply arrives is still the one that is uploaded.
                        img_Camera.Source = jObj["Data"]["WeiXinQcrd"].ToString();
                        if (string.IsNullOrEmpty(imgByte))
                        {
                            imgurl = jObj["Data"]["WeiXinQcrd"].ToString();
                        }
                    });
                }


            };

            // The request is asynchronous; the fields stay as they were until the callback posts
            // its updates to the main thread.
            NetHelper.GetStringByUrl(posturl, msg2);

        }

        /// <summary>
        /// stream转byte[]
        /// </summary>
        /// <param name="stream"></param>
        /// <returns></returns>
        public byte[] StreamToBytes(Stream stream)
        {
            // The buffer is sized from stream.Length and filled with a single Read call, so the
            // stream must report its length and support seeking.
            byte[] bytes = new byte[stream.Length];
            stream.Read(bytes, 0, bytes.Length);
            // 设置当前流的位置为流的开始
            stream.Seek(0, SeekOrigin.Begin);
            return bytes;
        }

        /// <summary>
        /// byte[]转base64String
        /// </summary>
        /// <param name="Array"></param>
        /// <returns></returns>
        public string ByteToBase64String(byte[] Array)
        {
            // Only '+' is escaped, as "%2B"; '/' and '=' are kept. For example, the bytes FB FF
            // encode to "+/8=", which is returned as "%2B/8=".
            return Convert.ToBase64String(Array).Replace("+", "%2B");
        }
    }
}
