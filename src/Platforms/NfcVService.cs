/*
 * Finds an NfcV (ISO 15693) tag on Android and exchanges raw command frames with it. Foreground
 * dispatch and reader mode are switched on while the activity is resumed and off while it is
 * paused. A detected tag is stored through DetectedTag, which completes a static completion source
 * that OpenAsync waits on. Callers run ConfigureNfcAdapter, then OpenAsync, ConnectAsync and
 * TransmitAsync, and finish with CloseAsync or BreakAll. The tag, its NfcV handle and the
 * completion source are static, so every instance shares them.
 */
using System;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Nfc;
using Android.Nfc.Tech;
using Android.OS;
using Android.Runtime;
using DraraRen.Base;
using DraraRen.Interfaces;
using DraraRen.Model;

namespace DraraRen.Platforms
{
    public class NfcVService : INfcVService
    { // NFC Service for Android
        /// <summary>
        /// Completed by the DetectedTag setter and by Cancel. It is replaced only when the tag is
        /// cleared, so at most one wait cycle is in progress at a time.
        /// </summary>
        private static TaskCompletionSource<Tag> _tagTCS = new TaskCompletionSource<Tag>();
        private PendingIntent pendingIntent;
        private IntentFilter[] writeTagFilters;
        private string[][] techList;
        private NfcReaderCallback readerCallback;
        /// <summary>
        /// Static pair: _tech is the NfcV handle opened on _detectedTag, and it is dropped whenever
        /// the tag changes.
        /// </summary>
        private static Tag _detectedTag;
        private static NfcV _tech;
        /// <summary>
        /// Blocks a second enable, and is reset in a finally block so a failed disable still lets
        /// the next resume enable again.
        /// </summary>
        private bool _isConfigured;

        /// <summary>
        /// Read on each use, so it follows whichever activity is current. The cast throws if that
        /// activity is not a MainActivity.
        /// </summary>
        private MainActivity mainActivity => (MainActivity)Microsoft.Maui.ApplicationModel.Platform.CurrentActivity;
        private NfcAdapter NfcAdapter => lazynfcAdapter.Value;

        /// <summary>
        /// Read only by OpenNFCSettingsAsync to pick between the error alert, the settings screen,
        /// or nothing.
        /// </summary>
        private NfcStatus NfcStatus
        {
            get
            {
                if (NfcAdapter == null)
                {
                    return NfcStatus.Unavailable;
                }
                else if (!NfcAdapter.IsEnabled)
                {
                    return NfcStatus.Disabled;
                }
                else
                {
                    return NfcStatus.Enabled;
                }
            }
        }

        /// <summary>
        /// Resolved once, with the activity that is current at first access. A null result (no NFC
        /// hardware) stays cached.
        /// </summary>
        private Lazy<NfcAdapter> lazynfcAdapter = new Lazy<NfcAdapter>(
            () => NfcAdapter.GetDefaultAdapter(Microsoft.Maui.ApplicationModel.Platform.CurrentActivity)
            );

        public NfcVService()
        {
        }

        public bool SentStatusByteInResult { get { return true; } }

        public Tag DetectedTag
        {
            get => _detectedTag;
            // Both branches dispose the old handle, because a handle belongs to one tag.
            // TrySetResult does nothing on an already completed source, so a waiter gets the first
            // tag set after a reset, while the getter returns the latest one.
            set
            {
                _detectedTag = value;
                if (value != null)
                {
                    Log.NFC.d("Tag detected");
                    try
                    {
                        _tech?.Dispose();
                    }
                    catch { }
                    _tech = null;
                    _tagTCS.TrySetResult(_detectedTag);
                }
                else
                {
                    try
                    {
                        _tech?.Dispose();
                    }
                    catch { }
                    _tech = null;
                    _detectedTag = null;
                    // A new completion source is made only when the tag is cleared. Once a tag is
                    // set, later waits in GetDetectedTagAsync end at once until DetectedTag is set
                    // to null again. A wait still pending on the old source ends with no tag.
                    _tagTCS.TrySetResult(null);
                    _tagTCS = new TaskCompletionSource<Tag>();
                }
            }
        }

        public string Step1Text { get; set; }
        public string Step2Text { get; set; }
        public string StepSuccessText { get; set; }


        public byte[] GetTagId()
        {
            // An empty array rather than null, so the 8-byte check in TransmitAsync reports a
            // readable error.
            if (DetectedTag == null) { return new byte[] { }; }
            return DetectedTag.GetId();
        }

