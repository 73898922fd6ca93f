/*
 * The scan is awaited, so callers resume only after it ends.
 */
using System.Threading.Tasks;

namespace com.norvirex.mall.Services
{
    /// <summary>
    /// 扫码，返回扫到的文字，没有结果时为空串
    /// </summary>
    public interface IScanner
    {
        Task<string> Scan();
    }
}
