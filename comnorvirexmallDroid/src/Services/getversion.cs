/*
 * Reports the app's own version name to shared code through iGetVersion.
 */
using com.norvirex.mall.Services;
using Xamarin.Forms;

[assembly: Xamarin.Forms.Dependency(typeof(com.norvirex.mall.Droid.Services.GetVersion))]

/// <summary>
/// 获取当前应用的版本号
/// </summary>
namespace com.norvirex.mall.Droid.Services
{
    public class GetVersion:iGetVersion
    {
		/// <summary>
		/// 这是获取活动页面
		/// </summary>
        public static MainActivity PA;

        /// <summary>
        /// 获取当前应用的版本号
        /// </summary>
        /// <returns></returns>
        public string GetVersionData()
        {
            // Flags 0 asks only for the basic package info, which already carries VersionName. PA
            // must be set before this call.
            var info = PA.PackageManager.GetPackageInfo(PA.PackageName, 0);
            return info.VersionName;
        }
    }
}
