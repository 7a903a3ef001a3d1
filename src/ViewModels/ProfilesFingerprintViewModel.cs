/*
 * Narrows the shared profile view model to fingerprint profiles, adding no other state or
 * behavior.
 */
using DraraRen.Interfaces;
using DraraRen.Model;

namespace DraraRen.ViewModels;

public class ProfilesFingerprintViewModel : ProfilesBaseViewModel
{

    protected override ProfileType CurrentProfileType => ProfileType.Fingerprint;

    /// <summary>
    /// Passes every dependency straight to the base constructor.
    /// </summary>
    public ProfilesFingerprintViewModel(IProfileService profileService, NfcSendConfigViewModel nfcSendConfigViewModel, INfcVService nfcService) : base(profileService, nfcSendConfigViewModel, nfcService)
    {
    }
}
