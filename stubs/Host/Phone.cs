// Stand-in for what Android does for the app on a phone: it creates MainApplication and runs its
// start, creates the launcher activity MainActivity and runs OnCreate then OnResume, and holds a
// lock to the phone's NFC adapter when asked. Everything runs on the app's main thread.
using Android.Nfc;
using DraraRen;
using Microsoft.Maui.StandIn;

namespace Host;

public class Phone
{
    public MainApplication Application { get; private set; }

    public MainActivity Activity { get; private set; }

    public static MainLooper MainThread => MauiPlatform.Looper;

    public Shell Shell => Shell.Current;

    /// <summary>The page Shell shows now.</summary>
    public Page CurrentPage => Shell.Current?.CurrentPage;

    /// <summary>The title of the current tab or menu entry.</summary>
    public string CurrentTitle => Shell.Current?.CurrentItem?.CurrentItem?.CurrentItem?.Title is { Length: > 0 } title
        ? title
        : Shell.Current?.CurrentItem?.Title;

    public string CurrentRoute => Shell.Current?.CurrentState?.Location?.OriginalString;

    /// <summary>The phone's language, as its settings set it for every thread of the app.</summary>
    public static void SetLanguage(string name)
    {
        var culture = new System.Globalization.CultureInfo(name);
        System.Globalization.CultureInfo.DefaultThreadCurrentCulture = System.Globalization.CultureInfo.DefaultThreadCurrentUICulture = culture;
        MainThread.Post(() => System.Globalization.CultureInfo.CurrentCulture = System.Globalization.CultureInfo.CurrentUICulture = culture);
    }

    public Task StartAsync() => MainThread.Invoke(() =>
    {
        Application = new MainApplication(IntPtr.Zero, Android.Runtime.JniHandleOwnership.DoNotTransfer);
        Application.OnCreate();
        Activity = new MainActivity();
        Activity.PerformCreate(null);
        Activity.PerformResume();
    });

    public Task GoToAsync(string route) => MainThread.Invoke(() => Shell.Current.GoToAsync(route));

    /// <summary>The hardware Back button.</summary>
    public Task BackAsync() => MainThread.Invoke(() => Shell.Current.SendBackButtonPressed());

    /// <summary>
    /// Holds a tag to the phone: the adapter hands it to the app's reader callback, again while
    /// the app has not connected to it (as a user moves the lock away and back), for up to 10 s.
    /// </summary>
    public async Task<bool> HoldAsync(Tag tag)
    {
        for (int i = 0; i < 20 && !tag.WasConnected; i++)
        {
            await MainThread.Invoke(() => NfcAdapter.Default?.Discover(tag));
            await Task.Delay(500);
        }
        return tag.WasConnected;
    }

    public Task StopAsync() => MainThread.Invoke(() =>
    {
        Activity.PerformPause();
        Activity.PerformDestroy();
    });
}
