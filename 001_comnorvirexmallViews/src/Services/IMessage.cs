namespace com.norvirex.mall.Services
{
    /// <summary>
    /// 原生的短提示
    /// </summary>
    public interface IMessage
    {
        void ShortAlert(string message);
    }
}
