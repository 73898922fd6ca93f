using System.Linq;
using Android.Headless;
using com.norvirex.mall.Models;
using com.norvirex.mall.Views.PersonalCenter;
using Xunit;

namespace MallTests
{
    public class AccountTests
    {
        [Fact]
        public void LogInWithAccountAndPassword()
        {
            using (var app = MallApp.Start())
            {
                app.AddMember("zhangsan", "abc12345", "13800000001");
                MallApp.LogIn("zhangsan", "abc12345");
                Assert.True(LoginClass.IsLogin);
                Assert.Equal("zhangsan", LoginClass.Login_MemLoginID);
            }
        }
    }
}
