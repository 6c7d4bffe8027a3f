// Stand-in for SQLite.Net-PCL's platform abstraction and its Xamarin.Android platform; sqlite-net-pcl
// brings the native SQLite itself, so the platform carries nothing.
namespace SQLite.Net.Interop
{
    public interface ISQLitePlatform { }
}

namespace SQLite.Net.Platform.XamarinAndroid
{
    public class SQLitePlatformAndroid : SQLite.Net.Interop.ISQLitePlatform { }
}
