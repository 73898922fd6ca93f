/*
 * Checks the home page's product list from the moment the app starts: its first page, further
 * pages loaded by scrolling until the server runs out, and a start with no server at all. The list
 * is the ListView named list_Data on ViewHelper.mainview, and each of its items holds two
 * products.
 */
using System.Collections.Generic;
using System.Linq;
using Android.Headless;
using com.norvirex.mall.Helpers;
using com.norvirex.mall.Models;
using com.norvirex.mall.Views;
using Xamarin.Forms;
using Xunit;

namespace MallTests
{
    public class HomeTests
    {
        static ListView HomeList()
        {
            return MallApp.Find<ListView>(ViewHelper.mainview, "list_Data");
        }

        static List<Product> Rows()
        {
            return MallApp.Items<Product>(HomeList());
        }

        [Fact]
        public void StartShowsTheHomeWithTheServersProducts()
        {
            using (var app = MallApp.Start())
            {
                Assert.IsType<MainPage>(MallApp.Front);
                var rows = Rows();
                // 18 products a page, two to a row.
                Assert.Equal(9, rows.Count);
                // Ties in SaleNumber are broken by position in the store's list, which is the
                // order the first row is expected to show.
                var firstPage = app.Server.Store.Products.OrderByDescending(p => p.SaleNumber).ThenBy(p => app.Server.Store.Products.IndexOf(p)).Take(2).ToList();
                Assert.Equal(firstPage[0].Name, rows[0].Name);
                Assert.Equal(firstPage[1].Name, rows[0].Name1);
                Assert.Empty(HeadlessHost.Crashes);
            }
        }

        [Fact]
        public void ScrollingLoadsTheNextPagesUntilTheServerHasNoMore()
        {
            using (var app = MallApp.Start())
            {
                int products = app.Server.Store.Products.Count;
                // Rows round up: for example, 37 products fill 19 rows, the last of them holding
                // one product.
                int expectedRows = (products + 1) / 2;
                // At most ten scrolls, so a list that stops loading fails the assertion below
                // instead of looping forever.
                for (int i = 0; i < 10 && Rows().Count < expectedRows; i++)
                {
                    var rows = Rows();
                    // Brings the third row from the end into view, which the page answers by
                    // loading the next page.
                    MallApp.ShowRow(HomeList(), rows[rows.Count - 3]);
                }
                Assert.Equal(expectedRows, Rows().Count);

                // Past the end the server sends an empty page: the list stays and the "no more" image shows.
                var last = Rows();
                MallApp.ShowRow(HomeList(), last[last.Count - 3]);
                Assert.Equal(expectedRows, Rows().Count);
                // The extra scroll must leave the row count unchanged and show the no-more image.
                Assert.True(MallApp.Find<Image>(ViewHelper.mainview, "img_Noshop").IsVisible);
            }
        }

        [Fact]
        public void WithoutTheServerTheHomeStaysUpEmpty()
        {
            try
            {
                MallApp.StartWithoutServer();
                Assert.IsType<MainPage>(MallApp.Front);
                Assert.Empty(HeadlessHost.Crashes);
                Assert.Empty(Rows());
                Assert.False(MallApp.Find<StackLayout>(ViewHelper.mainview, "Stack_Loading").IsVisible);
            }
            finally
            {
                // StartWithoutServer has no using block, so the host is reset here even when an
                // assertion fails.
                HeadlessHost.Reset();
            }
        }
    }
}
