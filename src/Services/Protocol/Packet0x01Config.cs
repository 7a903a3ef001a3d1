using System.Security.Cryptography;
using DraraRen.Model;
using DraraRen.Services.Cryptography;

namespace DraraRen.Services.Protocol;

/// <summary>
/// Configuration request: [2..5] config counter, [6..9] credential revision, [10] operating mode,
/// [11] sound (AcousticSignalType; Undefined keeps the lock's), [12..19] project id, [20..51] the new
/// transport key and the new admin key, AES-128-CBC with the session key and, as IV, the first 16
/// bytes of SHA-256 over bytes 0..19.
/// </summary>
public static class Packet0x01Config
{
    /// <summary>
    /// Initial configuration of a factory lock: every setting of the profile.
    /// </summary>
    public static byte[] Create(VertoSessionContext context, uint configCounter, uint credentialRevision)
        => Build(context, configCounter, credentialRevision, context.ProfileData.NfcMode);

    /// <summary>
    /// Change of a configured lock: an undefined mode or sound keeps the lock's.
    /// </summary>
    public static byte[] CreateChanged(VertoSessionContext context, uint configCounter, uint credentialRevision)
        => Build(context, configCounter, credentialRevision, context.GetNewMode());

    private static byte[] Build(VertoSessionContext context, uint configCounter, uint credentialRevision, NfcOperatingModeType mode)
    {
        byte[] header = new byte[20];
        header[0] = 0x01;
        header[1] = context.SessionType;
        byte[] payload = new byte[50];
        BytesHelper.WriteUInt32(configCounter, payload, 0);
        BytesHelper.WriteUInt32(credentialRevision, payload, 4);
        payload[8] = (byte)mode;
        payload[9] = (byte)context.ProfileData.AcousticSignal;
        BytesHelper.WriteString(payload, 10, 8, context.ProfileData.UserCode);
        Array.Copy(payload, 0, header, 2, 18);
        context.TransportKey.CopyTo(payload, 18);
        context.NewAdminKey.CopyTo(payload, 34);
        AESHelper.EncryptInByteArray(payload, context.SessionKey, IvOf(header), new OffsetAndLength(18, 32));
        return VertoFrame.CreateRequest(context, 0x01, payload);
    }

    public static byte[] IvOf(byte[] frame) => SHA256.HashData(frame.AsSpan(0, 20))[..16];
}
