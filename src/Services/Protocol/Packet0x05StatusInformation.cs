namespace DraraRen.Services.Protocol;

/// <summary>
/// Status request; the lock answers 0x85, signed with its transport key.
/// </summary>
public static class Packet0x05StatusInformation
{
    public static byte[] Create(VertoSessionContext context) => VertoFrame.CreateRequest(context, 0x05, []);
}
