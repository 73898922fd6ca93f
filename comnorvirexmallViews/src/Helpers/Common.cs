/*
 * Static helpers shared by the pages. They cover the server address, input format checks, random
 * codes and order-number suffixes, Unix time stamps, sign strings, image URLs taken from HTML, and
 * SaveUserInfo. SaveUserInfo fetches an account through NetHelper and copies it into LoginClass
 * and Settings.loginAccount. All the random helpers draw from one shared Random.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using com.norvirex.mall.Models;
using Xamarin.Forms;

namespace com.norvirex.mall.Helpers
{
    /// <summary>
    /// Server addresses and the small shared checks the pages use. The server's address comes from
    /// the environment variable NORVIREX_SERVER (default http://127.0.0.1:5080/).
    /// </summary>
    public static class Common
    {
        /// <summary>
        /// appDomain, wfxDomain and appPay all return the same address, read from the environment
        /// again on each access, so a change to the variable shows up on the next read.
        /// </summary>
        public static string appDomain
        {
            get { return ServerAddress(); }
        }
        /// <summary>
        /// 网页（aspx）所在域名
        /// </summary>
        public static string wfxDomain
        {
            get { return ServerAddress(); }
        }
        /// <summary>
        /// 支付页面所在域名
        /// </summary>
        public static string appPay
        {
            get { return ServerAddress(); }
        }
        public static readonly string GlobalColor = "#c83015";

        static string ServerAddress()
        {
            string server = Environment.GetEnvironmentVariable("NORVIREX_SERVER");
            if (string.IsNullOrWhiteSpace(server))
            {
                server = "http://127.0.0.1:5080/";
            }
            // A missing trailing slash is added, so callers can append paths such as "account/"
            // directly.
            return server.EndsWith("/") ? server : server + "/";
        }

        public static bool IsIphoneX()
        {
            // Because the platform must be iOS, this is always false on Android, whatever the
            // screen height.
            return Device.RuntimePlatform == Device.iOS && App.ScreenHeight >= 812;
        }

        /// <summary>
        /// 判断网络是否可用
        /// </summary>
        public static bool isNetwork()
        {
            return NetworkInterface.GetIsNetworkAvailable();
        }

        /// <summary>
        /// 网页地址能否打开
        /// </summary>
        public static bool GetNetwork(string url)
        {
            // True only when some network interface is up and url is a well-formed absolute URI;
            // the address itself is never contacted.
            return isNetwork() && Uri.IsWellFormedUriString(url, UriKind.Absolute);
        }

        /// <summary>
        /// 读取会员信息，存入LoginClass
        /// </summary>
        public static async Task SaveUserInfo(string memLoginID)
        {
            // The request goes to appDomain + "account/" + memLoginID; an HTTP failure or timeout
            // throws out of this method before LoginClass is touched.
            string result = await NetHelper.GetStringByUrl(appDomain + "account/" + memLoginID);
            // For text that is not JSON, LoadTryTwo gives an empty object, so info is null and the
            // next line throws. A missing key also throws partway through, leaving the earlier
            // fields already set while Login_State and loginAccount stay unset.
            var info = NetHelper.LoadTryTwo(result)["AccoutInfo"];
            LoginClass.Login_Guid = info["Guid"].ToString();
            LoginClass.Login_MemLoginID = info["MemLoginID"].ToString();
            LoginClass.Login_Pwd = info["Pwd"].ToString();
            LoginClass.Login_PayPwd = info["PayPwd"].ToString();
            LoginClass.Login_AdvancePayment = info["AdvancePayment"].ToString();
            LoginClass.Login_Mobile = info["Mobile"].ToString();
            LoginClass.Login_RealName = info["RealName"].ToString();
            LoginClass.Login_Name = info["Name"].ToString();
            LoginClass.Login_Photo = info["Photo"].ToString();
            LoginClass.Login_CartCount = info["CartCount"].ToString();
            LoginClass.Login_CollectProductCount = info["CollectProductCount"].ToString();
            LoginClass.IsLine = info["IsLine"].ToString();
            // Convert.ToDecimal and Convert.ToInt32 use the current culture and throw on empty
            // text, unlike isWDStore below.
            LoginClass.IsComfirmMoney = Convert.ToDecimal(info["IsComfirmMoney"].ToString());
            LoginClass.NoComfirmMoney = Convert.ToDecimal(info["NoComfirmMoney"].ToString());
            LoginClass.IsComfirmVip = info["IsComfirmVip"].ToString();
            LoginClass.Ispartner = info["Ispartner"].ToString();
            LoginClass.IsRecieve = info["IsRecieve"].ToString();
            LoginClass.IsHideVipSend = Convert.ToInt32(info["IsHideVipSend"].ToString());
            LoginClass.IsHideTrip = Convert.ToInt32(info["IsHideTrip"].ToString());
            LoginClass.HideVipSendMsg = info["HideVipSendMsg"].ToString();
            LoginClass.LoginImg = info["LoginImg"].ToString();
            LoginClass.VipSendMoney = Convert.ToDecimal(info["VipSendMoney"].ToString());
            LoginClass.BackGround = info["BackGround"].ToString();
            LoginClass.Login_GetCommendPeopleCount = Convert.ToInt32(info["CommendPeopleCount"].ToString());
            // An empty isWDStore becomes 0 and "1" becomes 1; other text that is not a number
            // still throws.
            LoginClass.Login_isWDStore = string.IsNullOrEmpty(info["isWDStore"].ToString()) ? 0 : Convert.ToInt32(info["isWDStore"].ToString());
            // Login_State is set only after every field has been read without error.
            LoginClass.Login_State = true;
            // The saved log-in (RegPage: "LoginClass and Settings hold the new account" after this).
            Settings.loginAccount = LoginClass.Login_MemLoginID;
        }

        public static bool IsTelphone(string text)
        {
            // Exactly 11 digits starting with 1 pass; 10 or 12 digits, or a leading digit other
            // than 1, fail. In .NET, \d also accepts non-ASCII decimal digits.
            return !string.IsNullOrEmpty(text) && Regex.IsMatch(text, @"^1\d{10}$");
        }

        /// <summary>
        /// 密码由6到16个字母或数字组成
        /// </summary>
        public static bool IsPassWord(string text)
        {
            // The explicit ranges admit only ASCII letters and digits, so a space or symbol
            // anywhere fails, as does any non-ASCII letter.
            return !string.IsNullOrEmpty(text) && Regex.IsMatch(text, @"^[A-Za-z0-9]{6,16}$");
        }

        /// <summary>
        /// Replaces each whole item of a comma list ("12,15,") that equals oldItem, so an item that only
        /// contains it ("13" for "3") is left alone.
        /// </summary>
        public static string ReplaceListItem(string list, string oldItem, string newItem)
        {
            // For example, list "4,15,15," with oldItem "15" and newItem "9" gives "4,9,9,". The
            // empty item after the trailing comma is kept, so the trailing comma survives. A null
            // list throws.
            string[] items = list.Split(',');
            for (int i = 0; i < items.Length; i++)
            {
                if (items[i] == oldItem)
                {
                    items[i] = newItem;
                }
            }
            return string.Join(",", items);
        }

        public static bool IsNumber(string text)
        {
            // Any count of digits passes, including leading zeros such as "007"; a sign or decimal
            // point fails.
            return !string.IsNullOrEmpty(text) && Regex.IsMatch(text, @"^\d+$");
        }

        public static bool IsEmail(string text)
        {
            // Needs at least one dot after the @, so a bare "name@host" fails.
            return !string.IsNullOrEmpty(text) && Regex.IsMatch(text, @"^[\w.+-]+@[\w-]+(\.[\w-]+)+$");
        }

        static readonly Random random = new Random();

        /// <summary>
        /// 指定长度的随机字母数字串（支付的nonce_str）
        /// </summary>
        public static string GenerateRandomNumber(int length)
        {
            // The 36 characters are digits and uppercase letters only; a length of 0 or less gives
            // an empty string.
            const string chars = "0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZ";
            var sb = new StringBuilder();
            for (int i = 0; i < length; i++)
            {
                sb.Append(chars[random.Next(chars.Length)]);
            }
            return sb.ToString();
        }

        /// <summary>
        /// 指定位数的随机数字验证码
        /// </summary>
        public static string CreateRandomCode(int length)
        {
            var sb = new StringBuilder();
            for (int i = 0; i < length; i++)
            {
                // Each position is drawn from 0–9, so the code keeps its full length even when it
                // starts with 0; for example, length 4 can give "0371".
                sb.Append(random.Next(10));
            }
            return sb.ToString();
        }

        /// <summary>
        /// 订单号后缀：三位随机数
        /// </summary>
        public static string getTreeNumRandom()
        {
            // Next's upper bound is exclusive, so the result runs from 100 to 999 and always has
            // three digits.
            return random.Next(100, 1000).ToString();
        }

        public static string getTimestamp()
        {
            // Seconds since the Unix epoch in UTC, as text; currentTimeMillis below gives
            // milliseconds as a number.
            return DateTimeOffset.UtcNow.ToUnixTimeSeconds().ToString();
        }

        public static long currentTimeMillis()
        {
            return DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
        }

        /// <summary>
        /// 以服务器时间生成校验用的key
        /// </summary>
        public static string GetID(string time)
        {
            // Only the digits are kept, in order; for example, "12:34:56" gives "123456". Null or
            // text with no digits gives "0".
            string digits = new string((time ?? string.Empty).Where(char.IsDigit).ToArray());
            return string.IsNullOrEmpty(digits) ? "0" : digits;
        }

        /// <summary>
        /// 待签名串：参数按名称排序，空值不参与，以 key=value&amp; 连接
        /// </summary>
        public static string GetSignContent(IDictionary<string, string> parameters)
        {
            // For example, {b:"2", a:"1", c:""} gives "a=1&b=2". Ordinal order puts uppercase
            // names before lowercase ones, and values are joined without URL encoding.
            return string.Join("&", parameters.Where(p => !string.IsNullOrEmpty(p.Value)).OrderBy(p => p.Key, StringComparer.Ordinal).Select(p => p.Key + "=" + p.Value));
        }

        /// <summary>
        /// 取出HTML中全部图片的地址
        /// </summary>
        public static string[] GetHtmlImageUrlList(string html)
        {
            if (string.IsNullOrEmpty(html))
            {
                return new string[0];
            }
            // Matching ignores case and allows a quoted or unquoted src. The capture stops at
            // whitespace, a quote or an angle bracket. URLs come back in document order,
            // duplicates included.
            return Regex.Matches(html, @"<img\b[^>]*?\bsrc\s*=\s*[""']?\s*([^\s""'<>]+)", RegexOptions.IgnoreCase)
                .Cast<Match>().Select(m => m.Groups[1].Value).ToArray();
        }

        /// <summary>
        /// 官方公众号名称（复制后到微信搜索）
        /// </summary>
        public static string Getstring()
        {
            return "好物购";
        }
    }
}
