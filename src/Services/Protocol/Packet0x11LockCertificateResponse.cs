/*
 * Parses the lock's certificate packet. After the length and type checks, it stores the random
 * bytes. With cryptography on, it reads the lock certificate from bytes 328–443, derives the AES
 * and HMAC keys from the app's private key and the lock's public key, and checks a secp192r1
 * signature over bytes 0–47 against bytes 48–95. The keys set here are the ones every later
 * encrypted packet in this protocol uses, so this response has to be handled first.
 */
using System;
using DraraRen.Base;
using DraraRen.Services.Cryptography;

namespace DraraRen.Services.Protocol
{
    public class Packet0x11LockCertificateResponse
    {
        public const byte InitialByte = 0x11;

        public const int EstimatedLength = 444;

        public static void ReadAndUpdateContext(byte[] rcvData, TaSessionContext context)
        {
            if (rcvData.Length < EstimatedLength)
            {
                throw new TaException("Invalid Length for packet 0x11: Estimated: " + EstimatedLength + " Length: " + rcvData.Length);
            }

        
            if (rcvData[0] != InitialByte)
            {
                throw new TaException("Invalid initial byte for expected data: " + InitialByte);
            }

            // 1..3
            context.Random = BytesHelper.ReadBytes(rcvData, 1, 3);

            if (context.UseCryptography)
            {
                // Lock-Certificate: Byte 328-443
                var lockCertificate = BytesHelper.ReadBytes(rcvData, 328, 116);
                Log.Communication.i("App-Certificate=", Utils.toHex(lockCertificate));
                context.LockCertificate = PRIVAVEXCertificate.CreateFromBytes(lockCertificate);

                // Keys
                var keys = KeyGenerator.CreateKeys(context.AppCertificate.KeyPair.Private as Org.BouncyCastle.Crypto.Parameters.ECPrivateKeyParameters, context.LockCertificate.GetPublicKeyAsBytes());
                context.AESKey = keys.AES;
                context.HMACKey = keys.HMAC;

                // Check Lock-Signatur Byte 48..96
                byte[] lockSignatureFromData = BytesHelper.ReadBytes(rcvData, 48, 48);

                Secp192r1Helper.CheckSignatureInByteArray(rcvData, lockSignatureFromData, context.LockCertificate.GetPublicKeyAsBytes(), new OffsetAndLength(0, 48));
            }
        }
    }
}
