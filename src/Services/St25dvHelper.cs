/*
 * Constants and checks for the tag's mailbox commands and their responses. GetError turns a raw
 * response into an error code. CheckError and CheckResp throw NfcException based on that code, and
 * ErrorToString names the code for the message. The DYN_REG_MB_CTRL_ values are single-bit masks
 * of the register REG_DYN_MB_CTRL, tested with AreBitsSet and logged by DumpDynMbCtrl.
 */
using DraraRen.Base;

namespace DraraRen.Services
{
    internal static class St25dvHelper
    {
        /// <summary>
        /// ERROR_NONE, ERROR_UNKNOWN and ERROR_COMMUNICATION lie above 255, so they cannot clash
        /// with the codes below, which GetError takes from a single response byte in the range 0 to
        /// 255.
        /// </summary>
        internal const int ERROR_NONE = 256;
        internal const int ERROR_UNKNOWN = 257;
        internal const int ERROR_COMMUNICATION = 258;
        internal const int ERROR_CMD_NOT_SUPPORTED = 1;
        internal const int ERROR_CMD_NOT_RECOGNIZED = 2;
        internal const int ERROR_OPTION_NOT_SUPPORTED = 3;
        internal const int ERROR_GENERAL = 15;
        internal const int ERROR_BLOCK_UNAVAILABLE = 16;
        internal const int ERROR_BLOCK_ALREADY_LOCKED = 17;
        internal const int ERROR_BLOCK_LOCKED = 18;
        internal const int ERROR_BLOCK_WRITE_FAILED = 19;
        internal const int ERROR_BLOCK_LOCK_FAILED = 20;
        internal const int ERROR_BLOCK_READ_PROTECTED = 21;

        internal const byte ISO15693_NOT_RESPONDED = 3;
        /// <summary>
        /// Bit 0 of a response's first byte; when it is set, the response carries an error.
        /// </summary>
        internal const int RESPONSE_ERROR_FLAG = 1;

        internal const byte DYN_REG_MB_CTRL_EN = 1;
        internal const byte DYN_REG_MB_CTRL_HOST_PUT_MSG = 2;
        internal const byte DYN_REG_MB_CTRL_RF_PUT_MSG = 4;
        internal const byte DYN_REG_MB_CTRL_HOST_MISS_MSG = 16;
        internal const byte DYN_REG_MB_CTRL_RF_MISS_MSG = 32;
        internal const byte DYN_REG_MB_CTRL_HOST_CURRENT_MSG = 64;
        internal const byte DYN_REG_MB_CTRL_RF_CURRENT_MSG = 128;

        internal const byte REG_DYN_MB_CTRL = 13;

        /// <summary>
        /// Sent as the flags byte alongside each of the command codes below.
        /// </summary>
        internal const byte flagAdd = 0;
        internal const byte CMD_WRITE_MESSAGE = 170;
        internal const byte CMD_READ_MESSAGE_Length = 171;
        internal const byte CMD_READ_MESSAGE = 172;
        internal const byte CMD_READ_DYN_CONFIGURATION = 173;
        internal const byte CMD_WRITE_DYN_CONFIGURATION = 174;

        /// <summary>
        /// Returns null for a code with no name, and CheckError then prints only the number.
        /// </summary>
        internal static string? ErrorToString(int error)
        {
            return error switch
            {
                St25dvHelper.ERROR_NONE => "ERROR_NONE",
                St25dvHelper.ERROR_UNKNOWN => "ERROR_UNKNOWN",
                St25dvHelper.ERROR_COMMUNICATION => "ERROR_COMMUNICATION",
                St25dvHelper.ERROR_CMD_NOT_SUPPORTED => "ERROR_CMD_NOT_SUPPORTED",
                St25dvHelper.ERROR_CMD_NOT_RECOGNIZED => "ERROR_CMD_NOT_RECOGNIZED",
                St25dvHelper.ERROR_OPTION_NOT_SUPPORTED => "ERROR_OPTION_NOT_SUPPORTED",
                St25dvHelper.ERROR_GENERAL => "ERROR_GENERAL",
                St25dvHelper.ERROR_BLOCK_UNAVAILABLE => "ERROR_BLOCK_UNAVAILABLE",
                St25dvHelper.ERROR_BLOCK_ALREADY_LOCKED => "ERROR_BLOCK_ALREADY_LOCKED",
                St25dvHelper.ERROR_BLOCK_LOCKED => "ERROR_BLOCK_LOCKED",
                St25dvHelper.ERROR_BLOCK_WRITE_FAILED => "ERROR_BLOCK_WRITE_FAILED",
                St25dvHelper.ERROR_BLOCK_LOCK_FAILED => "ERROR_BLOCK_LOCK_FAILED",
                St25dvHelper.ERROR_BLOCK_READ_PROTECTED => "ERROR_BLOCK_READ_PROTECTED",
                _ => null
            };
        }
        internal static void CheckError(byte[] resp)
        {
            var error = St25dvHelper.GetError(resp);
            if (error != St25dvHelper.ERROR_NONE)
            {
                // Example: the response 0x01 0x10 gives error 16, and the message ends with
                // ERROR_BLOCK_UNAVAILABLE (16).
                throw new NfcException("Communication error " + St25dvHelper.ErrorToString(error) + " (" + error + ")");
            }
        }

