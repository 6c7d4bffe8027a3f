namespace SharedClient

{
    /// <summary>
    /// Encrypted output travels as a string, and DecryptData takes that string back to bytes.
    /// </summary>
    public interface ICryptoService
    {
        string EncryptData(byte[] data);
        byte[] DecryptData(string data);
    }
}
