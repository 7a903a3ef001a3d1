/*
 * Builds the lock-configuration request and checks a configuration block that comes back from the
 * lock. Create lays out a 384-byte fixed part plus a 16-byte index block and, for pincode
 * profiles, a 48-byte code block. The helper methods fill the settings bits and the closing and
 * opening times from the session's ProfileData, all following the same mode rules. When
 * UseCryptography is set, Create writes a fresh IV, encrypts from offset 288 to the end, and then
 * HMAC-signs everything before the last 32 bytes. Encryption has to come first so that the
 * signature covers the ciphertext.
 */
using System;
using System.Collections;
using DraraRen.Base;
using DraraRen.Model;
using DraraRen.Services;
using DraraRen.Services.Cryptography;
using Org.BouncyCastle.Crypto.Parameters;

namespace DraraRen.Services.Protocol
{
    public static class Packet0x02LockConfigurationRequest
    {
        public const byte InitialByte = 2;

        public const byte ProtocolVersionV1 = 1;
        public const byte ProtocolVersionV2 = 2;

        public static byte[] Create(TaSessionContext context)
        {
            byte[] additionalTaInformation;
            byte[] indexBlock;
            if (context?.ProfileData?.ProfileType == ProfileType.Pincode)
            {
                // The extra data is built before the index block because its length goes into the
                // index block.
                additionalTaInformation = CreateAdditionalTaInformation(context);
                indexBlock = CreateIndexBlock(context, additionalTaInformation.Length);
            }
            else
            {
                additionalTaInformation = CreateAdditionalTaInformation(context);
                indexBlock = CreateIndexBlock(context, additionalTaInformation.Length);
            }

            // Size example: a pincode profile gives 384 + 16 + 48 = 448 bytes and a fingerprint
            // profile gives 384 + 16 + 0 = 400. The index block and extra data are written from
            // offset 352, so they end at 416 or 368. That leaves the last 32 bytes free for the
            // signature.
            byte[] buffer = new byte[384 + indexBlock.Length + additionalTaInformation.Length];
            // 0: InitialByte
            BytesHelper.WriteByte(InitialByte, buffer, 0);

            // 1: Random[3]
            BytesHelper.WriteByteBlock(context.Random, buffer, 1, 3);

            // 4: ChipNumber[12]
            BytesHelper.WriteByteBlock(context.ChipNumber, buffer, 4, 12);

            // Version 2 - Bits
            byte[] taSettingsData = CreateTaSettings(context);
            // The two settings bytes sit at 288–289, the first bytes of the encrypted region.
            // Check and the 0x18 response read the same bits from these offsets.
            BytesHelper.WriteByteBlock(taSettingsData, buffer, 288, taSettingsData.Length);

            // Auto-Closing
            byte[] closingTime = CreateClosingTime(context);
            // This 14-byte field fills 290–303. Only its first four bytes can hold a time, and the
            // whole field stays zero when the mode forbids auto-closing.
            BytesHelper.WriteByteBlock(closingTime, buffer, 290, closingTime.Length);

            // 304-305
            BytesHelper.WriteByte(0x02, buffer, 304);

            // Auto-Opening
            byte[] openingTime = CreateOpeningTime(context);
            // The opening field fills 306–319 under the same rules, from CreateOpeningTime.
            BytesHelper.WriteByteBlock(openingTime, buffer, 306, openingTime.Length);

            // Length
            short length = (short)(indexBlock.Length + additionalTaInformation.Length);
            // The length counts only the trailing blocks, for example 16 + 48 = 64 for pincode or
            // 16 for fingerprint.
            BytesHelper.WriteShort(length, buffer, 344);

            // Daten für Erweiterungsmöglichkeiten
            BytesHelper.WriteByteBlock(indexBlock, buffer, 352, indexBlock.Length);

            // Daten für Erweiterungsmöglichkeiten
            BytesHelper.WriteByteBlock(additionalTaInformation, buffer, 352 + indexBlock.Length, additionalTaInformation.Length);

            // The log is written before encryption, so it shows the plain settings byte. It reads
            // context.ProfileData, so a null ProfileData fails here at the latest.
            Log.TransferData.i($"Set Configuration: Byte[288]={buffer[288]}/Hex={Utils.toHex(new byte[] { buffer[288] })} Data {context.ProfileData.ToDetailString()}");

            // Without cryptography the packet goes out as plain data, and the IV and signature
            // areas stay zero.
            if (context.UseCryptography)
            {
                // 272-287: Initializing vector
                byte[] initializingVector = RandomGenerator.CreateBytes(16);
                // The IV takes bytes 272–287, just before the encrypted region, and is sent in
                // clear so the receiver can decrypt. A new one is drawn for each packet.
                BytesHelper.WriteByteBlock(initializingVector, buffer, 272, 16);

                // 288 -...
                AESHelper.EncryptInByteArray(buffer, context.AESKey, initializingVector, new OffsetAndLength(288, buffer.Length - 288));

                // Signature
                byte[] signature = HMACHelper.CreateSignature(buffer, context.HMACKey, new OffsetAndLength(0, buffer.Length - 32));
                // The HMAC covers the header, the IV and the ciphertext, and it overwrites the
                // last 32 bytes.
                BytesHelper.WriteByteBlock(signature, buffer, buffer.Length - 32, 32);
            }

            return buffer;
        }

