using System;
using Android.App;
using Android.Runtime;

namespace SolleTec.Droid
{
    [Application]
    public class MainApplication : Application
    {
        public MainApplication(IntPtr handle, JniHandleOwnership transfer) : base(handle, transfer)
        {
        }

        public override void OnCreate()
        {
            base.OnCreate();
            SharedPrefs.context = this;
            Util.context = this;
            // a later start goes straight to the scan screen: the services chosen with the mode are needed again
            if (SharedPrefs.IsModeSelected)
            {
                SharesOptionSelectionActivity.RegisterServices(this);
            }
        }
    }
}
