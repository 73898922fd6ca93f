using System;

namespace com.norvirex.mall.Services
{
    /// <summary>
    /// 生成二维码图片
    /// </summary>
    public interface IShare
    {
        /// <summary>
        /// 按 content 生成二维码，保存为 fileName，完成后把图片文件的路径交给 onResult
        /// </summary>
        void CreateQRCode(string content, string fileName, Action<string> onResult);
    }
}
