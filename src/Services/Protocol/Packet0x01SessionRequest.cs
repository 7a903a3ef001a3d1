using DraraRen.Services.Cryptography;
using static DraraRen.Services.Protocol.BytesHelper;

namespace DraraRen.Services.Protocol
{
    /// <summary>
    /// Session Request
    /// </summary>
    public static class Packet0x01SessionRequest
    {
        public const byte InitialByte = 0x01;

        /// <summary>
        /// Lays out the 460-byte request: the packet type at 0, random at 1 to 3, the chip number
        /// at 4 to 15, then, with cryptography, the AES random at 16, encrypted data at 32 to 63,
        /// the signature at 64 to 111 and the certificate at 344 to 459.
        /// </summary>
        public static byte[] Create(TaSessionContext context)
        {
            var data = new byte[460];
            data[0] = Packet0x01SessionRequest.InitialByte;
            WriteByteBlock(context.Random, data, 1, 3); //random
            WriteByteBlock(context.ChipNumber, data, 4, 12); //chip number
            //from here, encrypted AES
            if (context.UseCryptography)
            {
                //certificate containing the public key 
                WriteByteBlock(context.AppCertificate!.ConvertToBytes(), data, 344, 116);
                //a random used to encrypt the data
                var randomAES = RandomGenerator.CreateBytes(16);
                // The AES random has to be written before signing, because bytes 16 to 31 lie
                // inside the signed range.
                WriteByteBlock(randomAES, data, 16, 16);
                //encrypt 32 bytes of data from pos 32
                AESHelper.EncryptInByteArray(data, context.AESKey, randomAES, new OffsetAndLength(32, 32));
                //create signature over the first part of data
                var signature = Secp192r1Helper.CreateSignature(data, context.AppCertificate.KeyPair, new OffsetAndLength(0, 64));
                WriteByteBlock(signature, data, 64, 48);

            }
            return data;
        }
    }
}
