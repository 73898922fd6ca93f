// Stand-in for the Android host: the phone's network, which reaches this machine only (outside hosts go to their stand-ins).
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace Android.Headless
{
    /// <summary>
    /// The phone's network on this machine: it reaches this machine only. An outside service that has a stand-in
    /// here is sent to it, as a hosts entry would send it; any other outside host is unreachable.
    /// </summary>
    public class DeviceNetwork : DelegatingHandler
    {
        /// <summary>Outside host name -> the address of its stand-in on this machine (set by the launcher or a test).</summary>
        public static Dictionary<string, Uri> Hosts { get; } = new Dictionary<string, Uri>(StringComparer.OrdinalIgnoreCase);

        public DeviceNetwork() : base(new HttpClientHandler())
        {
        }

        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            Uri standIn;
            Uri uri = request.RequestUri;
            if (Hosts.TryGetValue(uri.Host, out standIn))
            {
                request.RequestUri = new Uri(standIn, uri.PathAndQuery);
            }
            else if (!uri.IsLoopback)
            {
                throw new HttpRequestException("No network here for " + uri.Host, null, HttpStatusCode.ServiceUnavailable);
            }
            return base.SendAsync(request, cancellationToken);
        }
    }
}
