/*
 * Specializes the shared execute view model for Pincode profiles.
 */
using DraraRen.Interfaces;
using DraraRen.Model;

namespace DraraRen.ViewModels;

public class ExecutePincodeViewModel : ExecuteBaseViewModel
{
    protected override ProfileType CurrentProfileType => ProfileType.Pincode;

    /// <summary>
    /// The body is empty because the constructor only forwards its three dependencies to the base
    /// class.
    /// </summary>
    public ExecutePincodeViewModel(IGeneralSettingsService generalSettings, NfcSendConfigViewModel nfcSendConfigViewModel, INfcVService nfcService) : base(generalSettings, nfcSendConfigViewModel, nfcService)
    {
    }
}
