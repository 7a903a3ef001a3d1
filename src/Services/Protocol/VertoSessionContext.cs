using System.Security.Cryptography;
using System.Text;
using DraraRen.Model;

namespace DraraRen.Services.Protocol;

/// <summary>
/// State of one exchange with a Verto lock: the keys and the session they select, and the lock
/// status read from its last answer.
/// Keys are 16 bytes. A factory lock uses DEFAULT_TRANSPORT_KEY; a configured lock uses
/// CONFIGURED_TRANSPORT_KEY for its status and an admin key derived from its project password, so
/// both keys of a configured lock follow from a profile alone.
/// </summary>
public class VertoSessionContext
{
    public const byte TransportSession = 0;
    public const byte ConfigSession = 1;
    public const byte AdminSession = 2;

    public static readonly byte[] DEFAULT_TRANSPORT_KEY = Encoding.ASCII.GetBytes("VERTO-FACTORY-TK");
    public static readonly byte[] CONFIGURED_TRANSPORT_KEY = DeriveKey("transport", "configured");

    public VertoSessionContext(ProfileData profileData)
    {
        ProfileData = profileData;
        TransportKey = CONFIGURED_TRANSPORT_KEY;
        AdminKey = AdminKeyOf(profileData.MasterCode);
        StartTransportSession();
    }

    public ProfileData ProfileData { get; }

    public CommandType CommandType { get; set; }

    public byte[] TransportKey { get; set; }

    public byte[] AdminKey { get; private set; }

    /// <summary>The session a request is sent in, and the key that signs it.</summary>
    public byte SessionType { get; private set; }

    public byte[] SessionKey { get; private set; }

    public int ErrorCode { get; set; }
    public int ChargeStatus { get; set; }
    public int SupplyVoltage { get; set; }
    public string ProjectId { get; set; }
    public uint ConfigCounter { get; set; }
    public uint CredentialRevision { get; set; }
    public NfcOperatingModeType OperatingMode { get; set; }
    public bool AcousticSignal { get; set; }
    public bool LearnMode { get; set; }
    public bool FactoryState { get; set; }
    public bool EndPosition { get; set; }
    public BoltState BoltState { get; set; }
    public string ProductName { get; set; }
    public string FirmwareVersion { get; set; }
    public string LockId { get; set; }
    public string LockName { get; set; }

    public void StartTransportSession() => SetSession(TransportSession, TransportKey);

    public void StartConfigSession() => SetSession(ConfigSession, TransportKey);

    public void StartAdminSession() => SetSession(AdminSession, AdminKey);

    /// <summary>
    /// The transport key a configured lock takes; the 0x01 frame carries it.
    /// </summary>
    public void SetNewTransportKey() => TransportKey = CONFIGURED_TRANSPORT_KEY;

    /// <summary>
    /// The admin key of the new password; an empty new password keeps the current one.
    /// </summary>
    public void SetNewAdminKey() => AdminKey = NewAdminKey;

    public byte[] NewAdminKey => string.IsNullOrEmpty(ProfileData.MasterCodeNew) ? AdminKey : AdminKeyOf(ProfileData.MasterCodeNew);

    /// <summary>
    /// The mode after the 0x01 frame: the profile's, or the current one when the profile leaves it undefined.
    /// </summary>
    public NfcOperatingModeType GetNewMode() => ProfileData.NfcMode == NfcOperatingModeType.Undefined ? OperatingMode : ProfileData.NfcMode;

    public static byte[] AdminKeyOf(string password) => DeriveKey("admin", password ?? string.Empty);

    private static byte[] DeriveKey(string purpose, string secret)
        => SHA256.HashData(Encoding.UTF8.GetBytes(purpose + ":" + secret))[..16];

    private void SetSession(byte sessionType, byte[] key)
    {
        SessionType = sessionType;
        SessionKey = key;
    }
}
