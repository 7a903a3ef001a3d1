/*
 * Specializes the manual configuration view model for fingerprint profiles, with no state of its
 * own.
 */
using DraraRen.Interfaces;
using DraraRen.Model;


namespace DraraRen.ViewModels;

public class ManualConfigFingerprintViewModel : ManualConfigBaseViewModel
{
    protected override ProfileType CurrentProfileType => ProfileType.Fingerprint;

    /// <summary>
    /// Only forwards both dependencies to the base.
    /// </summary>
    public ManualConfigFingerprintViewModel(NfcSendConfigViewModel nfcSendConfigViewModel, INfcVService nfcService) : base(nfcSendConfigViewModel, nfcService)
    {
    }
}
