// The mall server's stand-in (see PLAN.md and README.md beside this file).
// Start: dotnet run --project stubs/MallServer [--urls http://127.0.0.1:5080]
// Served (details and query fields in README.md):
//   home:      ShopGGlist/{id}, product/IndexProduct, product/LikeProduct20171101, product/JianHuoProduct, product/LikeProduct
//   account:   account/login/, account/userexist/{id}, account/{id}, account/Regist20171102, AddAppIPShopid/{id}, imms/checkmobile,
//              imms/CheckCode, imms/CheckCodeNew, imms/DateTime, updateloginpwdnew, updatepaypwd, existmobile, account/mobile,
//              account/MobielAccountBind, AddBindMember, account/email, GetBanklist, bank/get/{id}, account/addBank|updateBank|deleteBank,
//              member/GetByCommendPeople/{id}
//   catalogue: productcatagory/{id}, ActionProductListType, productcatagorynew/{id}, product/GetPinPai, product/newlist1201/{code},
//              Productsearch, productsearchbiaozhun, QueryHistory/GetList, shop/productlist(1201), product/getProductByAddress,
//              member/ProductList, product0626/{guid}, product/{guid}, IsLine, OpenProduct, SpecificationList1226/{guid},
//              SpecificationList/{guid}, Specification/{guid}, GetGoodsStockByGuid, collectcheck, collect, mycollect/delete,
//              CollectList, ShopCollectList, Shopcollect/delete
//   cart:      shoppingcart20180626 (POST add, GET /{id}), shoppingcart/deleteAll, newcollectAll
//   address:   address/{id}, address/del/{guid}, addressnew, getmemberaddressisdefault(20171019), getaddressinfonew
//   orders:    product/feetemplate, product/shopfeetemplate/{shop}, GetFreefreightVoucher, IsKJGShop, IDCardBind,
//              account/GetMemberVoucher/{id}, membervoucher/{id}, account/AddMallVoucher/{kind}, ordernew20171208, ordernew20171211,
//              order/BuyAdvancePayment/{id}, GetOrderState, order/member/OrderList, order/member/OrderListCount, order/OrderUpdate/{guid},
//              order/UpdateShipmentStatus/{guid}/{id}, order/Returnofgoods/{guid}/{id}, member/MemberCalculator, GetHongBaoByMemloginID
//   service:   getrefundreason, newreturnofgoods0522, ProductComment/Add|ImgSave|RefundImgSave|WiXinQRcodeImgSave, upload/{name},
//              GetAPPRevision20171108, AddHongBao; images/{name}, ImgUpload/...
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
