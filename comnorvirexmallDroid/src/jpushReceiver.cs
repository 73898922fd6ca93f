/*
 * Turns JPush broadcasts into app navigation: when the user opens a notification, it reads the
 * JSON extras and starts the page the message names. OnReceive gets MsgType and MsgValue from the
 * extras. It stores the value in the static App.Release, and also App.Odetail for "oid". It then
 * passes a type string to openNotification. openNotification maps that same string to an activity,
 * copies the JPush bundle into the intent and starts it. The type strings in both methods must
 * stay in step. Other actions only read values or do nothing.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Util;
using CN.Jpush.Android.Api;
using com.norvirex.mall.Droid.PageActivity;
using com.norvirex.mall.Views;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Text;
using Xamarin.Forms;

namespace com.norvirex.mall.Droid
{
    /// <summary>
    /// The filter registers six JPush actions. OnReceive compares each one against intent.Action,
    /// so an action added here needs its own branch there.
    /// </summary>
    [BroadcastReceiver]
    [IntentFilter(new[] { JPushInterface.ActionRegistrationId, JPushInterface.ActionMessageReceived, JPushInterface.ActionNotificationReceived, JPushInterface.ActionNotificationOpened, JPushInterface.ActionRichpushCallback, JPushInterface.ActionConnectionChange })]
    public class jpushReceiver : BroadcastReceiver //用户接收SDK消息的BroadcastReceiver
    {
        /// <summary>
        /// Handles every JPush broadcast; any exception from a missing extra or bad payload is
        /// swallowed so the receiver never crashes.
        /// </summary>
        public override void OnReceive(Context context, Intent intent)
        {
            try
            {
                // Extras may be null. Then any branch that reads the bundle throws into the outer
                // catch, while the empty MessageReceived and RichpushCallback branches finish
                // normally.
                Bundle bundle = intent.Extras;

                // Each action constant sits on the left of Equals, so a null intent.Action matches
                // no branch instead of throwing.
                if (JPushInterface.ActionRegistrationId.Equals(intent.Action))
                {
                    string regId = bundle.GetString(JPushInterface.ExtraRegistrationId);
                }
                else if (JPushInterface.ActionMessageReceived.Equals(intent.Action))
                {
                }
                else if (JPushInterface.ActionNotificationReceived.Equals(intent.Action))
                {
                    // A notification that is received but not opened only fills these locals; it
                    // changes no shared state and starts no page.
                    int notifactionId = bundle.GetInt(JPushInterface.ExtraNotificationId);
                    string MesssageID = bundle.GetString(JPushInterface.ExtraAlert);
                    string Extra = bundle.GetString(JPushInterface.ExtraExtra);
                    string Title = bundle.GetString(JPushInterface.ExtraNotificationTitle);
                }
                else if (JPushInterface.ActionNotificationOpened.Equals(intent.Action))
                {
                    string MesssageID = bundle.GetString(JPushInterface.ExtraAlert);
                    string Extra = bundle.GetString(JPushInterface.ExtraExtra);
                    string Title = bundle.GetString(JPushInterface.ExtraNotificationTitle);


                    // The extras must be a JSON object with MsgType and MsgValue; a non-object
                    // payload throws here and the whole branch is dropped.
                    JObject extra = (JObject)JsonConvert.DeserializeObject(Extra);

                    // This inner try guards the key lookups. A missing MsgType or MsgValue makes
                    // the JObject indexer return null, ToString then throws, and the catch ends
                    // the branch without opening a page.
                    try
                    {
                        string Msgtype = (extra["MsgType"]).ToString();
                        // "url", "productguid", "shopid", "code" and "oid" are matched
                        // case-sensitively, while the later types are lowercased first.
                        if (Msgtype == "url")
                        {
                            // App.Release carries the target value to the page opened next, so it
                            // must be set before openNotification starts the activity.
                            App.Release = (extra["MsgValue"]).ToString();

                            // The original bundle is passed on, not the parsed JSON, so the opened
                            // page gets the raw JPush extras as well as App.Release.
                            openNotification(context, bundle, "url");


                        }
                        else if (Msgtype == "productguid")
                        {
                            App.Release = (extra["MsgValue"]).ToString();

                            openNotification(context, bundle, "productguid");

                        }
                        else if (Msgtype == "shopid")
                        {
                            App.Release = (extra["MsgValue"]).ToString();
                            openNotification(context, bundle, "shopid");

                        }
                        else if (Msgtype == "code")
                        {
                            App.Release = (extra["MsgValue"]).ToString();
                            openNotification(context, bundle, "code");

                        }
                        else if (Msgtype == "oid")
                        {
                            // MsgValue is "release,detail", e.g. "12,5" gives Release "12" and
                            // Odetail "5"; with no comma, sArray[1] throws and nothing opens.
                            string[] sArray = (extra["MsgValue"]).ToString().Split(',');
                            // A blank detail part, e.g. "12, ", stores an empty Odetail rather
                            // than whitespace.
                            if (string.IsNullOrWhiteSpace(sArray[1]))
                            {
                                // App.Odetail is set on every "oid" path, so a value left from an
                                // earlier notification is never reused here.
                                App.Odetail = "";
                            }
                            else
                            {
                                App.Odetail = sArray[1];
                            }
                            // Both statics are assigned before the activity starts, so the
                            // category page sees a matching Release and Odetail pair.
                            App.Release = sArray[0];
                            openNotification(context, bundle, "oid");

                        }
                        else if (Msgtype.ToLower() == "free")
                        {
                            // The free, vipproduct and vipexplain types use no MsgValue and do not
                            // assign App.Release here.
                            openNotification(context, bundle, "free");

                        }
                        else if (Msgtype.ToLower().Equals("vipproduct"))
                        {

                            openNotification(context, bundle, "vipproduct");
                        }
                        else if (Msgtype.ToLower().Equals("vipexplain"))
                        {
                            openNotification(context, bundle, "vipexplain");
                        }
                        else if (Msgtype.ToLower().Equals("key"))
                        {

                            // "key" is matched after lowercasing but stores MsgValue the same way
                            // as the case-sensitive types.
                            App.Release = (extra["MsgValue"]).ToString();
                            openNotification(context, bundle, "key");
                        }
                    }
                    catch
                    {

                    }
                }
                else if (JPushInterface.ActionRichpushCallback.Equals(intent.Action))
                {
                }
                else if (JPushInterface.ActionConnectionChange.Equals(intent.Action))
                {
                    // The connection flag is read and discarded, so a connection change starts no
                    // action.
                    intent.GetBooleanExtra(JPushInterface.ExtraConnectionChange, false);
                }
            }
            catch (Exception ex)
            {
            }
            
        }

        /// <summary>
        /// Maps the notification type to a page activity and forwards the whole JPush bundle as its
        /// extras.
        /// </summary>
        private void openNotification(Context context, Bundle sender_bundle,string type)
        {
            try
            {
                // i stays null for any type not listed below. PutExtras then throws, and the catch
                // drops the notification without starting anything.
                Intent i = null;

                if (type == "url")
                {
                    i = new Intent(context, typeof(H5Activity));
                }
                else if (type == "productguid")
                {
                    i = new Intent(context, typeof(Detailactivity));
                }
                else if (type == "shopid")
                {
                    i = new Intent(context, typeof(ShopDetailsActivity));

                }
                else if (type == "code")
                {
                    //goodsCategoriecs跳转
                    i = new Intent(context, typeof(CategoryActivity));
                }
                else if (type == "oid")
                {
                    //goodsCategoriecs跳转
                    i = new Intent(context, typeof(CategoryOidActivity));
                }
                else if (type.ToLower() == "free")
                {
                    i = new Intent(context, typeof(FreePageActivity));
                }
                else if (type.ToLower().Equals("vipproduct"))
                {
                    i = new Intent(context, typeof(vipproductActivity));

                }
                else if (type.ToLower().Equals("vipexplain"))
                {
                    i = new Intent(context, typeof(VipExplainActivity));

                }
                else if (type.ToLower().Equals("key"))
                {
                    i = new Intent(context, typeof(CategoryKeyActivity));

                }
                // Copying the sender bundle gives the activity JPush's alert, title and extra JSON
                // next to the static App values.
                i.PutExtras(sender_bundle);
                // NewTask is required because a broadcast receiver's context is not an activity.
                i.SetFlags(ActivityFlags.NewTask);
                // A failure to start the activity is also swallowed by the surrounding catch, so
                // the receiver returns quietly.
                context.StartActivity(i);
            }
            catch
            {

            }
        }

    }
}
