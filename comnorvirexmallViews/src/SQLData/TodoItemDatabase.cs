/*
 * Keeps search history rows in a local SQLite file through one async connection; callers read,
 * save, or delete rows in batches.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using SQLite;

namespace com.norvirex.mall.SQLData
{
    /// <summary>
    /// 本地数据库（搜索历史）
    /// </summary>
    public class TodoItemDatabase
    {
        readonly SQLiteAsyncConnection database;

        public TodoItemDatabase(string dbPath)
        {
            database = new SQLiteAsyncConnection(dbPath);
            // Wait() blocks construction until the table exists, so no query can run before it.
            database.CreateTableAsync<HistoryClass>().Wait();
        }

        /// <summary>
        /// 全部搜索历史
        /// </summary>
        public Task<List<HistoryClass>> GetItemsAsync()
        {
            return database.Table<HistoryClass>().ToListAsync();
        }

        /// <summary>
        /// 保存一条记录：新记录插入，已有的记录更新
        /// </summary>
        public Task<int> SaveItemAsync(HistoryClass item)
        {
            // ID 0 marks a row never inserted, because AutoIncrement gives stored rows IDs from 1.
            if (item.ID != 0)
            {
                return database.UpdateAsync(item);
            }
            return database.InsertAsync(item);
        }

        /// <summary>
        /// 删除列表中的全部记录
        /// </summary>
        public async Task<int> DeleteItemall(List<HistoryClass> items)
        {
            int count = 0;
            await database.RunInTransactionAsync(conn =>
            {
                foreach (var item in items)
                {
                    // Delete returns 1 for a removed row and 0 for an ID not found, so count is
                    // what was removed.
                    count += conn.Delete(item);
                }
            });
            return count;
        }
    }
}
