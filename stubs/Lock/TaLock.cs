// Stand-in for a TA lock (pincode or fingerprint): answers the app's TA frames (0x05/0x11,
// 0x01/0x10, 0x03/0x10, 0x02/0x10, 0x08/0x18) from its own state, with the app's crypto classes.
// A pincode lock runs the encrypted session (secp192r1 ECDSA/ECDH, AES-128-CBC, HMAC-SHA256); a
// fingerprint lock gets plain frames.
using System.Collections;
using System.Security.Cryptography;
using System.Text;
using DraraRen.Model;
using DraraRen.Services.Cryptography;
using DraraRen.Services.Protocol;
using Org.BouncyCastle.Crypto.Parameters;

namespace Lock;

public class TaLock : ILockProcessor
{
    public const byte WrongMastercode = 240;
    public const byte GeneralError = 255;
    public const string FactoryMasterCode = "9080705555";
    public const string FactoryEmergencyCode = "10105";

    private readonly PRIVAVEXCertificate _certificate = PRIVAVEXCertificate.CreateSelfSigned();
    private readonly byte[] _chipNumber = RandomNumberGenerator.GetBytes(12);
    private byte[] _random = new byte[3];
    private byte[] _aesKey;
    private byte[] _hmacKey;

    public TaLock(ProfileType type)
    {
        Type = type;
        Reset();
    }

    public ProfileType Type { get; }

    public bool UseCryptography => Type == ProfileType.Pincode;

    // The lock's configuration.
    public string MasterCode { get; set; }
    public string EmergencyCode { get; set; }
    public string UserCode { get; set; }
    /// <summary>FreeCode (pincode) or Shared (fingerprint); else FixCode or Assigned.</summary>
    public bool SharedMode { get; set; }
    public int AutoClosing { get; set; }
    public int AutoOpening { get; set; }
    public bool AcousticSignal { get; set; }
    public int Users { get; set; }
    public int Admins { get; set; }

    /// <summary>Requests by type byte, in order.</summary>
    public List<byte> Requests { get; } = new();

    public St25dvTag Tag => _tag ??= new St25dvTag(this);
    private St25dvTag _tag;

    private void Reset()
    {
        MasterCode = FactoryMasterCode;
        EmergencyCode = FactoryEmergencyCode;
        UserCode = string.Empty;
        SharedMode = false;
        AutoClosing = 0;
        AutoOpening = 0;
        AcousticSignal = true;
        Users = 0;
        Admins = 0;
    }

    public byte[] Process(byte[] request)
    {
        Requests.Add(request[0]);
        try
        {
            return request[0] switch
            {
                0x05 => LockCertificate(),
                0x01 => StartSession(request),
                0x03 => ExecuteCommand(request),
                0x02 => Configure(request),
                0x08 => Configuration(),
                _ => Acknowledge(GeneralError)
            };
        }
        catch (DraraRen.Base.TaException)
        {
            // A signature that does not verify: the frame is not answered.
            return null;
        }
    }

    private byte[] LockCertificate()
    {
        _aesKey = _hmacKey = null;
        byte[] answer = new byte[444];
        answer[0] = 0x11;
        NextRandom().CopyTo(answer, 1);
        Secp192r1Helper.CreateSignature(answer, _certificate.KeyPair, new OffsetAndLength(0, 48)).CopyTo(answer, 48);
        _certificate.ConvertToBytes().CopyTo(answer, 328);
        return answer;
    }

    private byte[] StartSession(byte[] request)
    {
        if (!request.AsSpan(1, 3).SequenceEqual(_random))
            return Acknowledge(GeneralError);
        byte[] appPublicKey = request[364..412];
        Secp192r1Helper.CheckSignatureInByteArray(request, request[64..112], appPublicKey, new OffsetAndLength(0, 64));
        byte[] secret = Secp192r1.CreateSharedSecret((ECPrivateKeyParameters)_certificate.KeyPair.Private, appPublicKey);
        byte[] hash = SHA256.HashData(secret);
        _aesKey = hash[..16];
        _hmacKey = hash[16..];
        return Acknowledge(0);
    }

