/*
 * Parses the lock's configuration response into CurrentProfileDataOnLock. After the length and
 * type checks and storing the random bytes, it checks an HMAC over all but the last 32 bytes. It
 * then decrypts from 288 up to that signature, using the IV at 272–287. This matches the layout
 * Packet0x02 Create writes. ReadConfiguration then decodes the settings bits and times, and the
 * profile type is copied from the session's requested ProfileData because the packet does not
 * carry one.
 */
using System;
using System.Collections;
using System.Linq;
using DraraRen.Base;
using DraraRen.Model;
using DraraRen.Services.Cryptography;

namespace DraraRen.Services.Protocol
{
    public static class Packet0x18LockConfigurationResponse
    {
        public const byte InitialByte = 0x18;

        public const byte NoError = 0;
        public const byte GeneralError = 255;

        public const int EstimatedLength = 384;

        public static void ReadAndUpdateContext(byte[] rcvData, TaSessionContext context)
        {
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

            if (context.UseCryptography)
            {
                // Check HMAC first.
                byte[] signatureFromData = BytesHelper.ReadBytes(rcvData, rcvData.Length - 32, 32);
                HMACHelper.CheckSignatureInByteArray(rcvData, signatureFromData, context.HMACKey, new OffsetAndLength(0, rcvData.Length - 32));

                // 272-287: Read initializing vector
                byte[] initializingVector = BytesHelper.ReadBytes(rcvData, 272, 16);

                // Content is encrypted from byte 288
                int encryptedContentOffset = 288;
                int encryptedContentLength = rcvData.Length - 32;
                AESHelper.DecryptInByteArray(rcvData, context.AESKey, initializingVector, new OffsetAndLength(encryptedContentOffset, encryptedContentLength - encryptedContentOffset));
            }

            // Configuration TAID length 288 (incl. Auto-Open)
            ProfileData currentProfileData = ReadConfiguration(rcvData);
            // context.ProfileData must be set, since the profile type is taken from it.
            currentProfileData.ProfileType = context.ProfileData.ProfileType;

            context.CurrentProfileDataOnLock = currentProfileData;
        }

        private static ProfileData ReadConfiguration(byte[] rcvData)
        {
            // Both times start at zero, so a cleared flag bit leaves its time at zero.
            ProfileData configuration = new ProfileData();
            configuration.AutoOpening = 0;
            configuration.AutoClosing = 0;

            BitArray settingBits = new BitArray(new byte[] { rcvData[288], rcvData[289] });

            // One bit means FreeCode for pincode and Shared for fingerprint, so both modes are set
            // from it, as in CreateTaSettings.
            bool temp = BytesHelper.GetBitFromBitArray(settingBits, 0);
            if (temp)
            {
                configuration.FingerprintMode = FingerprintOperatingModeType.Shared;
                configuration.PincodeMode = PincodeOperatingModeType.FreeCode;
            }
            else
            {
                configuration.FingerprintMode = FingerprintOperatingModeType.Assigned;
                configuration.PincodeMode = PincodeOperatingModeType.FixCode;
            }

            temp = BytesHelper.GetBitFromBitArray(settingBits, 5);
            configuration.AcousticSignal = temp ? AcousticSignalType.On : AcousticSignalType.Off;

            temp = BytesHelper.GetBitFromBitArray(settingBits, 2);
            // A time is only read when its flag bit is set, so a time in the data without its bit
            // comes out as 0.
            configuration.AutoClosing = temp ? BytesHelper.ReadInt32(rcvData, 290) : 0;

            temp = BytesHelper.GetBitFromBitArray(settingBits, 4);
            configuration.AutoOpening = temp ? BytesHelper.ReadInt32(rcvData, 306) : 0;

            return configuration;
        }
    }
}
