/*
 * Narrows the shared profile view model to pincode profiles, adding no other state or behavior.
 */
using DraraRen.Interfaces;
using DraraRen.Model;

namespace DraraRen.ViewModels;

public class ProfilesPincodeViewModel : ProfilesBaseViewModel
{

    protected override ProfileType CurrentProfileType => ProfileType.Pincode;

    /// <summary>
    /// Takes the same non-Verto dependencies as the fingerprint view model.
    /// </summary>
    public ProfilesPincodeViewModel(IProfileService profileService, NfcSendConfigViewModel nfcSendConfigViewModel, INfcVService nfcService) : base(profileService, nfcSendConfigViewModel, nfcService)
    {
    }
}
