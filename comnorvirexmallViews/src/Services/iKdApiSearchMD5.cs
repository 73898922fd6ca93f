/*
 * Platform MD5 of a string, with the text encoded in the named charset.
 */
namespace com.norvirex.mall.Services
{
    /// <summary>
    /// 快递查询签名用的MD5
    /// </summary>
    public interface iKdApiSearchMD5
    {
        string KdApiMD5(string str, string charset);
    }
}
