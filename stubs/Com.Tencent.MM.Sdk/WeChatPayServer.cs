// Stand-in for WeChat Pay's own server (a billing service, not on these machines): it answers the unified order
// that the app posts to https://api.mch.weixin.qq.com/pay/unifiedorder, so that no request leaves the machine.
// The payment itself is then answered by the SDK stand-in (unpaid unless a test's own call sets it).
using System;
using System.Net;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;

namespace Com.Tencent.MM.Sdk.Openapi
{
    /// <summary>
    /// The phone's HTTP stack as the app gets it through DependencyService: WeChat Pay's host is answered here,
    /// every other request goes to the phone's network.
    /// </summary>
    public class WeChatPayServer : DelegatingHandler
    {
        public const string Host = "api.mch.weixin.qq.com";

        public WeChatPayServer() : base(new Android.Headless.DeviceNetwork())
        {
        }

        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            if (!string.Equals(request.RequestUri.Host, Host, StringComparison.OrdinalIgnoreCase))
            {
                return await base.SendAsync(request, cancellationToken);
            }
            if (request.RequestUri.AbsolutePath != "/pay/unifiedorder" || request.Content == null)
            {
                return new HttpResponseMessage(HttpStatusCode.NotFound);
            }
            XElement order;
            try
            {
                order = XDocument.Parse(await request.Content.ReadAsStringAsync()).Root;
            }
            catch (Exception)
            {
                return Answer("<xml><return_code>FAIL</return_code><return_msg>XML格式错误</return_msg></xml>");
            }
            string tradeNo = (string)order.Element("out_trade_no");
            string nonce = (string)order.Element("nonce_str");
            if (string.IsNullOrWhiteSpace(tradeNo))
            {
                return Answer("<xml><return_code>FAIL</return_code><return_msg>缺少参数out_trade_no</return_msg></xml>");
            }
            // One prepay id per order number.
            string prepayId = "wx" + BitConverter.ToString(SHA1.HashData(Encoding.UTF8.GetBytes(tradeNo.Trim()))).Replace("-", "").Substring(0, 30).ToLowerInvariant();
            return Answer("<xml><return_code>SUCCESS</return_code><result_code>SUCCESS</result_code><prepay_id>" + prepayId
                + "</prepay_id><nonce_str>" + nonce + "</nonce_str><trade_type>APP</trade_type></xml>");
        }

        static HttpResponseMessage Answer(string xml)
        {
            return new HttpResponseMessage(HttpStatusCode.OK) { Content = new StringContent(xml, Encoding.UTF8, "text/xml") };
        }
    }
}
