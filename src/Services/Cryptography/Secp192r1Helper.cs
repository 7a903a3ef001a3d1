/*
 * Signs or checks a signature over bytes selected from a larger array by offset/length pairs,
 * using BytesHelper.GetByteArray and Secp192r1. The check logs its inputs and result, and throws
 * TaSignatureException when verification fails.
 */
using Org.BouncyCastle.Crypto;
using DraraRen.Base;
using DraraRen.Services.Protocol;

namespace DraraRen.Services.Cryptography
{
    public static class Secp192r1Helper
    {
        public static byte[] CreateSignature(byte[] src, AsymmetricCipherKeyPair keyPair, params OffsetAndLength[] offsetAndLength)
        {
            byte[] data = BytesHelper.GetByteArray(src, offsetAndLength);
            return Secp192r1.SignByteArray(data, keyPair);
        }

        public static void CheckSignatureInByteArray(byte[] data, byte[] signature, byte[] publicKey, params OffsetAndLength[] offsetAndLength)
        {
            // Signer and checker must pass the same offset/length pairs, otherwise the selected
            // bytes differ and the signature cannot match.
            byte[] dataToCheck = BytesHelper.GetByteArray(data, offsetAndLength);

            bool valid = Secp192r1.VerifySignature(dataToCheck, signature, publicKey);
            Log.Crypto.i("*** ECD Signature ***");
            Log.Crypto.i("AllData=", Utils.toHex(data));
            Log.Crypto.i("Data=", Utils.toHex(dataToCheck));
            Log.Crypto.i("ECDSA Signature=", Utils.toHex(signature));
            Log.Crypto.i("PublicKey=", Utils.toHex(publicKey));
            Log.Crypto.i("Valid=", valid);

            // A signature of the wrong length also ends up here, since VerifySignature returns
            // false for it rather than throwing.
            if (!valid)
            {
                Log.Crypto.e("Invalid Secp192r1 signature.");
                throw new TaSignatureException("Invalid Secp192r1 signature.");
            }
        }
    }
}
