/*
 * Tests the app's start and navigation and its NFC handling: the start route, reopening the last
 * tab, each route's page, and how the app reacts when NFC is switched off, missing, broadcast to,
 * or given a tag. The NFC tests use the app's resolved NfcVService and NfcAdapter.Default,
 * cancelling any pending wait first. Adapter state, SDK version and the adapter itself are changed
 * inside try/finally so later tests in the App collection see them restored.
 */
using Android.Nfc;
using DraraRen.Base;
using DraraRen.Interfaces;
using DraraRen.Pages;
using DraraRen.Platforms;
using Lock;

namespace DraraRen.Tests;

[Collection("App")]
public class StartTests(AppFixture app)
{
    [Fact]
    public async Task TheAppStartsOnThePincodeProfiles()
    {
        await app.OpenAsync<Page>("//start/pincode/profile");
        Assert.Equal("//start/pincode/profile", await AppFixture.OnMainAsync(() => app.Phone.CurrentRoute));
        Assert.IsType<ProfilesPincodePage>(await AppFixture.OnMainAsync(() => app.Phone.CurrentPage));
    }

    [Fact]
    public async Task TheNextStartReopensTheLastTabOnItsProfiles()
    {
        await app.OpenAsync<ExecuteFingerprintPage>("//start/fingerprint/execute");
        // The pause gives the app time to store the route before the restart.
        await Task.Delay(500);

        await app.RestartAsync();

        // The restart reopens the fingerprint tab, but on its profile page rather than the execute
        // page that was left.
        await AppFixture.WaitForAsync(() => app.Phone.CurrentRoute == "//start/fingerprint/profile");
        Assert.IsType<ProfilesFingerprintPage>(await AppFixture.OnMainAsync(() => app.Phone.CurrentPage));
    }

    [Fact]
    public async Task APageShownAgainFromTheFlyoutAppearsAndIsStoredAsTheLastRoute()
    {
        var about = await app.OpenAsync<AboutPage>("//about");
        int appearing = 0;
        await AppFixture.OnMainAsync(() => about.Appearing += (sender, e) => appearing++);

        await app.Phone.GoToAsync("//description");
        await app.Phone.GoToAsync("//about");

        await AppFixture.WaitForAsync(() => Microsoft.Maui.Storage.Preferences.Default.Get(App.LastRouteKey, "") == "//about");
        // Coming back from the manual raises Appearing exactly once and stores "//about" as the
        // last route.
        Assert.Equal(1, await AppFixture.OnMainAsync(() => appearing));
    }

    [Theory]
    [InlineData("//start/pincode/profile", typeof(ProfilesPincodePage))]
    [InlineData("//start/pincode/manualconfig", typeof(ManualConfigPincodePage))]
    [InlineData("//start/pincode/execute", typeof(ExecutePincodePage))]
    [InlineData("//start/fingerprint/profile", typeof(ProfilesFingerprintPage))]
    [InlineData("//start/fingerprint/manualconfig", typeof(ManualConfigFingerprintPage))]
    [InlineData("//start/fingerprint/execute", typeof(ExecuteFingerprintPage))]
    [InlineData("//start/nfc/profile", typeof(ProfilesNfcPage))]
    [InlineData("//start/nfc/manualconfig", typeof(ManualConfigNfcPage))]
    [InlineData("//start/nfc/execute", typeof(ExecuteNfcPage))]
    [InlineData("//description", typeof(ViewDocumentManualPage))]
    [InlineData("//termsofuse", typeof(ViewDocumentTermsOfUsePage))]
    [InlineData("//privacypolicy", typeof(ViewDocumentPrivacyPolicePage))]
    [InlineData("//about", typeof(AboutPage))]
    public async Task EveryRouteOpensItsPageWithItsViewModel(string route, Type pageType)
    {
        var page = await app.OpenAsync<Page>(route);
        Assert.IsType(pageType, page);
        // A page must come with its view model already bound.
        Assert.NotNull(await AppFixture.OnMainAsync(() => page.BindingContext));
    }

    [Fact]
    public async Task WithNfcSwitchedOffTheUserIsSentToTheNfcSettings()
    {
        int before = AppFixture.MessageCount;
        // NfcAdapter.Default is switched off before the pause and resume, so the resume finds NFC
        // disabled.
        NfcAdapter.Default.IsEnabled = false;
        try
        {
            // The user switched NFC off in another app and comes back.
            await AppFixture.OnMainAsync(() => app.Phone.Activity.PerformPause());
            await AppFixture.OnMainAsync(() => app.Phone.Activity.PerformResume());

            // The app opens the system NFC settings and shows the Disabled message.
            await AppFixture.WaitForAsync(() => app.Phone.Activity.StartedActivities.Any(i => i.Action == Android.Provider.Settings.ActionNfcSettings));
            Assert.Contains($"{AppFixture.Text("Disabled")}: {AppFixture.Text("NFC_Error_Disabled")}", AppFixture.MessagesSince(before));
        }
        finally
        {
            NfcAdapter.Default.IsEnabled = true;
        }
    }

