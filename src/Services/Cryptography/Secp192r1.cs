/*
 * Wraps BouncyCastle operations on the secp192r1 curve: key-pair generation, SHA-256 ECDSA signing
 * and verification, SM2 encryption, ECDH shared secrets, and public-key encoding. Public keys and
 * signatures travel as raw 48-byte arrays made of two 24-byte big-endian halves, X|Y or r|s. The
 * encode and decode methods convert these to and from BouncyCastle point objects and DER
 * signatures. Domain parameters are looked up by curve name on each call, so the methods share no
 * state.
 */
using Org.BouncyCastle.Asn1.X9;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Digests;
using Org.BouncyCastle.Crypto.Engines;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Crypto.Signers;
using Org.BouncyCastle.Math.EC;
using Org.BouncyCastle.Security;
using System;
using System.Linq;
using DraraRen.Base;

namespace DraraRen.Services.Cryptography
{
    public static class Secp192r1
    {
        /// <summary>
        /// One coordinate or signature component is 24 bytes, so a raw key or signature is 48.
        /// </summary>
        public const int KEY_SIZE_BYTES = 48;

        /// <summary>
        /// Generiert ein neues Schlüsselpaar, unabhängig von einem Partner.
        /// </summary>
        public static AsymmetricCipherKeyPair GenerateKeyPair()
        {
            ECDomainParameters domainParams = CreateDomainParams();

            SecureRandom rnd = new SecureRandom();
            ECKeyGenerationParameters ecGP = new ECKeyGenerationParameters(domainParams, rnd);
            // The "ECDSA" name only labels the generated key parameters; the key itself is an
            // ordinary secp192r1 scalar and point.
            ECKeyPairGenerator generator = new ECKeyPairGenerator("ECDSA");
            generator.Init(ecGP);
            var keys = generator.GenerateKeyPair();

            return keys;
        }

        /// <summary>
        /// Erzeugt die signatur eines byte Arrays und prüft gegen den öffentlichen Schlüssel.
        /// Wenn die Prüfung nicht intern erfolgreich ist, wird erneut versucht zu signieren.
        /// </summary>
        public static byte[] SignByteArray(byte[] dataToSign, AsymmetricCipherKeyPair keyPair)
        {
            bool valid;
            byte[] signatureBytes;
            // The public key is encoded once, and each candidate is checked through the same
            // 48-byte decode path a receiver would use.
            byte[] publicKey = EncodePublicKeyToBytes(keyPair.Public);

            int i = 0;
            do
            {
                ++i;
                signatureBytes = SignByteArrayOnce(dataToSign, keyPair);
                valid = VerifySignature(dataToSign, signatureBytes, publicKey);
            }
            while (i <= 50 && (!valid || signatureBytes.Length != KEY_SIZE_BYTES));

            return signatureBytes;
        }

        private static byte[] SignByteArrayOnce(byte[] dataToSign, AsymmetricCipherKeyPair keyPair)
        {
            ISigner sig = Org.BouncyCastle.Security.SignerUtilities.GetSigner("SHA-256withECDSA");
            sig.Init(true, keyPair.Private);
            sig.BlockUpdate(dataToSign, 0, dataToSign.Length);

            byte[] signature = sig.GenerateSignature();

            using (Org.BouncyCastle.Asn1.Asn1InputStream ais = new Org.BouncyCastle.Asn1.Asn1InputStream(signature))
            {
                // get r and s from signature object
                Org.BouncyCastle.Asn1.Asn1Sequence seq = (Org.BouncyCastle.Asn1.Asn1Sequence)ais.ReadObject();
                // BigInteger.ToByteArray is signed and minimal: an r with its top bit set gains a
                // leading 0x00 (25 bytes), and a small r may be 23 bytes, so r|s is not always 48
                // bytes, which the caller's length check catches.
                byte[] r = ((Org.BouncyCastle.Asn1.DerInteger)seq[0]).Value.ToByteArray();
                byte[] s = ((Org.BouncyCastle.Asn1.DerInteger)seq[1]).Value.ToByteArray();

                var result = new System.Collections.Generic.List<byte>();
                result.AddRange(r);
                result.AddRange(s);
                return result.ToArray();
            }
        }

        public static bool VerifySignature(byte[] dataToVerify, byte[] signature, byte[] publicKeyBytes)
        {
            var otherPublicKeyParams = DecodePublicKey(publicKeyBytes);
            bool ok = VerifySignature(dataToVerify, signature, otherPublicKeyParams);
            return ok;
        }

        public static bool VerifySignature(byte[] dataToVerify, byte[] signature, ECPublicKeyParameters publicKeyParams)
        {
            // Anything but exactly 48 bytes is reported as invalid instead of throwing.
            if (signature.Length != KEY_SIZE_BYTES)
            {
                return false;
            }
            // Rebuilds the DER SEQUENCE of two INTEGERs that BouncyCastle's signer expects,
            // reading r from bytes 0..23 and s from 24..47 as unsigned values.
            byte[] signatureBytes = new Org.BouncyCastle.Asn1.DerSequence(
                new Org.BouncyCastle.Asn1.DerInteger(new Org.BouncyCastle.Math.BigInteger(1, signature.Take(24).ToArray())),
                new Org.BouncyCastle.Asn1.DerInteger(new Org.BouncyCastle.Math.BigInteger(1, signature.Skip(24).ToArray())))
                .GetDerEncoded();

            ISigner sig = Org.BouncyCastle.Security.SignerUtilities.GetSigner("SHA-256withECDSA");
            sig.Init(false, publicKeyParams);
            sig.BlockUpdate(dataToVerify, 0, dataToVerify.Length);

            bool ok = sig.VerifySignature(signatureBytes);
            return ok;
        }

