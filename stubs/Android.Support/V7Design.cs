// Stand-in for Xamarin.Android.Support.v7.AppCompat (AppCompatActivity) and Xamarin.Android.Support.Design
// (Snackbar: a bar with its text and action button put at the bottom of the layout it is made for).
using System;
using Android.Graphics;
using Android.Views;
using Android.Widget;

namespace Android.Support.V7.App
{
    public class AppCompatActivity : Android.App.Activity { }
}

namespace Android.Support.Design.Widget
{
    public class Snackbar : Java.Lang.Object
    {
        // the app shows only bars that stay until their action is tapped
        public const int LengthIndefinite = -2;

        static Snackbar shown; // one bar at a time: a new one takes the place of the old
        readonly ViewGroup parent;
        readonly LinearLayout layout;
        readonly Button action;

        Snackbar(Android.Views.View view, string message)
        {
            // the root of the view's layout, as the real one looks for the content frame
            parent = view as ViewGroup;
            for (var p = view.Parent; p is ViewGroup g; p = g.Parent) parent = g;
            var context = view.Context;
            layout = new LinearLayout(context);
            // the design library's ids, merged into the app's as aapt does
            action = new Button(context) { Id = StandIn.Device.Current.LibraryId("snackbar_action"), Visibility = ViewStates.Gone };
            layout.AddView(new TextView(context) { Id = StandIn.Device.Current.LibraryId("snackbar_text"), Text = message });
            layout.AddView(action);
        }

        public static Snackbar Make(Android.Views.View view, int resId, int duration) =>
            new Snackbar(view, view.Context.GetString(resId));

        public Android.Views.View View => layout;

        public Snackbar SetActionTextColor(int color) { action.SetTextColor(new Color(color)); return this; }

        public Snackbar SetAction(int resId, Action<Android.Views.View> clickHandler)
        {
            action.Text = layout.Context.GetString(resId);
            action.Visibility = ViewStates.Visible;
            action.Click += (sender, e) => { clickHandler(action); Dismiss(); };
            return this;
        }

        public void Show()
        {
            if (parent == null || layout.Parent != null) return;
            shown?.Dismiss();
            shown = this;
            parent.AddView(layout);
        }

        void Dismiss() => (layout.Parent as ViewGroup)?.RemoveView(layout);
    }
}
