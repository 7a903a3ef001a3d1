/*
 * Computes the 32-byte SHA-256 digest of a byte array, using a fresh disposable .NET hash instance
 * per call.
 */
namespace DraraRen.Services.Cryptography
{
    using System.Security.Cryptography;

    static class SHA256Generator
    {
        public static byte[] CreateHash(byte[] data)
        {
            using (SHA256 sha256 = SHA256.Create())
            {
                var hash = sha256.ComputeHash(data);
                return hash;
            }
        }
    }
}