        public void ConfigureNfcAdapter()
        {
            // Subscribes before enabling, so later pause and resume events toggle dispatch. Stop
            // undoes both steps.
            Microsoft.Maui.ApplicationModel.Platform.ActivityStateChanged += Platform_ActivityStateChanged;
            EnableForegroundDispatch();
        }


        public void Stop()
        {
            Microsoft.Maui.ApplicationModel.Platform.ActivityStateChanged -= Platform_ActivityStateChanged;
            DisableForegroundDispatch();
        }

        public void EnableForegroundDispatch()
        {
            // InitNfcAdapter rebuilds the pending intent, filters, tech list and callback on every
            // enable.
            if (_isConfigured) { return; }
            try
            {
                InitNfcAdapter();
                if (NfcAdapter != null)
                {
                    NfcAdapter.EnableForegroundDispatch(Microsoft.Maui.ApplicationModel.Platform.CurrentActivity, pendingIntent, writeTagFilters, techList);
                    // Reader mode is limited to NfcV tags. The flag is set only when an adapter
                    // exists, so a device without NFC repeats this attempt on each resume.
                    // Exceptions are logged, not thrown.
                    NfcAdapter.EnableReaderMode(Microsoft.Maui.ApplicationModel.Platform.CurrentActivity, readerCallback, NfcReaderFlags.NfcV, null);
                    Log.NFC.i("Enabled dispatch", pendingIntent);
                    _isConfigured = true;
                }
            }
            catch (Exception e) { Log.NFC.e(e); }
        }

        public void DisableForegroundDispatch()
        {
            try
            {
                DeinitNfcAdapter();
                if (_isConfigured)
                {
                    NfcAdapter?.DisableForegroundDispatch(Microsoft.Maui.ApplicationModel.Platform.CurrentActivity);
                    NfcAdapter?.DisableReaderMode(Microsoft.Maui.ApplicationModel.Platform.CurrentActivity);
                    Log.NFC.i("Disabled dispatch");
                }
            }
            catch (Exception e) { Log.NFC.e(e); }
            finally { _isConfigured = false; }
        }

        public void Cancel() { 
            // Ends a pending OpenAsync with a null tag, which makes it throw. The setter then
            // drops the handle and installs a fresh source.
            if (!_tagTCS.Task.IsCompleted)
            {
                _tagTCS.TrySetResult(null);
            }
            DetectedTag = null;
        }

        private void InitNfcAdapter()
        {
            // Covers the tag, NDEF and tech discovery actions, each with the default category.
            var filter = new IntentFilter(NfcAdapter.ActionTagDiscovered);
            var filter2 = new IntentFilter(NfcAdapter.ActionNdefDiscovered);
            var filter3 = new IntentFilter(NfcAdapter.ActionTechDiscovered);

            filter.AddCategory(Android.Content.Intent.CategoryDefault);
            filter2.AddCategory(Android.Content.Intent.CategoryDefault);
            filter3.AddCategory(Android.Content.Intent.CategoryDefault);
            #pragma warning disable CA1416
            // SingleTop delivers a tag found while MainActivity is on top to the existing instance
            // instead of starting a new one.
            var intent = new Intent(mainActivity, mainActivity.Class)
            .AddFlags(ActivityFlags.SingleTop);
            // From Android 12 a mutability flag is required. Mutable lets the system add the tag
            // extra to the intent.
            if (Build.VERSION.SdkInt >= BuildVersionCodes.S)
            {
                pendingIntent = PendingIntent.GetActivity(mainActivity, 0, intent, PendingIntentFlags.Mutable | PendingIntentFlags.UpdateCurrent);
            }
            else
            {
                pendingIntent = PendingIntent.GetActivity(mainActivity, 0, intent, 0);
            }

            #pragma warning restore CA1416

            // Each inner array is one alternative, and a tag matches when it has every tech in any
            // one array. So a tag with any single listed tech matches.
            techList = new string[][]
                { 
                    new string[]{ "NfcA"},
                    new string[] {"NfcB"},
                    new string[] {"NfcF"},
                    new string[]{ "NfcV"},
                    new string[] {"IsoDep"},
                    new string[]{"NdefFormatable"},
                    new string[] {"MifareClassic"},
                    new string[] {"MifareUltralight"}
                };

            readerCallback = new NfcReaderCallback(this);
            writeTagFilters = new[] { filter, filter2, filter3 };
        }

