/*
 * Specializes the Verto manual configuration view model for NFC profiles, forwarding the send
 * configuration, NFC and settings services unchanged.
 */
using DraraRen.Interfaces;
using DraraRen.Model;

namespace DraraRen.ViewModels;

public class ManualConfigNfcViewModel(VertoNfcSendConfigViewModel nfcSendConfigViewModel, INfcVService nfcService, ISettingsService settingsService) : VertoManualConfigBaseViewModel(nfcSendConfigViewModel, nfcService, settingsService)
{
    protected override ProfileType CurrentProfileType => ProfileType.Nfc;
}
