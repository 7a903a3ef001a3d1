using System;
using Org.BouncyCastle.Crypto.Parameters;
using DraraRen.Base;

namespace DraraRen.Services.Cryptography
{
    /// <summary>
    ///
    ///  1. Generate (negotiate) shared secret:
    ///     ss = generateSharedSecret()
    ///
    ///  2. Hash(SS) with SHA-256
    /// </summary>
    static class KeyGenerator
    {
        /// <summary>
        /// Holds the two 16-byte session keys split from one SHA-256 digest of the ECDH shared
        /// secret.
        /// </summary>
        public class GeneratedKey
        {
            public byte[] AES { get; set; }
            public byte[] HMAC { get; set; }
        }

        /// <summary>
        /// The AES key is the first 16 bytes and the HMAC key the last 16 bytes of SHA-256(ss),
        /// where ss is the shared secret obtained using secp192r1.
        /// </summary>
        public static GeneratedKey CreateKeys(ECPrivateKeyParameters ownPrivateKey, byte[] otherPublicKey)
        {
            // Both sides must use the same curve and point encoding, or the secrets differ and
            // every derived key mismatches.
            var ss = Secp192r1.CreateSharedSecret(ownPrivateKey, otherPublicKey);

            var hash = SHA256Generator.CreateHash(ss);
            var aesKey = new byte[16];
            var hmacKey = new byte[16];
            // Bytes 0..15 of the 32-byte digest become the AES key and bytes 16..31 the HMAC key,
            // so the two keys never overlap.
            Buffer.BlockCopy(hash, 0, aesKey, 0, 16);
            Buffer.BlockCopy(hash, 16, hmacKey, 0, 16);

            return new GeneratedKey
            {
                AES = aesKey,
                HMAC = hmacKey
            };
        }
    }
}
