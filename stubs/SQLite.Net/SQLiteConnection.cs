// Stand-in for SQLite.Net-PCL's SQLiteConnection: the connection the app builds from a platform and a
// database path, handing on to sqlite-net-pcl's connection (Table<T>, Insert, Update, Delete come from it).
using System;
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
        // become its create flags; a Table name other than the class name is not supported.
        public global::SQLite.CreateTableResult CreateTable<T>()
        {
            var flags = global::SQLite.CreateFlags.None;
            var key = typeof(T).GetProperties().FirstOrDefault(p => p.IsDefined(typeof(PrimaryKeyAttribute)));
            if (key != null)
            {
                if (key.Name != "Id")
                    throw new NotSupportedException("SQLite.Net stand-in: the primary key must be named Id");
                flags |= global::SQLite.CreateFlags.ImplicitPK;
                if (key.IsDefined(typeof(AutoIncrementAttribute)))
                    flags |= global::SQLite.CreateFlags.AutoIncPK;
            }
            var table = typeof(T).GetCustomAttribute<TableAttribute>();
            if (table != null && table.Name != typeof(T).Name)
                throw new NotSupportedException("SQLite.Net stand-in: the table must be named as its class");
            return CreateTable<T>(flags);
        }
    }
}
