/*
 * Implements ISQLite with one SQLite connection to SolleTec.db3 in the app's files directory. The
 * connection is opened on the first request and, being static, is reused by every instance and
 * every later call.
 */
using System.IO;
using SharedClient;
using SQLite.Net;
using SQLite.Net.Platform.XamarinAndroid;

namespace SolleTec.Droid
{
    public class SqliteAndroid : ISQLite
    {
        const string DatabaseName = "SolleTec.db3";
        static SQLiteConnection connection;

        public SQLiteConnection GetConnection()
        {
            if (connection == null)
            {
                // the app's private storage, as Xamarin apps keep their database
                string path = Path.Combine(Android.App.Application.Context.FilesDir.AbsolutePath, DatabaseName);
                connection = new SQLiteConnection(new SQLitePlatformAndroid(), path);
            }
            return connection;
        }
    }
}
