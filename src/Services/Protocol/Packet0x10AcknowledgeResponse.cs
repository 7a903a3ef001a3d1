/*
 * Parses the lock's acknowledgement into the session. After checking the length and type byte, it
 * copies the random bytes and chip number. With cryptography on, it checks the HMAC over bytes
 * 0–47 against the signature at 48–79 and then decrypts bytes 32–47 with the IV at 16–31. The
 * error code at byte 36 is read last, so it comes from decrypted data when encryption is used.
 */
using System;
using System.Linq;
using System.Security;
using DraraRen.Base;
using DraraRen.Model;
using DraraRen.Services.Cryptography;

namespace DraraRen.Services.Protocol
{
    public class Packet0x10AcknowledgeResponse
    {
        public const byte InitialByte = 0x10;

        public const byte NoError = 0;
        public const byte GeneralError = 255;

        public const int EstimatedLength = 80;


        public static void ReadAndUpdateContext(byte[] rcvData, TaSessionContext context)
        {
            // Packets shorter than 80 bytes are rejected; any bytes past 80 are ignored.
            if (rcvData.Length < EstimatedLength)
            {
                throw new TaException("Invalid Length: Estimated: " + EstimatedLength + " Length: " + rcvData.Length);
            }
            if (rcvData[0] != InitialByte)
            {
                throw new TaException("Invalid initial byte for expected data: " + InitialByte);
            }

            // 1..3
            context.Random = BytesHelper.ReadBytes(rcvData, 1, 3);

            // 4..15
            context.ChipNumber = BytesHelper.ReadBytes(rcvData, 4, 12);

            if (context.UseCryptography)
            {
                // Check HMAC first.
                byte[] signatureFromData = BytesHelper.ReadBytes(rcvData, 48, 32);
                // The signature is checked on the bytes as received, before decryption changes
                // bytes 32–47.
                HMACHelper.CheckSignatureInByteArray(rcvData, signatureFromData, context.HMACKey, new OffsetAndLength(0, 48));

                // 16-31: Read initializing vector
                byte[] initializingVector = BytesHelper.ReadBytes(rcvData, 16, 16);

                // Content is encrypted from byte 32
                AESHelper.DecryptInByteArray(rcvData, context.AESKey, initializingVector, new OffsetAndLength(32, 16));
            }

            // 36
            context.ErrorCode = BytesHelper.ReadByte(rcvData, 36);
            // Marks that ErrorCode holds a value read from the lock rather than its default.
            context.HasReadErrorCode = true;
        }
    }
}