        // Method to create BitArray and convert to byte array
        public static byte[] CreateTaSettings(TaSessionContext context)
        {
            // The profile flags are packed into a 16-bit BitArray, which CopyTo turns into two
            // bytes, lowest bit first. For example, only bit 5 set gives the bytes 0x20, 0x00. The
            // bits used are 0 (mode), 2 (auto-closing), 4 (auto-opening) and 5 (acoustic signal);
            // the rest stay zero.
            const int outputLength = 2;
            byte[] outputBytes = new byte[outputLength];

            const int bitArraylength = outputLength * 8;
            BitArray valueBits = new BitArray(bitArraylength, false);
            if (context.ProfileData.ProfileType == ProfileType.Pincode)
            {
                // Bit 0 is set for pincode FreeCode. Every profile type other than Pincode is
                // judged by FingerprintMode == Shared instead.
                BytesHelper.SetBitToBitArray(valueBits, 0, context.ProfileData.PincodeMode == PincodeOperatingModeType.FreeCode);
            }
            else
            {
                BytesHelper.SetBitToBitArray(valueBits, 0, context.ProfileData.FingerprintMode == FingerprintOperatingModeType.Shared);
            }

            // A closing time above zero turns the flag on, but FreeCode and Shared force it off.
            // This matches CreateClosingTime, which leaves the time zero in those modes. For
            // example, pincode FreeCode with AutoClosing 30 leaves bit 2 clear.
            var autoClosing = context.ProfileData.AutoClosing > 0;
            switch (context.ProfileData.ProfileType)
            {
                case ProfileType.Pincode:
                    if (context.ProfileData.PincodeMode == PincodeOperatingModeType.FreeCode)
                    {
                        autoClosing = false;
                    }
                    break;
                case ProfileType.Fingerprint:
                    if (context.ProfileData.FingerprintMode == FingerprintOperatingModeType.Shared)
                    {
                        autoClosing = false;
                    }
                    break;
            }
            BytesHelper.SetBitToBitArray(valueBits, 2, autoClosing);


            // Opening is forced off in FixCode and Assigned modes. A pincode profile in FreeCode
            // can therefore carry only opening, and one in FixCode only closing.
            var autoOpening = context.ProfileData.AutoOpening > 0;
            switch (context.ProfileData.ProfileType)
            {
                case ProfileType.Pincode:
                    if (context.ProfileData.PincodeMode == PincodeOperatingModeType.FixCode)
                    {
                        autoOpening = false;
                    }
                    break;
                case ProfileType.Fingerprint:
                    if (context.ProfileData.FingerprintMode == FingerprintOperatingModeType.Assigned)
                    {
                        autoOpening = false;
                    }
                    break;
            }
            BytesHelper.SetBitToBitArray(valueBits, 4, autoOpening);

            BytesHelper.SetBitToBitArray(valueBits, 5, context.ProfileData.AcousticSignal == AcousticSignalType.On);

            valueBits.CopyTo(outputBytes, 0);

            return outputBytes;
        }

        internal static byte[] CreateIndexBlock(TaSessionContext context, int dataLength)
        {
            // The block is always 16 bytes. With no extra data it stays all zero. Otherwise bytes
            // 0–1 get 0x10, 0x00 and bytes 2–3 get the extra-data length, for example 48 for
            // pincode.
            byte[] result = new byte[16];

            if (dataLength == 0)
            {
                result[0] = 0x00;
            }
            else
            {
                // 0-1
                result[0] = 0x10;
                result[1] = 0x00;
                // 2-3 = length
                BytesHelper.WriteShort((short)dataLength, result, 2);
            }

            return result;
        }

        internal static byte[] CreateAdditionalTaInformation(TaSessionContext context)
        {
            byte[] result;
            // A null ProfileData or any non-pincode profile yields an empty array, so the index
            // block then stays zero.
            if (context.ProfileData?.ProfileType == ProfileType.Pincode)
            {
                // The layout is master code 0–9, new master code 10–19, emergency code 20–29, a
                // fixed 1 at byte 30 and user code 32–41. Bytes 31 and 42–47 stay zero.
                result = new byte[48];

                // 384
                // Master-Code 10 bytes
                BytesHelper.WriteString(result, 0, 10, context.ProfileData.MasterCode);
                // New-Master-Code 10 bytes
                BytesHelper.WriteString(result, 10, 10, context.ProfileData.MasterCodeNew);
                // Emergency-Code 10 bytes
                BytesHelper.WriteString(result, 20, 10, context.ProfileData.EmergencyCode);
                // Mode 1 byte = immer 1=write
                result[30] = 0x01;
                // User-Code 10 bytes
                BytesHelper.WriteString(result, 32, 10, context.ProfileData.UserCode);
            }
            else
            {
                // Fingerprint
                result = new byte[0];
            }

            return result;
        }

