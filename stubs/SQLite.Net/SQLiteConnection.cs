// Stand-in for SQLite.Net-PCL's SQLiteConnection: the connection the app builds from a platform and a
// database path, handing on to sqlite-net-pcl's connection (Table<T>, Insert, Update, Delete come from it).
using System.Linq;
using System.Reflection;
using SQLite.Net.Interop;

namespace SQLite.Net
{
    using SQLite.Net.Attributes; // inside, so that sqlite-net's own SQLite.PrimaryKeyAttribute does not hide it

    public class SQLiteConnection : global::SQLite.SQLiteConnection
    {
        public SQLiteConnection(ISQLitePlatform platform, string databasePath) : base(databasePath)
        {
        }

        // sqlite-net reads only its own attributes, so SQLite.Net's PrimaryKey and AutoIncrement
        // become its create flags (its implicit key is the property Id, as in the app's tables, each
        // named as its class).
        public global::SQLite.CreateTableResult CreateTable<T>()
        {
            var flags = global::SQLite.CreateFlags.None;
            var key = typeof(T).GetProperties().FirstOrDefault(p => p.IsDefined(typeof(PrimaryKeyAttribute)));
            if (key != null)
            {
                flags |= global::SQLite.CreateFlags.ImplicitPK;
                if (key.IsDefined(typeof(AutoIncrementAttribute)))
                    flags |= global::SQLite.CreateFlags.AutoIncPK;
            }
            return CreateTable<T>(flags);
        }
    }
}