        private void DeinitNfcAdapter()
        {
            pendingIntent?.Dispose();
        }

        /// <summary>
        /// Android allows foreground dispatch only while the activity is resumed, hence the
        /// pairing. Other states are ignored.
        /// </summary>
        private void Platform_ActivityStateChanged(object sender, Microsoft.Maui.ApplicationModel.ActivityStateChangedEventArgs e)
        {
            switch (e.State)
            {
                case Microsoft.Maui.ApplicationModel.ActivityState.Resumed:
                    EnableForegroundDispatch();
                    break;

                case Microsoft.Maui.ApplicationModel.ActivityState.Paused:
                    DisableForegroundDispatch();
                    break;
            }
        }



        /// <summary>
        /// Gets NFC tag
        /// </summary>
        /// <exception cref="NfcException"></exception>
        public async Task OpenAsync()
        {
            // May wait until a tag arrives or Cancel is called.
            Tag tag = await GetDetectedTagAsync();
            if (tag == null)
            {
                throw new NfcException(PrisaRiaResUi.Get("NFC_Error_CouldNotFindTag"));
            }
        }

        public async Task ConnectAsync()
        {
            // A handle opened on another tag is discarded, so one that still belongs to
            // DetectedTag is reused.
            if(_tech != null && _tech?.Tag != DetectedTag)
            {
                try{
                    _tech?.Dispose();
                }catch { }
                _tech = null;
            }
            if (_tech == null)
            {
                // NfcV.Get yields null when the tag lacks the NfcV tech, which leads to the error
                // below.
                _tech = NfcV.Get(DetectedTag);
            }
            if (_tech == null)
            {
                throw new NfcException(PrisaRiaResUi.Get("NFC_Error_CouldNotAccessTag"));
            }
            try
            {
                await _tech.ConnectAsync();
            }
            catch (Exception e)
            {
                Log.NFC.e(e);
                throw new NfcException(PrisaRiaResUi.Get("NFC_Error_TagIsNotConnected"), e);
            }
            // Also checked after a call that did not throw, so the caller gets an NfcException
            // here rather than a failure at the first transceive.
            if (!_tech.IsConnected) { throw new NfcException(PrisaRiaResUi.Get("NFC_Error_TagIsNotConnected")); }
        }

        public async Task DisconnectAsync()
        {
            try
            {
                // Keeps the handle and the tag, so ConnectAsync can reconnect to the same tag.
                if (_tech != null) { _tech?.Close(); }
            }
            catch { }
            await Task.CompletedTask;
        }


        /// <summary>
        /// Closes NFC connection and resets tag
        /// </summary>
        public async Task CloseAsync()
        {
            try
            {
                _tech?.Close();
            }
            catch { }
            finally
            {
                // The DetectedTag setter disposes _tech again and swallows any error, then sets it
                // to null and resets the wait.
                _tech?.Dispose();
                DetectedTag?.Dispose();
                DetectedTag = null;
            }
            await Task.CompletedTask;
        }

        private async Task<Tag> GetDetectedTagAsync()
        {
            // A tag whose NfcV handle is no longer connected is dropped, so a fresh tag is looked
            // for. A tag that has no handle yet is kept.
            if (GetNfcVTech() != null && !CheckIfTagIsConnected())
            {
                DetectedTag = null;
            }
            // With a tag already present this returns at once. Otherwise it first tries the tag
            // carried by the intent that launched the activity.
            if (DetectedTag == null)
            {
                Tag intentTag;
                // From API 33 the typed overload of GetParcelableExtra is used.
                if (Build.VERSION.SdkInt >= BuildVersionCodes.Tiramisu)
                {
                    intentTag = mainActivity.Intent.GetParcelableExtra(NfcAdapter.ExtraTag, Java.Lang.Class.FromType(typeof(Tag))).JavaCast<Tag>();
                }
                else
                {
                    intentTag = mainActivity.Intent.GetParcelableExtra(NfcAdapter.ExtraTag).JavaCast<Tag>();
                }
                if (intentTag != null)
                {
                    // Taken once: the launching intent keeps its tag, which is stale afterwards.
                    mainActivity.Intent.RemoveExtra(NfcAdapter.ExtraTag);
                    DetectedTag = intentTag;
                }
                // WhenAny does not throw if the source faults. The result read afterwards is
                // DetectedTag, not the task's value. If the intent supplied a tag, the source is
                // already complete and this does not wait.
                await Task.WhenAny(_tagTCS.Task);
            }
            return DetectedTag;
        }