        internal static byte[] CreateClosingTime(TaSessionContext context)
        {
            // Returning the zeroed 14-byte array early makes the packet carry no closing time in
            // FreeCode or Shared mode.
            byte[] result = new byte[14];

            switch (context.ProfileData.ProfileType)
            {
                case ProfileType.Pincode:
                    if (context.ProfileData.PincodeMode == PincodeOperatingModeType.FreeCode)
                    {
                        // Beim Freecode gibt es kein Auto-Closing
                        return result;
                    }
                    break;
                case ProfileType.Fingerprint:
                    if (context.ProfileData.FingerprintMode == FingerprintOperatingModeType.Shared)
                    {
                        // Beim Freecode gibt es kein Auto-Closing
                        return result;
                    }
                    break;
            }

            // Zero or negative times leave the field all zero, which matches the cleared flag bit
            // in CreateTaSettings.
            if (context.ProfileData.AutoClosing > 0)
            {
                BytesHelper.WriteInt32(context.ProfileData.AutoClosing, result, 0);
            }

            return result;
        }

        internal static byte[] CreateOpeningTime(TaSessionContext context)
        {
            // This mirrors CreateClosingTime, but here it is FixCode and Assigned that suppress
            // the time.
            byte[] result = new byte[14];

            switch (context.ProfileData.ProfileType)
            {
                case ProfileType.Pincode:
                    if (context.ProfileData.PincodeMode == PincodeOperatingModeType.FixCode)
                    {
                        // Beim Fixcode gibt es kein Auto-Opening
                        return result;
                    }
                    break;
                case ProfileType.Fingerprint:
                    if (context.ProfileData.FingerprintMode == FingerprintOperatingModeType.Assigned)
                    {
                        // Beim Fixcode gibt es kein Auto-Opening
                        return result;
                    }
                    break;
            }


            if (context.ProfileData.AutoOpening > 0)
            {
                BytesHelper.WriteInt32(context.ProfileData.AutoOpening, result, 0);
            }

            return result;
        }

        /// <summary>
        /// Validates a configuration block against the session's profile by reading the settings
        /// bits at 288–289 and the times at 290 and 306, at the same offsets Create writes. The
        /// block must therefore already be in plain form. Any rule that is broken throws a
        /// TaException.
        /// </summary>
        internal static void Check(TaSessionContext context, byte[] block)
        {
            BitArray settingBits = new BitArray(new byte[] { block[288], block[289] });
            var autoClosing = BytesHelper.GetBitFromBitArray(settingBits, 2);
            var autoOpening = BytesHelper.GetBitFromBitArray(settingBits, 4);

            var autoClosingTimeFromData = BytesHelper.ReadInt32(block, 290);
            var autoOpeningTimeFromData = BytesHelper.ReadInt32(block, 306);

            switch (context.ProfileData.ProfileType)
            {
                case ProfileType.Pincode:
                    if (context.ProfileData.PincodeMode == PincodeOperatingModeType.FreeCode)
                    {
                        // In pincode mode, any mode other than FreeCode is held to the opening
                        // rule.
                        if (autoClosing || autoClosingTimeFromData > 0)
                        {
                            throw new TaException("Closing ist nicht erlaubt bei FreeCode");
                        }
                    }
                    else
                    {
                        if (autoOpening || autoOpeningTimeFromData > 0)
                        {
                            throw new TaException("Opening ist nicht erlaubt bei FixCode");
                        }
                    }
                    break;
                case ProfileType.Fingerprint:
                    if (context.ProfileData.FingerprintMode == FingerprintOperatingModeType.Shared)
                    {
                        if (autoClosing || autoClosingTimeFromData > 0)
                        {
                            throw new TaException("Closing ist nicht erlaubt bei FreeCode");
                        }
                    }
                    else
                    {
                        if (autoOpening || autoOpeningTimeFromData > 0)
                        {
                            throw new TaException("Opening ist nicht erlaubt bei FixCode");
                        }
                    }
                    break;
            }

            // At most one of the two automatic functions may be flagged.
            if (autoClosing && autoOpening)
            {
                throw new TaException("Closing und Opening darf nicht zur selben Zeit gesetzt sein.");
            }

            // The flag and its time must agree. For example, bit 2 set with a closing time of 0
            // throws, and so does bit 2 set with a nonzero opening time.
            if (autoClosing)
            {
                if (autoClosingTimeFromData <= 0)
                {
                    throw new TaException("Closing Zeit muss gesetzt sein");
                }
                if (autoOpeningTimeFromData > 0)
                {
                    throw new TaException("Opening Zeit darf nicht(!) gesetzt sein.");
                }
            }

            if (autoOpening)
            {
                if (autoOpeningTimeFromData <= 0)
                {
                    throw new TaException("Opening Zeit muss gesetzt sein");
                }
                if (autoClosingTimeFromData > 0)
                {
                    throw new TaException("Closing Zeit darf nicht(!) gesetzt sein.");
                }
            }
        }
    }
}
