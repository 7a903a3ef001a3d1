/*
 * Sends commands and profile settings to a TA lock over NFC. Progress goes to the given report
 * interface, and each send returns a result info; Cancel and IsCancelling are for stopping a send.
 */
using DraraRen.Model;
using DraraRen.Services;

namespace DraraRen.Interfaces;

public interface INfcTaLockService
{
    bool IsCancelling { get; }

    void Cancel();

    Task<NfcTaLockResultInfo> SendCommandAsync(CommandType commandType, ProfileData profileData, IProcessorReportInterface processorInterface);

    Task<NfcTaLockResultInfo> SendProfileDataAsync(ProfileData profileData, IProcessorReportInterface processorInterface);

    Task<NfcTaLockResultInfo> SendManuellProfileDataAsync(ProfileData userProfileData, IProcessorReportInterface processorInterface);
}
