/*
 * Models a 116-byte certificate. It is either generated locally as a self-signed type-0xFF
 * certificate with a fresh secp192r1 key pair, or parsed from received bytes. Parsed certificates
 * keep their raw bytes and public key, so ConvertToBytes and GetPublicKeyAsBytes return those
 * unchanged. Generated certificates build both from KeyPair, and Secp192r1 signs their first 68
 * bytes. Only generated certificates yield a private key through GetPrivateKey.
 */
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Parameters;
using System;
using DraraRen.Base;
using DraraRen.Services.Protocol;

namespace DraraRen.Services.Cryptography
{
    public class PRIVAVEXCertificate
    {
        public const byte TYP_SELFSIGNED = 0xff;

        public byte Typ { get; private set; }
        public byte[] ID { get; private set; }
        public byte ID16 { get; private set; }
        public byte[] AllowedCommands { get; private set; }
        public AsymmetricCipherKeyPair KeyPair { get; private set; }

        /// <summary>
        /// Set only by CreateFromBytes; when present it is returned by GetPublicKeyAsBytes instead
        /// of encoding KeyPair.Public.
        /// </summary>
        private byte[] PublicKey { get; set; }
        private byte[] CertificateBytes { get; set; }

        private PRIVAVEXCertificate()
        {
        }

        /// <summary>
        /// Generiert ein neues Cert (ein self-signed persönliches PRIVAVEX-Certificate vom Typ 0xFF)
        /// </summary>
        public static PRIVAVEXCertificate CreateSelfSigned()
        {
            PRIVAVEXCertificate cert = new PRIVAVEXCertificate();
            cert.Typ = TYP_SELFSIGNED;
            // ID gets 15 random bytes, AllowedCommands is two zero bytes and ID16 is zero;
            // PublicKey and CertificateBytes stay null, so ConvertToBytes builds and signs fresh
            // bytes.
            cert.ID = RandomGenerator.CreateBytes(15);
            cert.ID16 = 0;
            cert.AllowedCommands = new byte[2];
            cert.KeyPair = Secp192r1.GenerateKeyPair();

            string publicKey = Utils.toHex(Secp192r1.EncodePublicKeyToBytes(cert.KeyPair.Public));
            Log.CryptoDetails.i("App-Public-Key=" + publicKey);

            return cert;
        }

        public static PRIVAVEXCertificate CreateFromBytes(byte[] certificateBytes)
        {
            // Any length other than 116 is rejected before any field is read.
            if (certificateBytes.Length != 116)
            {
                throw new TaException("Invalid length");
            }

            PRIVAVEXCertificate cert = new PRIVAVEXCertificate();
            cert.Typ = certificateBytes[0];
            cert.ID = BytesHelper.ReadBytes(certificateBytes, 1, 15);
            cert.AllowedCommands = BytesHelper.ReadBytes(certificateBytes, 16, 2);
            cert.ID16 = BytesHelper.ReadByte(certificateBytes, 18);
            // Byte 19 is not read, and the signature region 68..115 is kept only inside
            // CertificateBytes; KeyPair stays null, so GetPrivateKey returns null for parsed
            // certificates.
            cert.PublicKey = BytesHelper.ReadBytes(certificateBytes, 20, 48);
            cert.CertificateBytes = certificateBytes;

            return cert;
        }

        public byte[] ConvertToBytes()
        {
            if (CertificateBytes != null && CertificateBytes.Length > 0)
            {
                return CertificateBytes;
            }

            // Layout: byte 0 type, 1-15 ID, 16-17 allowed commands, 18 ID16, 19 zero, 20-67 public
            // key, 68-115 signature.
            byte[] bytes = new byte[116];
            bytes[0] = Typ;
            Buffer.BlockCopy(ID, 0, bytes, 1, 15);
            Buffer.BlockCopy(AllowedCommands, 0, bytes, 16, 2);
            bytes[18] = ID16;
            bytes[19] = 0x00;
            
            byte[] publicKeyBytes = GetPublicKeyAsBytes();
            Buffer.BlockCopy(publicKeyBytes, 0, bytes, 20, 48);
            
            // The signature covers bytes 0..67, every field before it; ECDSA signing is randomized
            // and this result is not cached, so each call on a generated certificate yields
            // different signature bytes.
            byte[] dataToSign = new byte[68];
            Buffer.BlockCopy(bytes, 0, dataToSign, 0, 68);

            byte[] signature = Secp192r1.SignByteArray(dataToSign, KeyPair);
            // SignByteArray aims for a 48-byte r|s signature, which is exactly what this copy
            // takes.
            Buffer.BlockCopy(signature, 0, bytes, 68, 48);

            return bytes;
        }

        public byte[] GetPublicKeyAsBytes()
        {
            if (PublicKey != null && PublicKey.Length > 0)
            {
                return PublicKey;
            }

            byte[] publicKeyBytes = Secp192r1.EncodePublicKeyToBytes(KeyPair.Public);
            return publicKeyBytes;
        }

        public ECPrivateKeyParameters GetPrivateKey()
        {
            if (KeyPair != null && KeyPair.Private != null)
            {
                return KeyPair.Private as ECPrivateKeyParameters;
            }
            else
            {
                return null;
            }
        }
    }
}
