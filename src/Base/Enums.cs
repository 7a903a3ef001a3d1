namespace DraraRen.Base;

public enum NfcResult
{
    None,
    Success,
    Failed,
    Canceled
}

public enum NfcStatus
{
    Unavailable,
    Disabled,
    Enabled
}

/// <summary>
/// NFC adapter states of an ADAPTER_STATE_CHANGED broadcast.
/// </summary>
public enum State
{
    Off = 1,
    On = 3
}
