using Android.Nfc;

namespace DraraRen.Platforms;

/// <summary>
/// Pairs with NfcReaderCallback, which sets the tag this listener clears.
/// </summary>
public class NfcTagRemovedListener : Java.Lang.Object, NfcAdapter.IOnTagRemovedListener
{
    NfcVService _nfcVService;
    
    public NfcTagRemovedListener(NfcVService nfcVService)
    {
        _nfcVService = nfcVService;
    }

    public void OnTagRemoved()
    {
        // When a tag is removed, just reset the DetectedTag
        Base.Log.NFC.d("Tag lost");
        // Clearing the tag stops later work from using one no longer in range.
        _nfcVService.DetectedTag = null;
    }
}
