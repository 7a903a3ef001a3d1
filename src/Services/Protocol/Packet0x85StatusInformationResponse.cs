namespace DraraRen.Services.Protocol;

public static class Packet0x85StatusInformationResponse
{
    /// <summary>
    /// A status that does not verify with the default transport key of an initial configuration
    /// comes from a lock that is no longer in factory state: error 0x12 (incorrect state).
    /// </summary>
    public static void ReadStatus(VertoSessionContext context, byte[] response, bool initialConfig, bool ignoreHmac)
    {
        VertoFrame.ReadAnswer(context, response, 0x85, null);
        if (ignoreHmac || context.ErrorCode >= 0x10)
        {
            return;
        }
        try
        {
            VertoFrame.CheckSignature(response, context.TransportKey);
        }
        catch (Base.TaSignatureException) when (initialConfig)
        {
            context.ErrorCode = 0x12;
        }
    }
}
