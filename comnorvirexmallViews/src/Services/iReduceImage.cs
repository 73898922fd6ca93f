/*
 * Shrinks image bytes to fit the given maximum width and height.
 */
namespace com.norvirex.mall.Services
{
    /// <summary>
    /// 压缩图片
    /// </summary>
    public interface iReduceImage
    {
        byte[] ResizeImage(byte[] imageData, double maxWidth, double maxHeight);
    }
}
