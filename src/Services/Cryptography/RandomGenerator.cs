using Org.BouncyCastle.Security;

namespace DraraRen.Services.Cryptography
{
    /// <summary>
    /// CSRNG using BouncyCastle.
    /// </summary>
    internal static class RandomGenerator
    {
        /// <summary>
        /// Erzeugt beliebige (sichere) Bytes.
        /// </summary>
        public static byte[] CreateBytes(int len)
        {
            // A new SecureRandom per call; len of zero returns an empty array.
            byte[] rnd = new byte[len];

            SecureRandom rndGenerator = new SecureRandom();
            rndGenerator.NextBytes(rnd);

            return rnd;
        }
    }
}
