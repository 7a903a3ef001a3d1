/*
 * Hosts the MAUI app as the launcher activity and passes scanned NFC tags to the shared NFC
 * service. A tag can arrive in two ways. While the activity is running, it comes through
 * OnNewIntent. When the tag starts the activity, it sits in the launch intent, which OnResume
 * reads. In both cases the Tag extra becomes the service's DetectedTag. OnResume also configures
 * the adapter and enables foreground dispatch when the service reports NFC as on. OnCreate
 * registers two broadcast receivers and OnDestroy unregisters the same instances, so the two must
 * stay paired.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Nfc;
using Android.OS;
using Android.Runtime;
using AndroidX.AppCompat.App;
using Java.Lang;
using DraraRen.Base;
using DraraRen.Interfaces;
using DraraRen.Platforms;

namespace DraraRen
{
    /// <summary>
    /// Launcher entry plus NFC filters; NDEF tags with the application/prisaria MIME type start or
    /// reach this activity.
    /// </summary>
    [IntentFilter(new[] { Intent.ActionMain },
        Categories = new[] { Intent.CategoryLauncher })]
    [IntentFilter(new string[] { NfcAdapter.ActionTechDiscovered },
        Categories = new string[] { Intent.CategoryDefault },
        DataMimeType = "text/plain")]
    [IntentFilter(new string[] { NfcAdapter.ActionTagDiscovered },
        Categories = new string[] { Intent.CategoryDefault },
        DataMimeType = "text/plain")]
    [IntentFilter(new string[] { NfcAdapter.ActionNdefDiscovered },
        Categories = new string[] { Intent.CategoryDefault },
        DataMimeType = "application/prisaria")]
    [Activity(Name = "com.calrarex_locks.taprogrammer.MainActivity", Theme = "@style/Maui.SplashTheme",
        MainLauncher = true, Exported = true,
        ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation
                                                        | ConfigChanges.UiMode | ConfigChanges.ScreenLayout |
                                                        ConfigChanges.SmallestScreenSize | ConfigChanges.Density)]
    public class MainActivity : MauiAppCompatActivity
    {
        // The RFID receiver is registered for this exact action string, so only broadcasts
        // carrying the identical action reach it.
        private const string BROADCAST_ACTION = "com.calrarex_locks.tsprogrammer.rfidEvent";
        const string TAG = "Main";

        // Both receivers are kept in fields because unregistering needs the very instances that
        // were registered in OnCreate.
        private RfidServiceBroadcastReceiver rfidServiceBroadcastReceiver;
        private NfcAdapterBroadcastReceiver nfcAdapterBroadcastReceiver;
        private INfcVService _nfcService;

        public MainActivity()
        {
            // Resolved once at construction, so OnNewIntent and every OnResume talk to the same
            // service instance.
            _nfcService = ServiceResolver.GetService<INfcVService>();
        }

        protected override void OnNewIntent(Intent? intent)
        {
            base.OnNewIntent(intent);
            Tag detectedTag;
            // Android 13 (API 33, Tiramisu) added the typed GetParcelableExtra overload. Earlier
            // versions only offer the untyped one, hence the version branch.
            if (Build.VERSION.SdkInt >= BuildVersionCodes.Tiramisu)
            {
                detectedTag = intent.GetParcelableExtra(NfcAdapter.ExtraTag, Class.FromType(typeof(Tag))).JavaCast<Tag>();
            }
            else
            {
                detectedTag = intent.GetParcelableExtra(NfcAdapter.ExtraTag).JavaCast<Tag>();
            }

            // Intents that carry no tag extra leave the service's current DetectedTag as it was.
            if (detectedTag != null)
            {
                (_nfcService as NfcVService).DetectedTag = detectedTag;
            }
        }


        protected override void OnCreate(Bundle? savedInstanceState)
        {
            // Avoid gray background while starting
            try
            {
                // Blocks the UI thread for half a second before the base class builds the view. A
                // thread interruption is swallowed so startup continues.
                System.Threading.Thread.Sleep(500);
            }
            catch (System.Exception)
            {
                // ignored
            }

            base.OnCreate(savedInstanceState);

            rfidServiceBroadcastReceiver = new RfidServiceBroadcastReceiver();

            // The lambda is handed to the receiver, which calls it only when the adapter reports
            // the On state.
            nfcAdapterBroadcastReceiver = new NfcAdapterBroadcastReceiver(() =>
            {
                this.HideNfcDisabledDialog();
            });
            // Registration failures are logged instead of thrown, so the activity still finishes
            // creating.
            try
            {
                RegisterReceiver(nfcAdapterBroadcastReceiver, new IntentFilter(NfcAdapter.ActionAdapterStateChanged));
                RegisterReceiver(rfidServiceBroadcastReceiver, new IntentFilter(BROADCAST_ACTION));
            }
            catch (System.Exception ex)
            {
                Log.w(ex);
            }

            try
            {
                // Switch to light theme
                AppCompatDelegate.DefaultNightMode = AppCompatDelegate.ModeNightNo;
                // The default mode applies to activities created later. Setting the local mode on
                // this activity's delegate also covers the activity that already exists.
                Delegate.SetLocalNightMode(AppCompatDelegate.ModeNightNo);
            }
            catch (System.Exception ex)
            {
                Log.w(ex);
            }
        }

        // Everything after the await runs only once OpenNFCSettingsAsync has completed. Because
        // the method is async void, that can happen after OnResume itself has returned.
        protected override async void OnResume()
        {
            base.OnResume();

            // Workaround for NFCProvider capability. If user has disabled NFC and app is open.
            // The user may want to enable NFC again, therefore we must show a dialog and user is allowed to enable NFC.
            Log.d(TAG, "onResume");

            // The result decides whether the adapter is configured and dispatch enabled. When it
            // is false, both steps are skipped, but the tag check below still runs.
            var isNfcEnabled = await _nfcService.OpenNFCSettingsAsync();
            if (isNfcEnabled)
            {
                _nfcService.ConfigureNfcAdapter();
                // Foreground dispatch is enabled after ConfigureNfcAdapter, following the order in
                // which the two calls appear.
                _nfcService.EnableForegroundDispatch();
            }

            // OnResume() is called after being at tag detected view. onNewIntent has not been set. Lets do it:
            Tag detectedTag;
            // Intent is the launch intent. OnNewIntent here never replaces it, so this branch
            // picks up a tag that started the activity rather than one delivered later.
            if (Build.VERSION.SdkInt >= BuildVersionCodes.Tiramisu)
            {
                detectedTag = Intent.GetParcelableExtra(NfcAdapter.ExtraTag, Class.FromType(typeof(Tag))).JavaCast<Tag>();
            }
            else
            {
                detectedTag = Intent.GetParcelableExtra(NfcAdapter.ExtraTag).JavaCast<Tag>();
            }

            if (detectedTag != null)
            {
                // Taken once, so a later resume does not hand on the same stale tag again.
                Intent.RemoveExtra(NfcAdapter.ExtraTag);
                (_nfcService as NfcVService).DetectedTag = detectedTag;
            }
        }

        protected override void OnPause()
        {
            Log.d(TAG, "onPause");
            base.OnPause();
        }

        private void SetPreferredService()
        {
        }

        private void UnsetPreferredService()
        {
        }

        protected override void OnDestroy()
        {
            Log.d(TAG, "onDestroy");

            // Both receivers were registered in OnCreate and are unregistered here before the base
            // teardown runs.
            this.UnregisterReceiver(nfcAdapterBroadcastReceiver);
            this.UnregisterReceiver(rfidServiceBroadcastReceiver);

            base.OnDestroy();
        }

        private void ShowNoNfcDialog()
        {
        }

        private void ShowNfcDisabledDialog()
        {
        }

        private void HideNfcDisabledDialog()
        {
        }

        // Only logs the cause extra (0 if absent); registered in OnCreate for BROADCAST_ACTION.
        public class RfidServiceBroadcastReceiver : BroadcastReceiver
        {
            public override void OnReceive(Context? context, Intent? intent)
            {
                // A null intent or a failing extra lookup ends in the catch and is only logged.
                try
                {
                    int cause = intent.GetIntExtra("cause", 0);
                    Log.d("RfidServiceBroadcast", "onReceive " + cause);
                }
                catch (System.Exception ex)
                {
                    Log.w(ex);
                }
            }
        }

        // Relays adapter state changes to the callback the activity passes in.
        private class NfcAdapterBroadcastReceiver : BroadcastReceiver
        {
            private Action _hideNfcDisabledDialog;

            public NfcAdapterBroadcastReceiver(Action hideNfcDisabledDialog)
            {
                _hideNfcDisabledDialog = hideNfcDisabledDialog;
            }

            public override void OnReceive(Context? context, Intent? intent)
            {
                var action = intent.Action;
                // The action is checked again, so any other action that reaches this receiver is
                // ignored.
                if (NfcAdapter.ActionAdapterStateChanged.Equals(action))
                {
                    // When the state extra is missing, the value defaults to Off and no callback
                    // runs.
                    var state = intent.GetIntExtra(NfcAdapter.ExtraAdapterState, (int)State.Off);
                    Log.d("NfcAdapterBroadcastRecv", "state " + state + " (" + (State.On == (State)state) + ")");
                    // Only the On state triggers the callback; every other state is just logged.
                    if (State.On == (State)state)
                    {
                        try
                        {
                            // Exceptions thrown by the callback are caught and logged, so they
                            // never leave OnReceive.
                            _hideNfcDisabledDialog?.Invoke();
                        }
                        catch (System.Exception ex)
                        {
                            Log.w(ex);
                        }
                    }
                }
            }
        }
    }
}
