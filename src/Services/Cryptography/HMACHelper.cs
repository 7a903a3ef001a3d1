/*
 * Computes and checks HMAC-SHA256 signatures over chosen byte ranges of a buffer; VertoFrame uses
 * it to sign requests and to verify answers.
 */
using System.Security.Cryptography;
using DraraRen.Base;
using DraraRen.Services.Protocol;

namespace DraraRen.Services.Cryptography;

/// <summary>
/// HMAC-SHA256 over the given ranges of a buffer.
/// </summary>
public static class HMACHelper
{
    public static byte[] CreateSignature(byte[] data, byte[] key, params OffsetAndLength[] offsetAndLength)
    {
        // BytesHelper.GetByteArray joins the ranges into one array, so the MAC covers them back to
        // back, in the order given.
        return HMACSHA256.HashData(key, BytesHelper.GetByteArray(data, offsetAndLength));
    }

    public static void CheckSignatureInByteArray(byte[] data, byte[] signature, byte[] key, params OffsetAndLength[] offsetAndLength)
    {
        byte[] expected = CreateSignature(data, key, offsetAndLength);
        // The comparison takes the same time wherever the bytes differ, and a signature of another
        // length also counts as a mismatch.
        if (!CryptographicOperations.FixedTimeEquals(expected, signature))
        {
            Log.Crypto.e("Invalid HMAC signature.");
            // TaSignatureException is a TaException, so a handler for TaException catches it too.
            throw new TaSignatureException("Invalid HMAC signature.");
        }
    }
}
