// Stand-in for Android's NFC classes (Android.Nfc, Android.Nfc.Tech). The phone's adapter is
// present and enabled unless the host says otherwise; it keeps the reader callback it is given,
// and a lock held to the phone reaches that callback as a Tag whose NfcV frames go to the lock.
using System;
using System.Threading.Tasks;

namespace Android.Nfc
{
    [Flags]
    public enum NfcReaderFlags
    {
        NfcV = 8
    }

    public sealed class NfcAdapter : Java.Lang.Object
    {
        public const string ActionTechDiscovered = "android.nfc.action.TECH_DISCOVERED";
        public const string ActionTagDiscovered = "android.nfc.action.TAG_DISCOVERED";
        public const string ActionNdefDiscovered = "android.nfc.action.NDEF_DISCOVERED";
        public const string ActionAdapterStateChanged = "android.nfc.action.ADAPTER_STATE_CHANGED";
        public const string ExtraTag = "android.nfc.extra.TAG";
        public const string ExtraAdapterState = "android.nfc.extra.ADAPTER_STATE";

        /// <summary>The phone's adapter; null for a phone without NFC.</summary>
        public static NfcAdapter Default { get; set; } = new NfcAdapter();

        public static NfcAdapter GetDefaultAdapter(Android.Content.Context context) => Default;

        public bool IsEnabled { get; set; } = true;

        public bool IsForegroundDispatchEnabled { get; private set; }

        public IReaderCallback ReaderCallback { get; private set; }

        public void EnableForegroundDispatch(Android.App.Activity activity, Android.App.PendingIntent intent, Android.Content.IntentFilter[] filters, string[][] techLists)
            => IsForegroundDispatchEnabled = true;

        public void DisableForegroundDispatch(Android.App.Activity activity) => IsForegroundDispatchEnabled = false;

        public void EnableReaderMode(Android.App.Activity activity, IReaderCallback callback, NfcReaderFlags flags, Android.OS.Bundle extras)
            => ReaderCallback = callback;

        public void DisableReaderMode(Android.App.Activity activity) => ReaderCallback = null;

        /// <summary>A tag comes into the field: reader mode hands it to the callback.</summary>
        public bool Discover(Tag tag)
        {
            if (!IsEnabled || ReaderCallback == null)
                return false;
            ReaderCallback.OnTagDiscovered(tag);
            return true;
        }

        public interface IReaderCallback : Android.Runtime.IJavaObject
        {
            void OnTagDiscovered(Tag tag);
        }

        public interface IOnTagRemovedListener : Android.Runtime.IJavaObject
        {
            void OnTagRemoved();
        }
    }

    /// <summary>A tag in the field: its id and the device that answers its frames.</summary>
    public sealed class Tag : Java.Lang.Object
    {
        private readonly byte[] _id;

        public Tag(byte[] id, Func<byte[], byte[]> transceive)
        {
            _id = id;
            Transceive = transceive;
        }

        internal Func<byte[], byte[]> Transceive { get; }

        /// <summary>True once the phone has connected to the tag.</summary>
        public bool WasConnected { get; internal set; }

        public byte[] GetId() => _id;
    }
}

namespace Android.Nfc.Tech
{
    public sealed class NfcV : Java.Lang.Object
    {
        private NfcV(Tag tag) => Tag = tag;

        public static NfcV Get(Tag tag) => tag == null ? null : new NfcV(tag);

        public Tag Tag { get; }

        public bool IsConnected { get; private set; }

        public Task ConnectAsync()
        {
            IsConnected = Tag.WasConnected = true;
            return Task.CompletedTask;
        }

        public void Close() => IsConnected = false;

        public Task<byte[]> TransceiveAsync(byte[] data)
        {
            if (!IsConnected)
                throw new System.IO.IOException("Tag is not connected");
            return Task.FromResult(Tag.Transceive(data));
        }
    }
}
