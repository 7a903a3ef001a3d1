/*
 * Static string checks for code and identifier fields: comparisons against built-in default codes,
 * and length and character tests on trimmed input, each with an option to accept a null or empty
 * value.
 */
using System;

namespace DraraRen.ViewModels
{
    public static class ValidationUtils
    {
        private const string DefaultMasterCode = "9080705555";
        private const string DefaultEmergencyCode = "10105";

        /// <summary>
        /// Exact, case-sensitive match against the stored default, so null or a code with
        /// surrounding spaces does not match.
        /// </summary>
        public static bool IsDefaultMasterCode(string codeToCheck)
        {
            return codeToCheck == DefaultMasterCode;
        }

        public static bool IsDefaultEmergencyCode(string codeToCheck)
        {
            return codeToCheck == DefaultEmergencyCode;
        }

        /// <summary>
        /// Null or "" passes only when allowCompleteEmpty is set. Otherwise the trimmed code must
        /// be 3 to 10 characters that Char.IsNumber accepts. " 1234 " passes, while "12" and "12a4"
        /// fail. "   " fails even with allowCompleteEmpty, because it is not empty before trimming.
        /// </summary>
        public static bool IsNumericCode(string codeToCheck, bool allowCompleteEmpty)
        {
            if (allowCompleteEmpty && string.IsNullOrEmpty(codeToCheck))
            {
                return true;
            }

            if (codeToCheck == null)
            {
                return false;
            }

            string trimmedCode = codeToCheck.Trim();

            foreach (char c in trimmedCode)
            {
                if (!Char.IsNumber(c))
                {
                    return false;
                }
            }

            if (trimmedCode.Length < 3 || trimmedCode.Length > 10)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Only the length is checked: any characters, 3 to 10 after trimming.
        /// </summary>
        public static bool IsValidPassword(string pwToCheck, bool allowCompleteEmpty)
        {
            // 3 - 10 Zeichen, Buchstaben, Zahlen und Sonderzeichen
            if (allowCompleteEmpty && string.IsNullOrEmpty(pwToCheck))
            {
                return true;
            }

            if (string.IsNullOrEmpty(pwToCheck))
            {
                return false;
            }

            string trimmedPw = pwToCheck.Trim();

            if (trimmedPw.Length < 3 || trimmedPw.Length > 10)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Accepts any trimmed string of exactly 8 characters, without checking its content.
        /// </summary>
        public static bool IsValidId8(string strToCheck, bool allowCompleteEmpty)
        {
            if (allowCompleteEmpty && string.IsNullOrEmpty(strToCheck))
            {
                return true;
            }

            if (string.IsNullOrEmpty(strToCheck))
            {
                return false;
            }

            string trimmedPw = strToCheck.Trim();
            if (trimmedPw.Length != 8)
            {
                return false;
            }

            return true;
        }
    }
}
