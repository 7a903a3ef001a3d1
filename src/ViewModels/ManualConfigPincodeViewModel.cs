/*
 * Specializes the manual configuration view model for Pincode profiles.
 */
using DraraRen.Interfaces;
using DraraRen.Model;


namespace DraraRen.ViewModels;

public class ManualConfigPincodeViewModel : ManualConfigBaseViewModel
{
    protected override ProfileType CurrentProfileType => ProfileType.Pincode;

    /// <summary>
    /// Forwards both dependencies to the base class unchanged.
    /// </summary>
    public ManualConfigPincodeViewModel(NfcSendConfigViewModel nfcSendConfigViewModel, INfcVService nfcService) : base(nfcSendConfigViewModel, nfcService)
    {
    }
}
