using System.Threading.Tasks;

namespace SharedClient

{
    /// <summary>
    /// Both operations are asynchronous and return raw image bytes.
    /// </summary>
    public interface IImageService
    {
        Task<byte[]> ReduceSize( byte[] imageData, float width, float height);
        Task<byte[]> GetByteArrayFromImage(string filepath);
    }

}
