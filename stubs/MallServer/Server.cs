// The mall server's stand-in: starts the minimal API on a loopback address with its store; one request at a time.
using System.Text.Encodings.Web;
using System.Text.Json;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;

namespace MallServer
{
    /// <summary>A started server: its address, its store, and the way to stop it.</summary>
    public class RunningServer
    {
        public WebApplication App { get; internal set; }
        public Store Store { get; internal set; }
        /// <summary>The bound address with a trailing slash, e.g. "http://127.0.0.1:5080/".</summary>
        public string Url { get; internal set; }

        public async Task StopAsync()
        {
            await App.StopAsync();
            await App.DisposeAsync();
        }
    }

    public static class Server
    {
        public static readonly JsonSerializerOptions JsonOptions = new JsonSerializerOptions
        {
            PropertyNamingPolicy = null,
            Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping
        };

        /// <summary>
        /// Starts the server in-process on the given address ("http://127.0.0.1:0" takes a free
        /// port) with a store seeded from seed.json (without its back office part when backOffice is false); used by the tests.
        /// </summary>
        public static RunningServer Start(string url, string seedPath = null, bool backOffice = true)
        {
            return StartAsync(url, seedPath, backOffice).GetAwaiter().GetResult();
        }

        public static async Task<RunningServer> StartAsync(string url, string seedPath = null, bool backOffice = true)
        {
            WebApplication app = Build(new string[0], Store.Load(seedPath, backOffice));
            app.Urls.Clear();
            app.Urls.Add(url);
            await app.StartAsync();
            string bound = app.Services.GetRequiredService<IServer>().Features.Get<IServerAddressesFeature>().Addresses.First();
            return new RunningServer { App = app, Store = app.Services.GetRequiredService<Store>(), Url = bound.TrimEnd('/') + "/" };
        }

        public static WebApplication Build(string[] args, Store store)
        {
            WebApplicationBuilder builder = WebApplication.CreateBuilder(new WebApplicationOptions
            {
                Args = args,
                ApplicationName = typeof(Server).Assembly.GetName().Name,
                ContentRootPath = AppContext.BaseDirectory
            });
            builder.Logging.ClearProviders();
            builder.Services.AddSingleton(store);
            builder.Services.ConfigureHttpJsonOptions(o =>
            {
                o.SerializerOptions.PropertyNamingPolicy = null;
                o.SerializerOptions.Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping;
            });
            WebApplication app = builder.Build();

            // One request at a time: the store is plain lists.
            SemaphoreSlim gate = new SemaphoreSlim(1, 1);
            app.Use(async (context, next) =>
            {
                // Some callers put "//" in the path (e.g. "GetHongBaoByMemloginID//?memloginid=").
                string path = context.Request.Path.Value ?? "/";
                while (path.Contains("//"))
                {
                    path = path.Replace("//", "/");
                }
                context.Request.Path = path;
                await gate.WaitAsync();
                try
                {
                    await Req.LoadFormAsync(context);
                    await next();
                    if (context.Response.StatusCode == 404)
                    {
                        Console.WriteLine("NOT SERVED: " + context.Request.Method + " " + context.Request.Path + context.Request.QueryString);
                    }
                }
                finally
                {
                    gate.Release();
                }
            });

            // Routing after the clean-up above, so the cleaned path is the one matched.
            app.UseRouting();

            RoutesHome.Map(app);
            RoutesAccount.Map(app);
            RoutesCatalogue.Map(app);
            RoutesOrder.Map(app);
            RoutesService.Map(app);
            RoutesVip.Map(app);
            RoutesDistribution.Map(app);
            RoutesHongbao.Map(app);
            RoutesPinTuan.Map(app);
            RoutesCompany.Map(app);
            RoutesMyOrders.Map(app);
            return app;
        }
    }
}
