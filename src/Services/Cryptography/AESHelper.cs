using System.Security.Cryptography;
using DraraRen.Services.Protocol;

namespace DraraRen.Services.Cryptography;

/// <summary>
/// AES-128-CBC without padding, in place over one range of a buffer; the range is a multiple of 16.
/// </summary>
public static class AESHelper
{
    public static void EncryptInByteArray(byte[] data, byte[] key, byte[] iv, OffsetAndLength range)
    {
        using var aes = Aes.Create();
        aes.Key = key;
        aes.EncryptCbc(data.AsSpan(range.Offset, range.Length), iv, data.AsSpan(range.Offset, range.Length), PaddingMode.None);
    }

    public static void DecryptInByteArray(byte[] data, byte[] key, byte[] iv, OffsetAndLength range)
    {
        using var aes = Aes.Create();
        aes.Key = key;
        aes.DecryptCbc(data.AsSpan(range.Offset, range.Length), iv, data.AsSpan(range.Offset, range.Length), PaddingMode.None);
    }
}