        public static byte[] Crypt(byte[] dataToCrypt, byte[] publicKey)
        {
            var otherPublicKeyParams = DecodePublicKey(publicKey);
            return Crypt(dataToCrypt, otherPublicKeyParams);
        }

        public static byte[] Crypt(byte[] dataToCrypt, ECPublicKeyParameters publicKeyParameters)
        {
            // Uses SM2 encryption with a fresh SecureRandom, so encrypting the same data twice
            // gives different ciphertexts, each longer than the input.
            var engine = new SM2Engine();
            engine.Init(true, new ParametersWithRandom(publicKeyParameters, new SecureRandom()));
            var bytes = engine.ProcessBlock(dataToCrypt, 0, dataToCrypt.Length);
            return bytes;
        }

        public static byte[] Decrypt(byte[] dataToDecrypt, ECPrivateKeyParameters privateKeyParameters)
        {
            var engine = new SM2Engine();
            // Needs the private key that matches the public key used in Crypt; no randomness is
            // involved on this side.
            engine.Init(false, privateKeyParameters);
            var bytes = engine.ProcessBlock(dataToDecrypt, 0, dataToDecrypt.Length);
            return bytes;
        }

        public static byte[] EncodePublicKeyToBytes(AsymmetricKeyParameter keyParam)
        {
            var encoded = (keyParam as ECPublicKeyParameters).Q.GetEncoded();

            byte[] keyBytes;
            // An uncompressed point encodes as 0x04 followed by X and Y (1 + 24 + 24 = 49 bytes);
            // dropping the prefix gives the 48-byte form, and any other encoding length is
            // returned as is.
            if (encoded.Length == 49)
            {
                // fixing some issues
                keyBytes = new byte[KEY_SIZE_BYTES];
                Buffer.BlockCopy(encoded, 1, keyBytes, 0, KEY_SIZE_BYTES);
            }
            else
            {
                keyBytes = encoded;
            }

            return keyBytes;
        }

        public static ECPublicKeyParameters DecodePublicKey(byte[] publicKeyBytes)
        {
            // The 48-byte key is split into X and Y, each read as an unsigned big-endian integer.
            var x = new Org.BouncyCastle.Math.BigInteger(1, Utils.ArrayCopyOfRange(publicKeyBytes, 0, 24));
            var y = new Org.BouncyCastle.Math.BigInteger(1, Utils.ArrayCopyOfRange(publicKeyBytes, 24, 48));

            var curve = GetCurve();
            var domainParams = CreateDomainParams();

            // The point is bound to freshly created domain parameters for the same named curve.
            ECPoint point = curve.Curve.CreatePoint(x, y);
            ECPublicKeyParameters publicKey = new ECPublicKeyParameters(point, domainParams);

            return publicKey;
        }

        public static byte[] CreateSharedSecret(ECPrivateKeyParameters ownPrivateKey, byte[] otherPublicKey)
        {
            var otherPublicKeyParams = DecodePublicKey(otherPublicKey);
            var bytes = CreateSharedSecret(ownPrivateKey, otherPublicKeyParams);
            return bytes;
        }

        public static byte[] CreateSharedSecret(ECPrivateKeyParameters ownPrivateKey, ECPublicKeyParameters otherPublicKey)
        {
           IBasicAgreement agreement = Org.BouncyCastle.Security.AgreementUtilities.GetBasicAgreement("ECDH");
           agreement.Init(ownPrivateKey);
           // ECDH yields the X coordinate of the shared point, computed from own private scalar
           // and the other side's public point.
           var sharedSecret = agreement.CalculateAgreement(otherPublicKey);
           // ToByteArrayUnsigned drops leading zeros, so the secret is usually 24 bytes but
           // shorter when its top byte is zero; KeyGenerator hashes whatever length comes back.
           return sharedSecret.ToByteArrayUnsigned();
        }

        public static ECDomainParameters CreateDomainParams()
        {
            X9ECParameters curve = GetCurve();

            // Copies the curve, base point G, order N, cofactor H and seed from the named-curve
            // entry.
            ECDomainParameters domainParams = new ECDomainParameters(
                curve.Curve, curve.G, curve.N, curve.H, curve.GetSeed());

            return domainParams;
        }

        public static X9ECParameters GetCurve()
        {
            // Looked up by name on every call; both parties must use this same curve for keys,
            // secrets and signatures to match.
            X9ECParameters curve = Org.BouncyCastle.Asn1.X9.ECNamedCurveTable.GetByName("secp192r1");
            return curve;
        }
    }
}