        private NfcV GetNfcVTech()
        {
            return _tech;
        }

        private bool CheckIfTagIsConnected()
        {
            bool res = false;
            try
            {
                NfcV nfcV = GetNfcVTech();
                // Any exception counts as not connected, so GetDetectedTagAsync discards the tag.
                res = nfcV != null ? nfcV.IsConnected : false;
            }
            catch (Exception ex) { Log.NFC.e(ex); }
            return res;

        }


        public async Task<bool> OpenNFCSettingsAsync()
        {
            // Returns false only when there is no adapter. A disabled adapter shows an alert,
            // opens settings and returns true. An enabled adapter returns true with no UI.
            if (NfcStatus == NfcStatus.Unavailable)
            {
                await Microsoft.Maui.Controls.Application.Current.MainPage.DisplayAlert(PrisaRiaResUi.Get("Error"), PrisaRiaResUi.Get("NFC_Error_NotSupported"), PrisaRiaResUi.Get("OK"));
                return false;
            }
            else if (NfcStatus == NfcStatus.Disabled)
            {
                await Microsoft.Maui.Controls.Application.Current.MainPage.DisplayAlert(PrisaRiaResUi.Get("Disabled"), PrisaRiaResUi.Get("NFC_Error_Disabled"), PrisaRiaResUi.Get("OK"));
                Intent intent;
                // The dedicated NFC settings action is used from API 16, with wireless settings as
                // the fallback.
                if (Build.VERSION.SdkInt >= BuildVersionCodes.JellyBean)
                {
                    intent = new Intent(Android.Provider.Settings.ActionNfcSettings);
                }
                else
                {
                    intent = new Intent(Android.Provider.Settings.ActionWirelessSettings);
                }
                mainActivity?.StartActivity(intent);
            }
            return true;
        }

        public async Task<byte[]> TransmitAsync(byte flagAdd, byte cmd, byte[] data)
        {
            // The frame embeds the 8-byte tag ID, so any other ID length is rejected.
            if (GetTagId().Length != 8) { throw new NfcException("Wrong ID Length " + Utils.toHex(GetTagId())); }
            // Frame: flags byte, command, one extra 0x02 byte when cmd has bit 0x80 set, the ID,
            // then data. For example, cmd 0x20 with 1 data byte gives 2+0+8+1=11 bytes, and cmd
            // 0xA0 with 2 data bytes gives 2+1+8+2=13.
            bool hasExtraByte = (cmd & 0x80) != 0;
            byte[] tx = new byte[2 + (hasExtraByte ? 1 : 0) + 8 + data.Length];
            int pos = 0;
            tx[pos++] = (byte)(0x22 | flagAdd);
            tx[pos++] = cmd;
            if (hasExtraByte)
            {
                tx[pos++] = 0x02;
            }
            byte[] idar = GetTagId();

            Buffer.BlockCopy(idar, 0, tx, pos, 8);
            pos += 8;
            Buffer.BlockCopy(data, 0, tx, pos, data.Length);

            // Blocks the calling thread for 50 ms before each frame.
            System.Threading.Thread.Sleep(50);

            byte[] res = await TransmitAsync(tx);
            return res;
        }



        /// <summary>
        /// Requires a handle from ConnectAsync that is still connected.
        /// </summary>
        private async Task<byte[]> TransmitAsync(byte[] bytes)
        {
            NfcV tech = GetNfcVTech();
            if (tech == null)
            {
                throw new NfcException(PrisaRiaResUi.Get("NFC_Error_CouldNotAccessTag"));
            }
            if (!tech.IsConnected) { throw new NfcException(PrisaRiaResUi.Get("NFC_Error_TagIsNotConnected")); }
            return await tech.TransceiveAsync(bytes);
        }


        public void BreakAll()
        {
            try
            {
                // Close, dispose and clear everything. Exceptions are logged at info level and not
                // rethrown.
                Log.NFC.i("BreakAll.Start");
                _tech?.Close();
                _tech?.Dispose();
                _tech = null;
                _detectedTag?.Dispose();
                DetectedTag = null;
                Log.NFC.i("BreakAll.End");
            }
            catch (Exception ex)
            {
                Log.NFC.i("BreakAll: ", ex);
            }
        }
    }
}
