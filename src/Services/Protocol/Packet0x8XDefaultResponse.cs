namespace DraraRen.Services.Protocol;

/// <summary>
/// The answer 0x81 or 0x82 to a request 0x01 or 0x02, signed with the current session key.
/// </summary>
public static class Packet0x8XDefaultResponse
{
    public static void ReadResponse(VertoSessionContext context, byte[] response, int requestType)
        => VertoFrame.ReadAnswer(context, response, (byte)(0x80 | requestType), context.SessionKey);
}