        internal static void CheckResp(byte[] resp, int expectedLength)
        {
            // The error check comes first, so an error reply is reported with the tag's code
            // rather than as a length mismatch.
            St25dvHelper.CheckError(resp);
            St25dvHelper.CheckRespLength(resp, expectedLength);
        }

        internal static void CheckRespLength(byte[] resp, int expectedLength)
        {
            if (resp == null || resp.Length != expectedLength)
            {
                throw new NfcException("Unexpected response Length " + resp.toHex() + ", should be " + expectedLength + ",  real length " + resp.Length);
            }
        }

        internal static bool AreBitsSet(byte value, byte bits)
        {
            // True only when every bit of the mask is set: value 0x05 with mask 0x04 gives true,
            // and with mask 0x06 gives false.
            return ((byte)(value & bits)) == bits;
        }

        internal static int ByteToInt(byte b)
        {
            // Gives the byte's value as 0 to 255.
            return (b & 255);
        }

        internal static int GetError(byte[] resp)
        {
            if (resp == null || resp.Length == 0)
            {
                return St25dvHelper.ERROR_UNKNOWN;
            }
            // A lone 0x03 also has bit 0 set, so this test must come before the error-flag test,
            // which would otherwise map the one-byte reply to ERROR_UNKNOWN.
            if (resp.Length == 1 && resp[0] == St25dvHelper.ISO15693_NOT_RESPONDED)
            {
                return St25dvHelper.ERROR_COMMUNICATION;
            }
            if ((resp[0] & St25dvHelper.RESPONSE_ERROR_FLAG) != 0)
            {
                // Only a two-byte error reply carries a code, in its second byte; an error reply
                // of any other length gives ERROR_UNKNOWN.
                if (resp.Length == 2)
                {
                    return St25dvHelper.ByteToInt(resp[1]);
                }
                else
                {
                    return St25dvHelper.ERROR_UNKNOWN;
                }
            }
            else
            {
                // Bit 0 clear means no error, whatever the length; lengths are checked separately
                // by CheckRespLength.
                return St25dvHelper.ERROR_NONE;
            }
        }
        /// <summary>
        /// Logs the names of all set flags separated by spaces, or an empty list when none is set;
        /// 0x05 logs the EN and RF_PUT_MSG names.
        /// </summary>
        internal static void DumpDynMbCtrl(byte regValue)
        {
            string flags = "";
            if (St25dvHelper.AreBitsSet(regValue, St25dvHelper.DYN_REG_MB_CTRL_EN))
            {
                flags += "DYN_REG_MB_CTRL_EN ";
            }
            if (St25dvHelper.AreBitsSet(regValue, St25dvHelper.DYN_REG_MB_CTRL_HOST_PUT_MSG))
            { flags += "DYN_REG_MB_CTRL_HOST_PUT_MSG ";
            }
            if (St25dvHelper.AreBitsSet(regValue, St25dvHelper.DYN_REG_MB_CTRL_RF_PUT_MSG))
            {
                flags += "DYN_REG_MB_CTRL_RF_PUT_MSG ";
            }
            if (St25dvHelper.AreBitsSet(regValue, St25dvHelper.DYN_REG_MB_CTRL_HOST_MISS_MSG))
            {
                flags += "DYN_REG_MB_CTRL_HOST_MISS_MSG ";
            }
            if (St25dvHelper.AreBitsSet(regValue, St25dvHelper.DYN_REG_MB_CTRL_RF_MISS_MSG))
            {
                flags += "DYN_REG_MB_CTRL_RF_MISS_MSG ";
            }
            if (St25dvHelper.AreBitsSet(regValue, St25dvHelper.DYN_REG_MB_CTRL_HOST_CURRENT_MSG))
            {
                flags += "DYN_REG_MB_CTRL_HOST_CURRENT_MSG ";
            }
            if (St25dvHelper.AreBitsSet(regValue, St25dvHelper.DYN_REG_MB_CTRL_RF_CURRENT_MSG))
            {
                flags += "DYN_REG_MB_CTRL_RF_CURRENT_MSG ";
            }
            Log.NFC.i(["    Flags: ", flags]);
        }
    };
}
