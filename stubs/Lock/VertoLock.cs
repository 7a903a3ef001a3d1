// Stand-in for a Verto lock: answers the app's Verto frames (0x05/0x85, 0x01/0x81, 0x02/0x82) in
// the layout of DraraRen.Services.Protocol.VertoFrame, from its own state: keys, project id,
// operating mode, sound, learn mode, bolt, counters, and a charge that rises with each status read.
using System.Text;
using DraraRen.Model;
using DraraRen.Services.Cryptography;
using DraraRen.Services.Protocol;

namespace Lock;

public class VertoLock : ILockProcessor
{
    public const byte WrongProjectPassword = 0x10;
    public const byte ReplyIssue = 0x11;
    public const byte IncorrectState = 0x12;

    public VertoLock()
    {
        Reset();
    }

    public byte[] TransportKey { get; set; }
    public byte[] AdminKey { get; set; }
    public string ProjectId { get; set; }
    public NfcOperatingModeType OperatingMode { get; set; }
    public bool AcousticSignal { get; set; }
    public bool LearnMode { get; set; }
    public BoltState BoltState { get; set; }
    public uint ConfigCounter { get; set; }
    public uint CredentialRevision { get; set; }
    public int ChargeStatus { get; set; } = 60;
    public bool FactoryState => AdminKey == null;
    public string ProductName { get; } = "Verto";
    public string FirmwareVersion { get; } = "1.0.0";
    public string LockId { get; } = "VL000001";
    public bool InBootloader { get; private set; }

    public St25dvTag Tag => _tag ??= new St25dvTag(this);
    private St25dvTag _tag;

    private void Reset()
    {
        TransportKey = VertoSessionContext.DEFAULT_TRANSPORT_KEY;
        AdminKey = null;
        ProjectId = string.Empty;
        OperatingMode = NfcOperatingModeType.Undefined;
        AcousticSignal = true;
        LearnMode = false;
        BoltState = BoltState.Closed;
        ConfigCounter = 0;
        CredentialRevision = 0;
    }

    public byte[] Process(byte[] request)
    {
        switch (request[0])
        {
            case 0x05:
                ChargeStatus = Math.Min(100, ChargeStatus + 15);
                return Answer(0x85, 0, TransportKey);
            case 0x02:
            case 0x01:
                byte type = (byte)(0x80 | request[0]);
                byte[] key = request[1] == VertoSessionContext.AdminSession ? AdminKey : TransportKey;
                if (request[1] == VertoSessionContext.TransportSession || key == null || !Verifies(request, key))
                    return Answer(type, request[1] == VertoSessionContext.AdminSession && key != null ? WrongProjectPassword : IncorrectState, null);
                byte error = request[0] == 0x02 ? Command(request) : Configure(request, key);
                return Answer(type, error, request[0] == 0x01 ? AdminKey : key);
            default:
                return null;
        }
    }

    private byte Command(byte[] request)
    {
        uint revision = BitConverter.ToUInt32(request, 2);
        bool config = request[1] == VertoSessionContext.ConfigSession;
        if (revision != (config ? ConfigCounter : ConfigCounter + 1))
            return ReplyIssue;
        ConfigCounter = revision;
        switch (request[6])
        {
            case 0x01: BoltState = BoltState == BoltState.Open ? BoltState.Closed : BoltState.Open; break;
            case 0x02: BoltState = BoltState.Open; break;
            case 0x03: BoltState = BoltState.Closed; break;
            case 0x04: LearnMode = !LearnMode; break;
            case 0x05: InBootloader = true; break;
            case 0x06: Reset(); break;
            default: return 0xFF;
        }
        return 0;
    }

    private byte Configure(byte[] request, byte[] key)
    {
        uint counter = BitConverter.ToUInt32(request, 2);
        uint revision = BitConverter.ToUInt32(request, 6);
        if (counter != ConfigCounter + 1 || revision < CredentialRevision || revision > CredentialRevision + 1)
            return ReplyIssue;
        byte[] keys = request[20..52];
        AESHelper.DecryptInByteArray(keys, key, Packet0x01Config.IvOf(request), new OffsetAndLength(0, 32));
        ConfigCounter = counter;
        CredentialRevision = revision;
        if (request[10] != (byte)NfcOperatingModeType.Undefined)
            OperatingMode = (NfcOperatingModeType)request[10];
        if (request[11] != (byte)AcousticSignalType.Undefined)
            AcousticSignal = request[11] == (byte)AcousticSignalType.On;
        ProjectId = VertoFrame.ReadText(request, 12, 8);
        TransportKey = keys[..16];
        AdminKey = keys[16..];
        return 0;
    }

    private static bool Verifies(byte[] request, byte[] key)
    {
        try
        {
            VertoFrame.CheckSignature(request, key);
            return true;
        }
        catch (DraraRen.Base.TaSignatureException)
        {
            return false;
        }
    }

    /// <summary>The lock's status, signed with the key (an error answer is not signed).</summary>
    private byte[] Answer(byte type, byte error, byte[] key)
    {
        byte[] answer = new byte[VertoFrame.AnswerLength];
        answer[0] = type;
        answer[1] = error;
        answer[2] = (byte)ChargeStatus;
        BitConverter.GetBytes((ushort)(2800 + 10 * ChargeStatus)).CopyTo(answer, 3);
        Encoding.ASCII.GetBytes(ProjectId).CopyTo(answer, 5);
        BitConverter.GetBytes(ConfigCounter).CopyTo(answer, 13);
        BitConverter.GetBytes(CredentialRevision).CopyTo(answer, 17);
        answer[21] = (byte)OperatingMode;
        answer[22] = (byte)((AcousticSignal ? 0x80 : 0) | (LearnMode ? 0x40 : 0) | (FactoryState ? 0x20 : 0) | 0x10);
        answer[23] = (byte)BoltState;
        Encoding.ASCII.GetBytes(ProductName).CopyTo(answer, 24);
        Encoding.ASCII.GetBytes(FirmwareVersion).CopyTo(answer, 40);
        Encoding.ASCII.GetBytes(LockId).CopyTo(answer, 48);
        if (key != null && error < 0x10)
            VertoFrame.Sign(answer, key);
        return answer;
    }
}
