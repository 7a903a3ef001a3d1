/*
 * Enumerations of the profile model and of lock status: the profile kinds, the commands a screen
 * can request, each type's operating modes, the sound setting and the states a lock reports.
 */
namespace DraraRen.Model;

// Profiles are stored as JSON with these values as numbers: append, never reorder.

public enum ProfileType
{
    Pincode,
    Fingerprint,
    Nfc,
    Info,
    Master
}

/// <summary>
/// Only some of these have a Verto command byte in Packet0x02Command.CommandBytes; for any other
/// value, its Create throws.
/// </summary>
public enum CommandType
{
    None,
    Reset,
    AddAdmin,
    RemoveAdmin,
    AddUser,
    RemoveUser,
    RemoveAllUsers,
    ReadLogs,
    EmergencyOpening,
    Open,
    Close,
    Toggle,
    LearnMode,
    StartBootloader,
    ReadToken,
    ChangeMode_1,
    ChangeMode_2,
    ChangeMode_3,
    ChangeMode_4,
    ChangeMode_5
}

public enum PincodeOperatingModeType
{
    Undefined,
    FixCode,
    FreeCode,
    Basic
}

public enum FingerprintOperatingModeType
{
    Undefined,
    Assigned,
    Shared,
    Basic
}

/// <summary>
/// VertoFrame casts answer byte 21 to this type and Packet0x01Config writes it as a byte, so these
/// numbers are the wire values.
/// </summary>
public enum NfcOperatingModeType
{
    Undefined,
    Assigned,
    Shared,
    SharedUnlimited
}

public enum AcousticSignalType
{
    Undefined,
    On,
    Off
}

/// <summary>
/// VertoFrame casts answer byte 23 to this type, so Open 0, Closed 1 and Unknown 2 are the lock's
/// bytes.
/// </summary>
public enum BoltState
{
    Open,
    Closed,
    Unknown
}

public enum BatteryLevel
{
    Full,
    Good,
    Low,
    Empty
}

public enum BoltError
{
    None,
    Error
}

public enum ClockState
{
    Ok,
    NotSet,
    Error,
    Unknown
}

public enum LockBarState
{
    Open,
    Closed,
    Moving,
    Unknown
}

public enum DoorState
{
    Closed,
    Open
}
