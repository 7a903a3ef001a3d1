/*
 * Narrows the Verto-based profile view model to NFC profiles, adding nothing else.
 */
using DraraRen.Interfaces;
using DraraRen.Model;

namespace DraraRen.ViewModels;

public class ProfilesNfcViewModel : VertoProfilesBaseViewModel
{

    protected override ProfileType CurrentProfileType => ProfileType.Nfc;

    /// <summary>
    /// Also takes a settings service and the Verto send configuration, and forwards both to the
    /// base.
    /// </summary>
    public ProfilesNfcViewModel(IProfileService profileService, VertoNfcSendConfigViewModel nfcSendConfigViewModel, INfcVService nfcService, ISettingsService settingsService) : base(profileService, nfcSendConfigViewModel, nfcService, settingsService)
    {
    }
}
