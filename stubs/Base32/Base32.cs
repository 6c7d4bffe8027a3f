// Stand-in for the Base32 package's System.Text.Base32: RFC 4648 Base32 (padded with '='), handed on to SimpleBase.
namespace System.Text
{
    public static class Base32
    {
        public static string ToBase32String(byte[] data) => SimpleBase.Base32.Rfc4648.Encode(data, true);

        public static byte[] FromBase32String(string text) => SimpleBase.Base32.Rfc4648.Decode(text);
    }
}