    private byte[] ExecuteCommand(byte[] request)
    {
        if (!OpenRequest(request, 64, 32, 64))
            return Acknowledge(GeneralError);
        if (Type == ProfileType.Pincode && ReadText(request, 48, 10) != MasterCode)
            return Acknowledge(WrongMastercode);
        switch (request[36])
        {
            case 0x00: Reset(); break;
            case 0x11: Admins++; break;
            case 0x12: Admins = Math.Max(0, Admins - 1); break;
            case 0x13: Users++; break;
            case 0x14: Users = Math.Max(0, Users - 1); break;
            case 0x15: Users = 0; break;
            default: return Acknowledge(GeneralError);
        }
        return Acknowledge(0);
    }

    private byte[] Configure(byte[] request)
    {
        if (!OpenRequest(request, request.Length - 32, 288, request.Length - 32))
            return Acknowledge(GeneralError);
        bool hasCodes = BitConverter.ToInt16(request, 344) == 64;
        if (hasCodes && ReadText(request, 368, 10) != MasterCode)
            return Acknowledge(WrongMastercode);
        var bits = new BitArray(new[] { request[288], request[289] });
        SharedMode = bits[0];
        AutoClosing = bits[2] ? BitConverter.ToInt32(request, 290) : 0;
        AutoOpening = bits[4] ? BitConverter.ToInt32(request, 306) : 0;
        AcousticSignal = bits[5];
        if (hasCodes)
        {
            MasterCode = NonEmpty(ReadText(request, 378, 10), MasterCode);
            EmergencyCode = NonEmpty(ReadText(request, 388, 10), EmergencyCode);
            UserCode = ReadText(request, 400, 10);
        }
        return Acknowledge(0);
    }

    private byte[] Configuration()
    {
        byte[] answer = new byte[384];
        answer[0] = 0x18;
        NextRandom().CopyTo(answer, 1);
        var bits = new BitArray(16) { [0] = SharedMode, [2] = AutoClosing > 0, [4] = AutoOpening > 0, [5] = AcousticSignal };
        bits.CopyTo(answer, 288);
        BitConverter.GetBytes(AutoClosing).CopyTo(answer, 290);
        BitConverter.GetBytes(AutoOpening).CopyTo(answer, 306);
        if (UseCryptography)
        {
            byte[] iv = RandomNumberGenerator.GetBytes(16);
            iv.CopyTo(answer, 272);
            AESHelper.EncryptInByteArray(answer, _aesKey, iv, new OffsetAndLength(288, 352 - 288));
            HMACHelper.CreateSignature(answer, _hmacKey, new OffsetAndLength(0, 352)).CopyTo(answer, 352);
        }
        return answer;
    }

    private byte[] Acknowledge(byte errorCode)
    {
        byte[] answer = new byte[80];
        answer[0] = 0x10;
        NextRandom().CopyTo(answer, 1);
        _chipNumber.CopyTo(answer, 4);
        answer[36] = errorCode;
        if (UseCryptography && _aesKey != null)
        {
            byte[] iv = RandomNumberGenerator.GetBytes(16);
            iv.CopyTo(answer, 16);
            AESHelper.EncryptInByteArray(answer, _aesKey, iv, new OffsetAndLength(32, 16));
            HMACHelper.CreateSignature(answer, _hmacKey, new OffsetAndLength(0, 48)).CopyTo(answer, 48);
        }
        return answer;
    }

    /// <summary>
    /// With cryptography: checks the session, the echoed random and chip number and the HMAC at
    /// macOffset over 0..signedLength, then decrypts from 32 (IV at 16) or 288 (IV at 272) to decryptEnd.
    /// </summary>
    private bool OpenRequest(byte[] request, int macOffset, int decryptFrom, int decryptEnd)
    {
        if (!UseCryptography)
            return true;
        if (_aesKey == null || !request.AsSpan(1, 3).SequenceEqual(_random) || !request.AsSpan(4, 12).SequenceEqual(_chipNumber))
            return false;
        HMACHelper.CheckSignatureInByteArray(request, request[macOffset..(macOffset + 32)], _hmacKey, new OffsetAndLength(0, macOffset));
        int ivOffset = decryptFrom == 32 ? 16 : 272;
        AESHelper.DecryptInByteArray(request, _aesKey, request[ivOffset..(ivOffset + 16)], new OffsetAndLength(decryptFrom, decryptEnd - decryptFrom));
        return true;
    }

    private byte[] NextRandom() => _random = RandomNumberGenerator.GetBytes(3);

    private static string ReadText(byte[] data, int offset, int length) => Encoding.ASCII.GetString(data, offset, length).TrimEnd('\0');

    private static string NonEmpty(string value, string current) => string.IsNullOrEmpty(value) ? current : value;
}
