namespace com.norvirex.mall.Services
{
    public interface iCryptProvider
    {
        /// <summary>
        /// 小写MD5
        /// </summary>
        string CreateMD5(string text);

        /// <summary>
        /// 大写MD5
        /// </summary>
        string GetMD5(string encypStr);
    }
}
