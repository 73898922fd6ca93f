// Stand-in for the Android host: the phone's network, which reaches this machine only (the mall's hosts and the outside
// services that have a stand-in here go to it, as hosts entries would).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace Android.Headless
{
    /// <summary>
    /// The phone's network on this machine: it reaches this machine only. An outside service that has a stand-in
    /// here is sent to it, as a hosts entry would send it; any other outside host is unreachable. HttpClient goes
    /// through this handler; WebClient (WebRequest) gets the same hosts entries through its prefix registry.
    /// </summary>
    public class DeviceNetwork : DelegatingHandler
    {
        /// <summary>
        /// The hosts that the server replacement stands in for: the mall's own hosts named in the app's code, and the
        /// parcel-tracking service (its /query path). They reach the server at NORVIREX_SERVER (the app's default,
        /// http://127.0.0.1:5080/, when it is not set).
        /// </summary>
        public static readonly string[] ServerHosts =
        {
            "app.shop.example", "shop.example", "www.shop.example", "wfx.shop.example", "share.shop.example", "hongbao.shop.example",
            "app.shopapp.example", "wfx.shopapp.example", "app.shop-demo.example", "www.shop-demo.example", "wfx.mall.example",
            "media.store.example", "app.example", "wfx.example", "share.example", "images.example", "img.example",
            "promo.example", "support.example", "testapp.example", "www.kuaidi100.com"
        };

        /// <summary>Outside host name -> the address of its stand-in on this machine (set by the launcher or a test).</summary>
        public static Dictionary<string, Uri> Hosts { get; } = new Dictionary<string, Uri>(StringComparer.OrdinalIgnoreCase);

        public DeviceNetwork() : base(new HttpClientHandler())
        {
        }

        /// <summary>The stand-in's address for an outside host (Hosts first, then the server replacement), or null.</summary>
        public static Uri StandInFor(string host)
        {
            Uri standIn;
            if (Hosts.TryGetValue(host, out standIn))
            {
                return standIn;
            }
            if (ServerHosts.Contains(host, StringComparer.OrdinalIgnoreCase))
            {
                var server = Environment.GetEnvironmentVariable("NORVIREX_SERVER");
                return new Uri(string.IsNullOrEmpty(server) ? "http://127.0.0.1:5080/" : server);
            }
            return null;
        }

        /// <summary>WebRequest.Create (which WebClient calls) sends the server's hosts to their stand-in, as this handler does.</summary>
        internal static void Start()
        {
            var creator = new StandInRequests();
            foreach (var host in ServerHosts)
            {
                WebRequest.RegisterPrefix("http://" + host + "/", creator);
                WebRequest.RegisterPrefix("https://" + host + "/", creator);
            }
        }

        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            Uri uri = request.RequestUri;
            Uri standIn = StandInFor(uri.Host);
            if (standIn != null)
            {
                request.RequestUri = new Uri(standIn, uri.PathAndQuery);
            }
            else if (!uri.IsLoopback)
            {
                throw new HttpRequestException("No network here for " + uri.Host, null, HttpStatusCode.ServiceUnavailable);
            }
            return base.SendAsync(request, cancellationToken);
        }

        sealed class StandInRequests : IWebRequestCreate
        {
            public WebRequest Create(Uri uri)
            {
                return WebRequest.CreateDefault(new Uri(StandInFor(uri.Host), uri.PathAndQuery));
            }
        }
    }
}
