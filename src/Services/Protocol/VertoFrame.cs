using System.Text;
using DraraRen.Base;
using DraraRen.Model;
using DraraRen.Services.Cryptography;

namespace DraraRen.Services.Protocol;

/// <summary>
/// The Verto frame layout, little-endian.
/// Request: [0] type, [1] session (VertoSessionContext.*Session), payload, then HMAC-SHA256 (32 bytes)
/// with the session key over everything before it.
/// Answer (0x81, 0x82, 0x85), 104 bytes: [0] 0x80 | request type, [1] error code, [2] charge %,
/// [3..4] supply voltage mV, [5..12] project id, [13..16] config counter, [17..20] credential
/// revision, [21] operating mode, [22] flags from the most significant bit: sound on, learn mode,
/// factory state, end position, [23] bolt state, [24..39] product name, [40..47] firmware, [48..55] lock id,
/// [56..71] lock name, [72..103] HMAC-SHA256 over 0..71. An answer with an error code of 0x10 or
/// more is not signed: the lock could not check the request's key.
/// </summary>
public static class VertoFrame
{
    public const int MacLength = 32;
    public const int StatusLength = 72;
    public const int AnswerLength = StatusLength + MacLength;

    public static byte[] CreateRequest(VertoSessionContext context, byte type, byte[] payload)
    {
        byte[] frame = new byte[2 + payload.Length + MacLength];
        frame[0] = type;
        frame[1] = context.SessionType;
        payload.CopyTo(frame, 2);
        Sign(frame, context.SessionKey);
        return frame;
    }

    public static void Sign(byte[] frame, byte[] key)
    {
        int length = frame.Length - MacLength;
        HMACHelper.CreateSignature(frame, key, new OffsetAndLength(0, length)).CopyTo(frame, length);
    }

    public static void CheckSignature(byte[] frame, byte[] key)
    {
        int length = frame.Length - MacLength;
        HMACHelper.CheckSignatureInByteArray(frame, frame[length..], key, new OffsetAndLength(0, length));
    }

    /// <summary>
    /// Reads an answer of the given type into the context. The signature is checked with the key
    /// unless it is null or the answer carries an error.
    /// </summary>
    public static void ReadAnswer(VertoSessionContext context, byte[] frame, byte type, byte[] key)
    {
        if (frame.Length != AnswerLength || frame[0] != type)
        {
            throw new TaException($"Unexpected answer 0x{BytesHelper.ReadByte(frame, 0):X2}, length {frame.Length}");
        }
        context.ErrorCode = frame[1];
        if (key != null && context.ErrorCode < 0x10)
        {
            CheckSignature(frame, key);
        }
        context.ChargeStatus = frame[2];
        context.SupplyVoltage = BitConverter.ToUInt16(frame, 3);
        context.ProjectId = ReadText(frame, 5, 8);
        context.ConfigCounter = BytesHelper.ReadUInt32(frame, 13);
        context.CredentialRevision = BytesHelper.ReadUInt32(frame, 17);
        context.OperatingMode = (NfcOperatingModeType)frame[21];
        context.AcousticSignal = BytesHelper.GetBoolFromBits(frame[22], 0);
        context.LearnMode = BytesHelper.GetBoolFromBits(frame[22], 1);
        context.FactoryState = BytesHelper.GetBoolFromBits(frame[22], 2);
        context.EndPosition = BytesHelper.GetBoolFromBits(frame[22], 3);
        context.BoltState = (BoltState)frame[23];
        context.ProductName = ReadText(frame, 24, 16);
        context.FirmwareVersion = ReadText(frame, 40, 8);
        context.LockId = ReadText(frame, 48, 8);
        context.LockName = ReadText(frame, 56, 16);
    }

    /// <summary>
    /// ASCII, zero-padded.
    /// </summary>
    public static string ReadText(byte[] frame, int offset, int length)
        => Encoding.ASCII.GetString(frame, offset, length).TrimEnd('\0');
}
