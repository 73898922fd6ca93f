/*
 * The platform reports the app's version number as a string.
 */
namespace com.norvirex.mall.Services
{
    /// <summary>
    /// 获取当前应用的版本号
    /// </summary>
    public interface iGetVersion
    {
        string GetVersionData();
    }
}
