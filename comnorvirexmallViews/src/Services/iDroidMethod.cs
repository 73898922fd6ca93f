/*
 * Lets shared code ask the platform to close the running app.
 */
namespace com.norvirex.mall.Services
{
    public interface iDroidMethod
    {
        /// <summary>
        /// 关闭应用
        /// </summary>
        void CloseApp();
    }
}
