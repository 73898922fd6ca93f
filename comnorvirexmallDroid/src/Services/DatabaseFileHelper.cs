using System.IO;
using com.norvirex.mall.Services;
using Xamarin.Forms;

[assembly: Dependency(typeof(com.norvirex.mall.Droid.Services.DatabaseFileHelper))]
namespace com.norvirex.mall.Droid.Services
{
    /// <summary>
    /// The local database files live in the app's private files folder (/data/data/&lt;package&gt;/files on a device).
    /// </summary>
    public class DatabaseFileHelper : IDatabaseFileHelper
    {
        public string GetLocalDatabaseFilePath(string filename)
        {
            return Path.Combine(Android.App.Application.Context.FilesDir.AbsolutePath, filename);
        }
    }
}
