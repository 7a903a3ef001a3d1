namespace DraraRen.Base;

/// <summary>
/// A failure whose message is shown to the user.
/// </summary>
public class TaException : Exception
{
    public TaException(string message) : base(message) { }

    public TaException(string message, Exception innerException) : base(message, innerException) { }
}

public class TaSignatureException : TaException
{
    public TaSignatureException(string message) : base(message) { }
}

public class NfcException : Exception
{
    public NfcException(string message) : base(message) { }

    public NfcException(string message, Exception innerException) : base(message, innerException) { }
}

public class CommunicationException : Exception
{
    public CommunicationException(string message) : base(message) { }
}

/// <summary>
/// Ends the NFC task at once, without the remaining retries.
/// </summary>
public class SkipRetryException : Exception
{
    public SkipRetryException(string message) : base(message) { }
}
