/*
 * Parses the lock's info and status packet. After the length and type checks, it stores the random
 * bytes and decodes device state from the two bytes at 320–321 into a new LockInfo. Nothing is
 * decrypted or signature-checked here, whatever UseCryptography says.
 */
using System;
using DraraRen.Base;
using DraraRen.Model;
using DraraRen.Services.Cryptography;

namespace DraraRen.Services.Protocol
{
    public static class Packet0x12LockInfoAndStatusResponse
    {
        public const byte InitialByte = 0x12;

        public const byte NoError = 0;
        public const byte GeneralError = 255;

        public const int EstimatedMinLength = 384;

        public static void ReadAndUpdateContext(byte[] rcvData, TaSessionContext context)
        {
            if (rcvData.Length < EstimatedMinLength)
            {
                throw new TaException("Invalid Length: Estimated: " + EstimatedMinLength + " Length: " + rcvData.Length);
            }

            if (rcvData[0] != InitialByte)
            {
                throw new TaException("Invalid initial byte for expected data: " + InitialByte);
            }

            // 1..3
            context.Random = BytesHelper.ReadBytes(rcvData, 1, 3);

            // 320-321
            byte[] nextHeaderBlock = BytesHelper.ReadBytes(rcvData, 320, 2);

            // The fields are read at these bit positions and widths: battery 0–1, bolt error 2,
            // clock 3–4, lock bar 5–6, and door 8, which is the first bit of the second byte. Bit
            // 7 is not read, and each value is cast straight to its enum.
            context.LockInfo = new LockInfo()
            {
                BatteryLevel = (BatteryLevel)BytesHelper.GetValueFromBitsToByte(nextHeaderBlock, 0, 2),
                BoltError = (BoltError)BytesHelper.GetValueFromBitsToByte(nextHeaderBlock, 2, 1),
                ClockState = (ClockState)BytesHelper.GetValueFromBitsToByte(nextHeaderBlock, 3, 2),
                LockBarState = (LockBarState)BytesHelper.GetValueFromBitsToByte(nextHeaderBlock, 5, 2),
                DoorState = (DoorState)BytesHelper.GetValueFromBitsToByte(nextHeaderBlock, 8, 1)
            };
        }
    }
}
