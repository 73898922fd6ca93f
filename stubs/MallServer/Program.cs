// The mall server's stand-in (see README.md beside this file).
// Start: dotnet run --project stubs/MallServer [--urls http://127.0.0.1:5080]
// Served, by route file (paths, methods and answers in README.md):
//   RoutesHome:         adverts (ShopGGlist), home strips, placeholder pictures
//   RoutesAccount:      login, register, SMS codes, passwords, mobile/e-mail binding, bank accounts, invitees
//   RoutesCatalogue:    categories, brands, luxury hall, product lists and search, product details, specifications, collection
//   RoutesOrder:        cart, addresses and regions, shipping, vouchers, orders, balance payment, order lists
//   RoutesMyOrders:     kuaidi100 parcel tracking (query)
//   RoutesService:      refunds, comments, picture uploads, app version
//   RoutesHongbao:      red-envelope balance, cart and orders
//   RoutesPinTuan:      group-buy offers, teams and orders
//   RoutesVip:          VIP gift list, bag, address and confirmation; free-take
//   RoutesCompany:      holiday gift packages for company customers
//   RoutesDistribution: distribution shop, commissions, agent centre and membership, withdrawals, profit, bills, posters
// Not served (404): AddHongBaoShare, AddHongBaoCash, AddHongBaoOrderByCart20180620, wxpay/WeiXinNotifyUrl.aspx, WebView
//   pages other than AppPay.aspx (the balance pay page, RoutesOrder).
// WeChat Pay's server stand-in: stubs/Com.Tencent.MM.Sdk/WeChatPayServer.cs.
namespace MallServer
{
    public class Program
    {
        public static void Main(string[] args)
        {
            WebApplication app = Server.Build(args, Store.Load());
            if (!args.Any(a => a.StartsWith("--urls")) && string.IsNullOrEmpty(Environment.GetEnvironmentVariable("ASPNETCORE_URLS")))
            {
                app.Urls.Add("http://127.0.0.1:5080");
            }
            app.Lifetime.ApplicationStarted.Register(() => Console.WriteLine("Mall server listening on " + string.Join(", ", app.Urls)));
            app.Run();
        }
    }
}
