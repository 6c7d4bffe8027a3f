// Stand-in for AndroidHUD's AndHUD: one HUD at a time over the app, its text shown by the device
// (StandIn.Device ShowHud / HudToast / DismissHud). Like the real one it may be called from any thread:
// the work is done on the UI thread. A timeout dismisses the HUD it was given with.
using System;
using System.Threading.Tasks;
using Android.Content;
using StandIn;

namespace AndroidHUD
{
    public enum MaskType { Clear, Black }

    public class AndHUD
    {
        public static AndHUD Shared { get; } = new AndHUD();

        int shown; // counts the HUDs shown, so a timeout dismisses only its own

        public void Show(Context context, string status = null, int progress = -1, MaskType maskType = MaskType.Black,
            TimeSpan? timeout = null, Action clickCallback = null, bool centered = true)
        {
            OnUi(device =>
            {
                int mine = ++shown;
                device.ShowHud(status ?? "");
                if (timeout.HasValue)
                    Task.Delay(timeout.Value).ContinueWith(_ => OnUi(d => { if (shown == mine) d.DismissHud(); }));
            });
        }

        public void ShowToast(Context context, string status, MaskType maskType = MaskType.Black) =>
            OnUi(device => device.HudToast(status));

        public void Dismiss(Context context = null) => OnUi(device => { shown++; device.DismissHud(); });

        static void OnUi(Action<Device> work)
        {
            var device = Device.Current;
            if (device.IsUiThread) work(device); else device.Post(() => work(device));
        }
    }
}
