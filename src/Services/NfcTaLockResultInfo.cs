/*
 * Carries an error code, message and try count; any nonzero ErrorCode counts as an error.
 */
using DraraRen.Model;

namespace DraraRen.Services;

public class NfcTaLockResultInfo
{
    public bool HasError => ErrorCode != 0;
    public int ErrorCode { get; set; }
    public string ErrorMessage { get; set; }
    public int RequiredTries { get; set; }
}