    [Fact]
    public async Task APhoneWithoutNfcTellsTheUser()
    {
        var adapter = NfcAdapter.Default;
        // With no adapter the restarted app shows the not-supported error and starts no activity;
        // the finally block restores the adapter and restarts again.
        NfcAdapter.Default = null;
        int before = AppFixture.MessageCount;
        try
        {
            await app.RestartAsync();

            await AppFixture.WaitForAsync(() => AppFixture.MessagesSince(before).Contains($"{AppFixture.Text("Error")}: {AppFixture.Text("NFC_Error_NotSupported")}"));
            Assert.Empty(app.Phone.Activity.StartedActivities);
        }
        finally
        {
            NfcAdapter.Default = adapter;
            await app.RestartAsync();
        }
    }

    [Fact]
    public async Task TheRfidServiceBroadcastReachesTheApp()
    {
        var broadcast = new Android.Content.Intent("com.calrarex_locks.tsprogrammer.rfidEvent").PutExtra("cause", 7);

        await AppFixture.OnMainAsync(() => app.Phone.Activity.SendBroadcast(broadcast));

        // The broadcast's cause extra of 7 shows in the log, so the receiver got the intent.
        Assert.Contains("RfidServiceBroadcast onReceive 7", Log.GetLogHistory());
    }

    [Fact]
    public async Task ALockHeldToThePhoneReachesTheAppAndAnswersItsFrames()
    {
        var tag = new St25dvTag(new TaLock(Model.ProfileType.Fingerprint));
        var nfc = (NfcVService)ServiceResolver.GetService<INfcVService>();
        await AppFixture.OnMainAsync(() => nfc.Cancel());
        var held = tag.CreateTag();

        // The wait is started on the main thread before the tag is held, so the hold completes the
        // wait.
        var open = Host.Phone.MainThread.Invoke(() => nfc.OpenAsync());
        var holding = app.Phone.HoldAsync(held);
        await open;
        Assert.Same(held, nfc.DetectedTag);
        // Connecting to the detected tag lets the hold finish with true.
        await Host.Phone.MainThread.Invoke(() => nfc.ConnectAsync());
        Assert.True(await holding);

        byte[] answer = await nfc.TransmitAsync(0, 0xAD, [0x0D]);
        Assert.Equal([0x00, 0x00], answer);
        // The tag receives a leading 0x22, the command 0xAD, 0x02, the tag id and then the data
        // byte.
        Assert.Equal([0x22, 0xAD, 0x02, .. tag.Id, 0x0D], tag.ReceivedCommands.Last());
        await nfc.CloseAsync();
    }

    [Fact]
    public async Task ALockFoundBeforeTheWaitOrByIntentIsTakenAndADroppedWaitEnds()
    {
        var nfc = (NfcVService)ServiceResolver.GetService<INfcVService>();
        await AppFixture.OnMainAsync(() => nfc.Cancel());
        static Tag NewTag() => new St25dvTag(new TaLock(Model.ProfileType.Fingerprint)).CreateTag();

        // Held to the phone before the send waits for it.
        var held = NewTag();
        // A tag discovered before OpenAsync is called is taken at once, within five seconds.
        await AppFixture.OnMainAsync(() => NfcAdapter.Default.Discover(held));
        await Host.Phone.MainThread.Invoke(() => nfc.OpenAsync()).WaitAsync(TimeSpan.FromSeconds(5));
        Assert.Same(held, nfc.DetectedTag);

        // Before Android 13, a tag reaching the running activity by a new intent.
        var sdk = Android.OS.Build.VERSION.SdkInt;
        // Setting the SDK version below Android 13 makes the app take a tag from a new intent.
        Android.OS.Build.VERSION.SdkInt = Android.OS.BuildVersionCodes.S;
        try
        {
            var byIntent = NewTag();
            await AppFixture.OnMainAsync(() => app.Phone.Activity.PerformNewIntent(new Android.Content.Intent(NfcAdapter.ActionTagDiscovered).PutExtra(NfcAdapter.ExtraTag, byIntent)));
            Assert.Same(byIntent, nfc.DetectedTag);
        }
        finally
        {
            // The SDK version is restored even if the assertion failed.
            Android.OS.Build.VERSION.SdkInt = sdk;
        }
        await nfc.CloseAsync();

        // A wait whose tag is dropped ends with its error.
        var open = Host.Phone.MainThread.Invoke(() => nfc.OpenAsync());
        // The short delay lets the wait start before every tag is broken.
        await Task.Delay(300);
        await AppFixture.OnMainAsync(() => nfc.BreakAll());
        // A wait whose tag is dropped ends with an NfcException instead of hanging.
        await Assert.ThrowsAsync<NfcException>(() => open.WaitAsync(TimeSpan.FromSeconds(5)));
    }
}
