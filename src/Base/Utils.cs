using System.Security.Cryptography;

namespace DraraRen.Base;

public static class Utils
{
    private const string ProjectIdChars = "ABCDEFGHJKLMNPQRSTUVWXYZ23456789";

    public static string toHex(this byte[] data)
    {
        return data == null ? "null" : Convert.ToHexString(data);
    }

    /// <summary>
    /// Like Java's Arrays.copyOf: truncates, or pads with zeros.
    /// </summary>
    public static byte[] ArrayCopyOf(byte[] src, int newLength)
    {
        byte[] result = new byte[newLength];
        Array.Copy(src, result, Math.Min(src.Length, newLength));
        return result;
    }

    /// <summary>
    /// Like Java's Arrays.copyOfRange: "to" is exclusive.
    /// </summary>
    public static byte[] ArrayCopyOfRange(byte[] src, int from, int to)
    {
        byte[] result = new byte[to - from];
        Array.Copy(src, from, result, 0, Math.Min(src.Length - from, to - from));
        return result;
    }

    /// <summary>
    /// A random project id of 8 characters, the length ValidationUtils.IsValidId8 requires.
    /// </summary>
    public static string generateProjectId()
    {
        return RandomNumberGenerator.GetString(ProjectIdChars, 8);
    }
}
