/*
 * Holds one lock profile's codes, operating modes, auto closing and opening values, acoustic
 * signal and lock name. A new profile gets a fresh GUID as Id and starts as Pincode type.
 * AddDataFromProfile merges another profile in and keeps current values wherever the other leaves
 * a field unset. Equality and hash code both come from ToString, which covers every field.
 */
using System;

namespace DraraRen.Model;

public class ProfileData
{
    public string Id { get; set; }
    public string Name { get; set; }
    public ProfileType ProfileType { get; set; }
    public string MasterCode { get; set; }
    public string MasterCodeNew { get; set; }
    public string EmergencyCode { get; set; }
    public PincodeOperatingModeType PincodeMode { get; set; } = PincodeOperatingModeType.FixCode;
    public FingerprintOperatingModeType FingerprintMode { get; set; } = FingerprintOperatingModeType.Assigned;
    public NfcOperatingModeType NfcMode { get; set; } = NfcOperatingModeType.Assigned;
    public string UserCode { get; set; }
    public int AutoClosing { get; set; }
    public int AutoOpening { get; set; }
    public AcousticSignalType AcousticSignal { get; set; } = AcousticSignalType.On;
    public string LockName { get; set; }

    public ProfileData()
    {
        Id = Guid.NewGuid().ToString();
        ProfileType = ProfileType.Pincode;
    }

    /// <summary>
    /// Copies only the fields the other profile sets: strings when not null or empty, modes when
    /// not Undefined, and auto values when not negative. Id, Name and ProfileType are never copied.
    /// </summary>
    public void AddDataFromProfile(ProfileData other)
    {
        if (!string.IsNullOrEmpty(other.MasterCode))
        {
            MasterCode = other.MasterCode;
        }
            
        if (!string.IsNullOrEmpty(other.MasterCodeNew))
        {
            MasterCodeNew = other.MasterCodeNew;
        }

        if (!string.IsNullOrEmpty(other.EmergencyCode))
        {
            EmergencyCode = other.EmergencyCode;
        }

        if (!string.IsNullOrEmpty(other.UserCode))
        {
            UserCode = other.UserCode;
        }

        if (!string.IsNullOrEmpty(other.LockName))
        {
            LockName = other.LockName;
        }

        if (other.FingerprintMode != FingerprintOperatingModeType.Undefined)
        {
            FingerprintMode = other.FingerprintMode;
        }

        if (other.PincodeMode != PincodeOperatingModeType.Undefined)
        {
            PincodeMode = other.PincodeMode;
        }

        if (other.NfcMode != NfcOperatingModeType.Undefined)
        {
            NfcMode = other.NfcMode;
        }

        if (other.AcousticSignal != AcousticSignalType.Undefined)
        {
            AcousticSignal = other.AcousticSignal;
        }

        // Zero counts as set, so a zero in the other profile overwrites the current value; only a
        // negative value keeps it.
        if (other.AutoClosing >= 0)
        {
            AutoClosing = other.AutoClosing;
        }

        if (other.AutoOpening >= 0)
        {
            AutoOpening = other.AutoOpening;
        }

        // Auto closing and auto opening are exclusive and closing wins: other values 10 and 4
        // leave 10 and 0, values 0 and 3 leave 0 and 3, and values -1 and 5 leave 0 and 5 even
        // when this profile had closing 7.
        if (other.AutoClosing > 0)
        {
            AutoClosing = other.AutoClosing;
            AutoOpening = 0;
        }
        else if(other.AutoOpening > 0)
        {
            AutoOpening = other.AutoOpening;
            AutoClosing = 0;
        }
    }

    public override string ToString()
    {
        return $"Name: {Name} Id: {Id} ProfileType: {ProfileType} MasterCode: {MasterCode} MasterCodeNew: {MasterCodeNew} EmergencyCode: {EmergencyCode} " +
               $"UserCode: {UserCode} PincodeMode: {PincodeMode} FingerprintMode: {FingerprintMode} NfcMode: {NfcMode} " +
               $"AutoClosing: {AutoClosing} AutoOpening: {AutoOpening} AcousticSignal: {AcousticSignal} LockName: {LockName} ";
    }

    /// <summary>
    /// Returns only the fields that matter for the profile type; Info is shown like Nfc, and any
    /// other type falls back to the pincode view.
    /// </summary>
    public string ToDetailString()
    {
        switch (ProfileType)
        {
            case ProfileType.Nfc:
            case ProfileType.Info:
                return ToNfcString();
            case ProfileType.Fingerprint:
                return ToFingerprintString();
            case ProfileType.Pincode:
            default:
                return ToPincodeString();
        }
    }
        
    private string ToNfcString()
    {
        return $"ProfileType: {ProfileType} NfcMode: {NfcMode} LockName: {LockName} AcousticSignal: {AcousticSignal}";
    }

    private string ToFingerprintString()
    {
        return $"ProfileType: {ProfileType} FingerprintMode: {FingerprintMode} AutoClosing: {AutoClosing} AutoOpening: {AutoOpening} AcousticSignal: {AcousticSignal} ";
    }

    private string ToPincodeString()
    {
        return $"ProfileType: {ProfileType} PincodeMode: {PincodeMode} AutoClosing: {AutoClosing} AutoOpening: {AutoOpening} AcousticSignal: {AcousticSignal} " +
               $"MasterCode: {MasterCode} MasterCodeNew: {MasterCodeNew} EmergencyCode: {EmergencyCode} UserCode: {UserCode}";
    }

    /// <summary>
    /// Two profiles are equal when their full ToString texts match, so Id and Name count as well as
    /// the settings; null or any other type gives false.
    /// </summary>
    public override bool Equals(object obj)
    {
        if (obj is not ProfileData)
        {
            return false;
        }

        return obj.ToString() == ToString();
    }

    /// <summary>
    /// Hashing the same text keeps GetHashCode consistent with Equals.
    /// </summary>
    public override int GetHashCode()
    {
        return ToString().GetHashCode();
    }

    /// <summary>
    /// Copies every field, Id included, so the clone equals its source; all fields are strings,
    /// enums or ints, so the clone shares nothing that can change under the source.
    /// </summary>
    public ProfileData Clone()
    {
        return new ProfileData
        {
            Id = Id,
            Name = Name,
            ProfileType = ProfileType,
            MasterCode = MasterCode,
            MasterCodeNew = MasterCodeNew,
            EmergencyCode = EmergencyCode,
            PincodeMode = PincodeMode,
            FingerprintMode = FingerprintMode,
            NfcMode = NfcMode,
            UserCode = UserCode,
            AutoClosing = AutoClosing,
            AutoOpening = AutoOpening,
            AcousticSignal = AcousticSignal,
            LockName = LockName
        };
    }
}
