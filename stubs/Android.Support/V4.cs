// Stand-in for Xamarin.Android.Support.v4 (Compat, Core.UI): ActivityCompat and ContextCompat hand the
// permission calls on to the activity's and context's own (API 23) members, NotificationCompat.Builder
// to Notification.Builder, PagerAdapter keeps the pages of a pager.
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.Runtime;
using Android.Views;

namespace Android.Support.V4.Content
{
    public class ContextCompat : Java.Lang.Object
    {
        public static int CheckSelfPermission(Context context, string permission) => (int)context.CheckSelfPermission(permission);

        public static int GetColor(Context context, int id) => context.GetColor(id).ToArgb();
    }
}

namespace Android.Support.V4.App
{
    public class ActivityCompat : Android.Support.V4.Content.ContextCompat
    {
        public interface IOnRequestPermissionsResultCallback
        {
            void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Permission[] grantResults);
        }

        /// <summary>
        /// Unlike ActivityCompat, which below API 23 answers at once with the current grants, this
        /// always hands on to the API 23 Activity member.
        /// </summary>
        public static void RequestPermissions(Activity activity, string[] permissions, int requestCode) =>
            activity.RequestPermissions(permissions, requestCode);

        public static bool ShouldShowRequestPermissionRationale(Activity activity, string permission) =>
            activity.ShouldShowRequestPermissionRationale(permission);
    }

    public class NotificationCompat : Java.Lang.Object
    {
        public class Builder : Java.Lang.Object
        {
            readonly Notification.Builder builder;

            public Builder(Context context) { builder = new Notification.Builder(context); }
            public Builder(Context context, string channelId) { builder = new Notification.Builder(context, channelId); }

            public Builder SetContentTitle(string title) { builder.SetContentTitle(title); return this; }
            public Builder SetContentText(string text) { builder.SetContentText(text); return this; }
            public Builder SetSmallIcon(int icon) { builder.SetSmallIcon(icon); return this; }
            public Builder SetLargeIcon(Bitmap icon) { builder.SetLargeIcon(icon); return this; }
            public Builder SetContentIntent(PendingIntent intent) { builder.SetContentIntent(intent); return this; }
            public Builder SetAutoCancel(bool autoCancel) { builder.SetAutoCancel(autoCancel); return this; }
            public Builder SetPriority(int priority) { builder.SetPriority(priority); return this; }
            public Builder SetDefaults(int defaults) { builder.SetDefaults(defaults); return this; }
            public Builder AddAction(int icon, string title, PendingIntent intent) { builder.AddAction(icon, title, intent); return this; }
            public Notification Build() => builder.Build();
        }
    }
}

namespace Android.Support.V4.View
{
    /// <summary>The pages of a ViewPager: the pager asks for Count, instantiates and destroys pages.</summary>
    public abstract class PagerAdapter : Java.Lang.Object
    {
        public abstract int Count { get; }

        public abstract bool IsViewFromObject(Android.Views.View view, Java.Lang.Object @object);

        public virtual Java.Lang.Object InstantiateItem(ViewGroup container, int position) =>
            throw new Java.Lang.UnsupportedOperationException("Required method instantiateItem was not overridden");

        public virtual void DestroyItem(ViewGroup container, int position, Java.Lang.Object @object) =>
            throw new Java.Lang.UnsupportedOperationException("Required method destroyItem was not overridden");
    }
}
