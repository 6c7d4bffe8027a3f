using System.IO;
using System.Threading.Tasks;
using Android.Graphics;
using SharedClient;

namespace SolleTec.Droid
{
    public class ImageService : IImageService
    {
        public Task<byte[]> GetByteArrayFromImage(string filepath)
        {
            return Task.Run(() => File.ReadAllBytes(filepath));
        }

        /// <summary>
        /// Scales to exactly width x height; fractions are truncated and the aspect ratio is not
        /// kept. PNG is lossless, so the quality value 100 has no effect. The work runs off the UI
        /// thread.
        /// </summary>
        public Task<byte[]> ReduceSize(byte[] imageData, float width, float height)
        {
            return Task.Run(() =>
            {
                using (Bitmap original = BitmapFactory.DecodeByteArray(imageData, 0, imageData.Length))
                using (Bitmap resized = Bitmap.CreateScaledBitmap(original, (int)width, (int)height, false))
                using (var stream = new MemoryStream())
                {
                    resized.Compress(Bitmap.CompressFormat.Png, 100, stream);
                    return stream.ToArray();
                }
            });
        }
    }
}
