/*
 * Each platform maps a database file name to its full local path.
 */
namespace com.norvirex.mall.Services
{
    /// <summary>
    /// 本地数据库文件的位置，由各平台给出
    /// </summary>
    public interface IDatabaseFileHelper
    {
        string GetLocalDatabaseFilePath(string filename);
    }
}
