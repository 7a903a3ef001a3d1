/*
 * Specializes the shared execute view model for fingerprint profiles, passing its three services
 * unchanged to ExecuteBaseViewModel.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using DraraRen.Interfaces;
using DraraRen.Model;


namespace DraraRen.ViewModels;

public class ExecuteFingerprintViewModel(IGeneralSettingsService generalSettings, NfcSendConfigViewModel nfcSendConfigViewModel, INfcVService nfcService) : ExecuteBaseViewModel(generalSettings, nfcSendConfigViewModel, nfcService)
{
    /// <summary>
    /// Constant override, so every instance reports the fingerprint profile type.
    /// </summary>
    protected override ProfileType CurrentProfileType => ProfileType.Fingerprint;
}
