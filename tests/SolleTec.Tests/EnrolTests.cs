using System;
using System.Collections.Generic;
using System.IO;
using SkiaSharp;
using Xunit;

namespace SolleTec.Tests
{
    // Enrolment by photo and by signature on a new install in enterprise mode.
    public class EnrolTests
    {
        /// <summary>
        /// With no data directory this is a new install: enterprise mode is chosen and the host is
        /// entered first.
        /// </summary>
        static Phone Enterprise(string host, int cameras = 2)
        {
            var phone = new Phone(null, cameras);
            phone.Run("tap btnenterprise");
            phone.Run("type edtHostURL " + host);
            phone.Run("tap btnsubmit");
            return phone;
        }

        // The shares are shown with timed animations: let time pass until the app gets there.
        static void Until(Phone phone, Func<bool> done)
        {
            // This waits at most 60 times 250 ms, 15 s of device time. On timeout it returns
            // quietly, so each caller asserts afterwards.
            for (int i = 0; i < 60 && !done(); i++) phone.Device.Wait(250);
        }

        static List<string> Toasts(Phone phone) => phone.Device.AllToasts;

        // A landscape picture, left half red, right half blue, in the phone's storage for `camera FILE`.
        static string Picture(Phone phone)
        {
            using var bitmap = new SKBitmap(64, 48);
            using (var canvas = new SKCanvas(bitmap))
            using (var blue = new SKPaint { Color = SKColors.Blue })
            {
                canvas.Clear(SKColors.Red);
                // x 32, width 32 covers the right half of the 64-pixel-wide picture.
                canvas.DrawRect(32, 0, 32, 48, blue);
            }
            string path = Path.Combine(phone.DataDir, "picture.png");
            using (var data = bitmap.Encode(SKEncodedImageFormat.Png, 100)) File.WriteAllBytes(path, data.ToArray());
            return path;
        }

        /// <summary>
        /// These are the share files the server writes, read straight from its state.
        /// </summary>
        static string[] Shares() => Directory.GetFiles(SolleTecServer.State.Current.SharesDir);

        // Once the server has split the picture, it loses both shares before the app (a second later) fetches them.
        static void LoseShares(Phone phone, int before)
        {
            // Waiting for two more files than before the capture means both shares of this picture
            // exist before they are removed.
            Until(phone, () => Shares().Length >= before + 2);
            foreach (var f in Shares()) File.Delete(f);
        }

        [Fact]
        public void PhotoEnrolment()
        {
            using var phone = Enterprise(Server.Url);
            phone.Run("tap btnCamera");
            Assert.Contains("snackbar_text \"Camera access", phone.Run("deny"));
            phone.Run("tap snackbar_action");
            // The first allow answers the camera request, which is followed by the storage
            // request; the second allow brings up the preview.
            Assert.Contains("permission request: android.permission.WRITE_EXTERNAL_STORAGE", phone.Run("allow"));
            Assert.Contains("surfaceView1 [camera 0 preview]", phone.Run("allow"));
            Assert.Contains("[camera 1 preview]", phone.Run("tap ivswitchcamera"));
            // This switches back to camera 0, so the picture is turned as for the back camera.
            phone.Run("tap ivswitchcamera");
            phone.Run("camera " + Picture(phone));
            phone.Run("tap ivcapture");
            Until(phone, () => phone.Top == "ScannerActivity");

            Assert.Equal(new[] { "ScanActivity", "ScannerActivity" }, phone.Stack);
            // Only the base32 alphabet, A-Z and 2-7.
            Assert.Matches("^[A-Z2-7]+$", phone.Pref("DeviceId"));
            Assert.Equal(phone.Pref("DeviceId"), phone.Static("SharedPrefs", "DeviceID"));
            Assert.Equal(true, phone.Static("SharedPrefs", "SharesGenerated"));
            // saved at 360x350 and turned a quarter clockwise (back camera): red above, blue below
            using var saved = SKBitmap.Decode(Path.Combine(phone.DataDir, "files", "sharesPic.png"));
            // 360x350 turned a quarter gives width 350 and height 360. Pixel (175, 20) lies in the
            // former left half, pixel (175, 340) in the right.
            Assert.Equal((350, 360), (saved.Width, saved.Height));
            Assert.Equal(SKColors.Red, saved.GetPixel(175, 20));
            Assert.Equal(SKColors.Blue, saved.GetPixel(175, 340));
        }

