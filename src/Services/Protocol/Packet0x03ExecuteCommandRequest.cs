/*
 * Builds the 96-byte command request. It holds the random bytes and chip number, a command byte at
 * offset 36 looked up from CommandType, and, for pincode profiles, the master code at 48–57. With
 * cryptography on, a fresh IV goes to 16–31, bytes 32–63 are encrypted, and an HMAC over bytes
 * 0–63 fills 64–95.
 */
using System;
using System.Collections.Generic;
using DraraRen.Base;
using DraraRen.Model;
using DraraRen.Services.Cryptography;

namespace DraraRen.Services.Protocol
{
    public class Packet0x03ExecuteCommandRequest
    {
        public const byte InitialByte = 3;

        /// <summary>
        /// Only these six command types can be sent; any other value makes Create throw before
        /// anything is encrypted.
        /// </summary>
        static readonly Dictionary<CommandType, byte> CommandBytes = new Dictionary<CommandType, byte>() {
            { CommandType.Reset, 0x00 },
            { CommandType.AddAdmin, 0x11 },
            { CommandType.RemoveAdmin, 0x12 },
            { CommandType.AddUser, 0x13 },
            { CommandType.RemoveUser, 0x14 },
            { CommandType.RemoveAllUsers, 0x15 }
        };
        
        public static byte[] Create(TaSessionContext context)
        {
            byte[] buffer = new byte[96];

            // 0: InitialByte
            buffer[0] = InitialByte;

            // Protokoll-Version 2: Byte 1-3
            BytesHelper.WriteByteBlock(context.Random, buffer, 1, 3);

            // 4: ChipNumber[12]
            BytesHelper.WriteByteBlock(context.ChipNumber, buffer, 4, 12);

            // Command
            if (!CommandBytes.TryGetValue(context.CommandType, out byte commandByte))
            {
                throw new TaException("Invalid Command type: " + context.CommandType);
            }
            BytesHelper.WriteByte(commandByte, buffer, 36);

            // ProfileData must be set here. For fingerprint profiles, bytes 48–57 stay zero.
            if (context.ProfileData.ProfileType == ProfileType.Pincode)
            {
                // Byte 48-58: Master-Code 10 bytes, immer übergeben
                BytesHelper.WriteString(buffer, 48, 10, context.ProfileData.MasterCode);
            }

            if (context.UseCryptography)
            {
                // 16-31: Initializing vector
                byte[] initializingVector = RandomGenerator.CreateBytes(16);
                BytesHelper.WriteByteBlock(initializingVector, buffer, 16, 16);

                // 32-... content for encrypted parts
                AESHelper.EncryptInByteArray(buffer, context.AESKey, initializingVector, new OffsetAndLength(32, 32));

                // The signature covers the IV and the ciphertext, since it is computed after
                // encryption.
                byte[] signature = HMACHelper.CreateSignature(buffer, context.HMACKey, new OffsetAndLength(0, 64));
                BytesHelper.WriteByteBlock(signature, buffer, 64, 32);
            }

            return buffer;
        }
    }
}
