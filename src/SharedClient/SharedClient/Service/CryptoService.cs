/*
 * Converts bytes to Base64 text and back, so DecryptData returns the exact bytes that EncryptData
 * was given.
 */
namespace SharedClient
{
    using System;

    public class CryptoService : ICryptoService
    {
        public string EncryptData(byte[] data)
        {
            string ConvertedText = Convert.ToBase64String(data);
            return ConvertedText;
        }

        public byte[] DecryptData(string data)
        {
            // Throws FormatException when the text is not valid Base64.
            byte[] ConvertedData = Convert.FromBase64String(data);
            return ConvertedData;
        }      
    }
}