        [Fact]
        public void SignatureEnrolmentRefusesABlankPad()
        {
            using var phone = Enterprise(Server.Url);
            // camera denied for good: the settings dialog, where the user allows it
            phone.Run("tap btnSign");
            phone.Run("deny");
            phone.Run("tap snackbar_action");
            // A second denial counts as denied for good and offers the settings instead of a new
            // request.
            Assert.Contains("Please open settings", phone.Run("deny"));
            phone.Run("button positive");
            phone.Run("allow");
            phone.Run("back");
            phone.Run("tap btnSign");
            Assert.Equal("SignaturePadActivity", phone.Top);

            Assert.Contains("message: No signature to save.", phone.Run("tap btnSave"));
            phone.Run("button neutral");
            phone.Run("draw 40,60 120,20 200,90");
            phone.Run("tap btnSave");
            Until(phone, () => phone.Screen().Contains("Scan your SecureCode"));

            Assert.Matches("^[A-Z2-7]+$", phone.Pref("DeviceId"));
            Assert.Equal(new[] { "ScanActivity", "ScannerActivity" }, phone.Stack);
        }

        [Fact]
        public void PhotoWithoutNetworkOrServerIsRefused()
        {
            // With one camera the switch to the front camera is refused. The host is one the
            // capture is expected to fail to reach.
            using var phone = Enterprise("http://127.0.0.1:1", cameras: 1);
            phone.Run("tap btnCamera");
            phone.Run("allow");
            phone.Run("allow");
            Assert.Contains("toast: Front Camera not available", phone.Run("tap ivswitchcamera"));
            // With the network off, the capture is refused with the network toast before any
            // request.
            phone.Run("network off");
            phone.Run("tap ivcapture");
            Until(phone, () => Toasts(phone).Contains("Please check your network connection and try again!!"));
            Assert.Contains("Please check your network connection and try again!!", Toasts(phone));
            phone.Run("network on");
            phone.Run("tap ivcapture");
            Until(phone, () => phone.Screen().Contains("Request Timedout"));
            Assert.Contains("message: Request Timedout!!Error:Unable to connect to server", phone.Screen());
            // Dismissing the error must leave the buttons enabled for another try.
            Assert.DoesNotContain("(disabled)", phone.Run("button positive"));
            // A failed enrolment keeps no device ID and leaves SharesGenerated false.
            Assert.Null(phone.Pref("DeviceId"));
            Assert.Equal(false, phone.Static("SharedPrefs", "SharesGenerated"));
        }

        [Fact]
        public void PhotoAfterLeavingTheCameraOrLosingTheShares()
        {
            using var phone = Enterprise(Server.Url);
            phone.Run("tap btnCamera");
            phone.Run("allow");
            phone.Run("allow");
            phone.Run("tap ivswitchcamera");
            // a login notification takes the user away from the front camera, and back
            string qr = Convert.ToBase64String(Server.QrData(Server.Issue("Login", "alice")));
            phone.Run("push login {\"UserName\":\"alice\",\"QrData\":\"" + qr + "\"}");
            phone.Run("notification 1");
            // Back from the login must return to the front camera that was chosen before leaving.
            Assert.Contains("surfaceView1 [camera 1 preview]", phone.Run("back"));

            int before = Shares().Length;
            phone.Run("tap ivcapture");
            LoseShares(phone, before);
            Until(phone, () => Toasts(phone).Contains("Unable to connect to server,Please try again!!"));
            Assert.Contains("Unable to connect to server,Please try again!!", Toasts(phone));
            Assert.DoesNotContain("(disabled)", phone.Screen());
        }

        [Fact]
        public void SignatureWhosePictureOrSharesFailIsReported()
        {
            using var phone = Enterprise(Server.Url);
            phone.Run("tap btnSign");
            phone.Run("allow");
            phone.Run("allow");
            // the picture cannot be stored and read back
            string stored = Path.Combine(phone.DataDir, "files", "sharesPic.png");
            // A directory in place of the file makes storing the picture fail.
            Directory.CreateDirectory(stored);
            phone.Run("draw 40,60 120,20 200,90");
            phone.Run("tap btnSave");
            // The failure must close the progress display.
            Until(phone, () => phone.Device.Hud == null);
            Assert.Null(phone.Device.Hud);
            Assert.Contains("Unable to generate SecureShares,Please try again!!", Toasts(phone));

            // With the directory gone, the next attempt can store the picture and reaches the
            // share download.
            Directory.Delete(stored);
            int before = Shares().Length;
            phone.Run("draw 40,60 120,20 200,90");
            phone.Run("tap btnSave");
            LoseShares(phone, before);
            Until(phone, () => Toasts(phone).Contains("Unable to connect to server,Please try again!!"));
            Assert.Contains("Unable to connect to server,Please try again!!", Toasts(phone));
            Assert.Null(phone.Pref("DeviceId"));
        }
    }
}
