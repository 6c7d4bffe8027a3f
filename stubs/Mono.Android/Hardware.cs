// Stand-in for Mono.Android's Android.Hardware.Camera (the old camera API): the device has
// Device.Cameras cameras (0 faces back, 1 front); a picture is the file the `camera FILE` command
// named, or a plain grey test picture when none was named.
using System.Collections.Generic;
using Android.Views;
using SkiaSharp;
using StandIn;

namespace Android.Hardware
{
    public class Camera : Java.Lang.Object
    {
        public interface IPictureCallback { void OnPictureTaken(byte[] data, Camera camera); }
        public interface IPreviewCallback { void OnPreviewFrame(byte[] data, Camera camera); }
        public interface IShutterCallback { void OnShutter(); }

        public class Parameters : Java.Lang.Object
        {
            internal readonly Dictionary<string, string> Values = new Dictionary<string, string>();
            public void Set(string key, string value) => Values[key] = value;
            public void SetRotation(int rotation) => Values["rotation"] = rotation.ToString();
        }

        readonly Device device;
        readonly int id;
        Parameters parameters = new Parameters();
        SurfaceView.SurfaceHolder display;
        bool previewing, released;

        Camera(Device device, int id) { this.device = device; this.id = id; }

        public static int NumberOfCameras => Device.Current.Cameras;

        /// <summary>The first back-facing camera (camera 0), or null when the device has none.</summary>
        public static Camera Open() => Device.Current.Cameras > 0 ? Open(0) : null;
        public static Camera Open(int cameraId)
        {
            var d = Device.Current;
            lock (d.OpenCameras)
            {
                if (cameraId < 0 || cameraId >= d.Cameras || !d.OpenCameras.Add(cameraId))
                    throw new Java.Lang.RuntimeException("Fail to connect to camera service");
            }
            return new Camera(d, cameraId);
        }

        void Alive() { if (released) throw new Java.Lang.RuntimeException("Camera is being used after Camera.release() was called"); }

        public Parameters GetParameters()
        {
            Alive();
            var copy = new Parameters();
            foreach (var kv in parameters.Values) copy.Values[kv.Key] = kv.Value;
            return copy;
        }
        public void SetParameters(Parameters p) { Alive(); parameters = p; }
        /// <summary>
        /// The orientation is only checked for a released camera and is otherwise ignored. Android
        /// rotates the preview by the given degrees.
        /// </summary>
        public void SetDisplayOrientation(int degrees) => Alive();
        public void SetPreviewDisplay(ISurfaceHolder holder) { Alive(); display = holder as SurfaceView.SurfaceHolder; }
        /// <summary>
        /// The callback is dropped and no frames are ever delivered; Android calls OnPreviewFrame
        /// for each preview frame.
        /// </summary>
        public void SetPreviewCallback(IPreviewCallback cb) { }

        public void StartPreview()
        {
            Alive();
            previewing = true;
            if (display != null) display.Showing = "camera " + id + " preview";
        }
        public void StopPreview()
        {
            if (released) return;
            previewing = false;
            if (display != null) display.Showing = null;
        }
        public void Release()
        {
            if (released) return;
            StopPreview();
            released = true;
            lock (device.OpenCameras) device.OpenCameras.Remove(id);
        }

        /// <summary>Stops the preview and, on the UI thread, calls the shutter, the raw (no data) and the
        /// JPEG callback with the picture.</summary>
        public void TakePicture(IShutterCallback shutter, IPictureCallback raw, IPictureCallback jpeg)
        {
            Alive();
            if (!previewing) throw new Java.Lang.RuntimeException("takePicture failed");
            StopPreview();
            var data = device.NextPicture ?? TestPicture();
            device.Post(() =>
            {
                shutter?.OnShutter();
                raw?.OnPictureTaken(null, this);
                jpeg?.OnPictureTaken(data, this);
            });
        }

        byte[] TestPicture()
        {
            using var bmp = new SKBitmap(640, 480);
            using (var c = new SKCanvas(bmp))
            {
                c.Clear(new SKColor(128, 128, 128));
                using var paint = new SKPaint { Color = id == 0 ? new SKColor(60, 90, 160) : new SKColor(160, 90, 60) };
                c.DrawCircle(320, 240, 150, paint);
            }
            using var image = SKImage.FromBitmap(bmp);
            using var encoded = image.Encode(SKEncodedImageFormat.Jpeg, 90);
            return encoded.ToArray();
        }
    }
}
