/*
 * Specializes the Verto execute view model for NFC profiles; unlike the Pincode and fingerprint
 * variants, it also needs profile and settings services.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using DraraRen.Interfaces;
using DraraRen.Model;


namespace DraraRen.ViewModels;

public class ExecuteNfcViewModel(IGeneralSettingsService generalSettings, VertoNfcSendConfigViewModel nfcSendConfigViewModel, INfcVService nfcService, IProfileService profileService, ISettingsService settingsService) : VertoExecuteBaseViewModel(generalSettings, nfcSendConfigViewModel, nfcService, profileService, settingsService)
{
    /// <summary>
    /// Constant, so it never varies per instance.
    /// </summary>
    protected override ProfileType CurrentProfileType => ProfileType.Nfc;
}
