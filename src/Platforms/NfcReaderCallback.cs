/*
 * Passes each tag the Android NFC reader reports into the shared service's DetectedTag, which the
 * tag-removed listener resets to null.
 */
using Android.Nfc;

namespace DraraRen.Platforms;

public class NfcReaderCallback : Java.Lang.Object, NfcAdapter.IReaderCallback
{
    NfcVService _nfcVService;
    
    public NfcReaderCallback(NfcVService nfcVService)
    {
        _nfcVService = nfcVService;
    }
    
    public void OnTagDiscovered(Tag? tag)
    {
        _nfcVService.DetectedTag = tag;
    }
}
