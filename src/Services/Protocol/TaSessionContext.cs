using System;
using DraraRen.Model;
using DraraRen.Services.Cryptography;

namespace DraraRen.Services.Protocol
{
    /// <summary>
    /// Shared state for one session. Response readers overwrite Random, keys, certificates and
    /// status, and request builders read them back.
    /// </summary>
    public class TaSessionContext
    {
        /// <summary>
        /// Three bytes taken from the last response and written into requests at 1-3.
        /// </summary>
        public byte[] Random { get; set; }

        public byte[] ChipNumber { get; set; }

        public bool UseCryptography { get; set; }

        /// <summary>
        /// Key used for AES Encryption
        /// </summary>
        public byte[] AESKey { get; set; }
        /// <summary>
        /// Key used for HMAC validation
        /// </summary>
        public byte[] HMACKey { get; set; }

        public PRIVAVEXCertificate AppCertificate { get; private set; }

        public PRIVAVEXCertificate LockCertificate { get; set; }

        /// <summary>
        /// Daten welche noch gesetzt werden sollen.
        /// </summary>
        public ProfileData ProfileData { get; set; }

        /// <summary>
        /// Aktuelle Daten (Auslesen)
        /// </summary>
        public ProfileData CurrentProfileDataOnLock { get; set; }

        /// <summary>
        /// Kommando welches gesetzt werden soll
        /// </summary>
        public CommandType CommandType { get; set; }

        public bool HasReadErrorCode { get; set; }

        /// <summary>
        /// 0x00 = OK
        /// </summary>
        public byte ErrorCode { get; set; }

        public LockInfo LockInfo { get; set; }

        public TaSessionContext()
        {
            // Every new context creates a fresh self-signed app certificate, so the keys derived
            // from it belong to this instance only.
            AppCertificate = PRIVAVEXCertificate.CreateSelfSigned();
        }
    }
}
