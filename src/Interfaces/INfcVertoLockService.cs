/*
 * Sends commands and profile settings to a Verto lock over NFC. Progress goes to the given report
 * interface, and each send returns a result info; Cancel and IsCancelling are for stopping a send.
 */
using DraraRen.Model;
using DraraRen.Services;

namespace DraraRen.Interfaces;

public interface INfcVertoLockService
{
    bool IsCancelling { get; }

    void Cancel();

    Task<NfcVertoLockResultInfo> SendCommandAsync(CommandType commandType, ProfileData profileData, IProcessorReportInterface processorInterface);

    Task<NfcVertoLockResultInfo> SendProfileDataAsync(ProfileData profileData, IProcessorReportInterface processorInterface);

    Task<NfcVertoLockResultInfo> SendManualProfileDataAsync(ProfileData userProfileData, IProcessorReportInterface processorInterface);
}
