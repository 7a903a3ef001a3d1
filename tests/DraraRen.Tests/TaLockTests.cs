/*
 * Drives the app's pincode and fingerprint pages end to end against TaLock objects built in each
 * test, whose tag is presented to the phone through the shared app fixture. Each test opens a page
 * by its route and fills the editor or checks a command. SendAsync then presses Transmit, waits
 * for the sender view model to reach SearchForTag, holds the tag and waits until the state has
 * passed through Finished. Assertions read back what the lock stored and the request bytes it
 * recorded, or the messages the fixture logged after a count taken beforehand. Most tests end with
 * Cancel so the page leaves its send loop before the next test reuses the same app.
 */
using DraraRen.Controls;
using DraraRen.Model;
using DraraRen.Pages;
using DraraRen.ViewModels;
using Lock;

namespace DraraRen.Tests;

/// <summary>
/// Tests in the same xUnit collection run one after another and share the one AppFixture instance
/// passed to the primary constructor, so pages, profiles and the message log carry over between
/// tests.
/// </summary>
[Collection("App")]
public class TaLockTests(AppFixture app)
{
    /// <summary>
    /// The binding context is read through dynamic, so one helper serves every page whose context
    /// exposes a property of this name; a context without it throws at run time. The read runs on
    /// the main thread.
    /// </summary>
    private static Task<NfcSendConfigViewModel> SenderOf(Page page)
        => AppFixture.OnMainAsync(() => (NfcSendConfigViewModel)((dynamic)page.BindingContext).NfcSendConfigViewModel);

    /// <summary>Presses Transmit, holds the lock when the page searches for it, and waits for the end.</summary>
    private async Task<NfcSendConfigViewModel> SendAsync(Page page, St25dvTag tag)
    {
        // The sender is fetched before the press so that the wait below can poll its state from
        // the very start of the run.
        var sender = await SenderOf(page);
        await AppFixture.PressAsync(page, AppFixture.Text("TransmitCmd"));
        // The tag must only be held once the page is searching; held earlier, nothing would be
        // reading it.
        await AppFixture.WaitForAsync(() => sender.CurrentState == "SearchForTag");
        // Seen as it changes: after an error the next send starts as soon as the dialog is closed.
        bool finished = false;
        // With |= the flag stays set once Finished has been seen, even if the state has already
        // moved on when WaitForAsync next polls. The handler is never removed and stays on the
        // sender for as long as the page keeps it.
        await AppFixture.OnMainAsync(() => sender.PropertyChanged += (s, e) => finished |= sender.CurrentState == "Finished");
        // HoldAsync reports whether the tag was presented; the test fails at once if it was not.
        Assert.True(await app.Phone.HoldAsync(tag.CreateTag()));
        await AppFixture.WaitForAsync(() => finished, 60000);
        return sender;
    }

    /// <summary>
    /// The button is found by its localized text, so this works on any page whose cancel button
    /// shows that text.
    /// </summary>
    private static Task CancelAsync(Page page) => AppFixture.PressAsync(page, AppFixture.Text("Cancel"));

    /// <summary>
    /// Saves a pincode profile whose current master code is masterCode, and whose new master,
    /// emergency and fix codes are always 24680, 13579 and 1234. The page stays open on the saved
    /// profile, ready for Transmit.
    /// </summary>
    private async Task<ProfilesPincodePage> SavedPincodeProfileAsync(string name, string masterCode)
    {
        var page = await app.OpenAsync<ProfilesPincodePage>("//start/pincode/profile");
        var editor = await AppFixture.CreateProfileAsync(page, name);
        await AppFixture.TypeAsync(editor, "MasterCodeEntry", masterCode);
        await AppFixture.TypeAsync(editor, "NewMasterCodeEntry", "24680");
        await AppFixture.TypeAsync(editor, "EmergencyCodeEntry", "13579");
        await AppFixture.TypeAsync(editor, "FixCodeEntry", "1234");
        // The save button is found by its icon name, not by text.
        await AppFixture.PressAsync(page, "save_white_24dp");
        return page;
    }

    [Fact]
    public async Task SendASavedPincodeProfileToTheLock()
    {
        var taLock = new TaLock(ProfileType.Pincode);
        // With the factory code as the current master code, the lock is expected to accept the
        // profile.
        var page = await SavedPincodeProfileAsync("Front door", TaLock.FactoryMasterCode);

        var sender = await SendAsync(page, taLock.Tag);

        Assert.True(await AppFixture.OnMainAsync(() => sender.IsSuccess));
        // The lock's user code ends up as the value typed into FixCodeEntry.
        Assert.Equal(("24680", "13579", "1234"), (taLock.MasterCode, taLock.EmergencyCode, taLock.UserCode));
        // The lock records each request byte it receives, in order; this send of a saved profile
        // records three.
        Assert.Equal([0x05, 0x01, 0x02], taLock.Requests);
        await CancelAsync(page);
    }

    [Fact]
    public async Task AWrongMasterCodeEndsInTheLocksError()
    {
        var taLock = new TaLock(ProfileType.Pincode);
        // The current master code given here is expected to be refused by the lock, so the send
        // ends in an error.
        var page = await SavedPincodeProfileAsync("Back door", "11111");
        // Only messages logged after this count are searched, so messages from earlier tests are
        // not matched.
        int before = AppFixture.MessageCount;

        var sender = await SendAsync(page, taLock.Tag);

        // The step text and the wrong-code text are joined with no separator, and the message
        // shows them after the localized "Error" and a colon.
        string error = AppFixture.Text("SendConfig_Error_Step3") + AppFixture.Text("Error_WrongMastercode");
        await AppFixture.WaitForAsync(() => AppFixture.MessagesSince(before).Contains($"{AppFixture.Text("Error")}: {error}"));
        // The refused send leaves the lock's master code at its factory value.
        Assert.Equal(TaLock.FactoryMasterCode, taLock.MasterCode);
        await CancelAsync(page);
    }

    [Fact]
    public async Task SendAFingerprintProfileWithoutEncryption()
    {
        var taLock = new TaLock(ProfileType.Fingerprint);
        var page = await app.OpenAsync<ProfilesFingerprintPage>("//start/fingerprint/profile");
        var editor = await AppFixture.CreateProfileAsync(page, "Office");
        // The operating mode is set on the view model directly, on the main thread, rather than
        // through a control.
        await AppFixture.OnMainAsync(() => ((ProfileViewModel)editor.BindingContext).FingerprintOperatingMode = FingerprintOperatingModeType.Shared);
        await AppFixture.CheckAsync(editor, AppFixture.Text("EditProfile_off"));
        await AppFixture.PressAsync(page, "save_white_24dp");

        var sender = await SendAsync(page, taLock.Tag);

        Assert.True(await AppFixture.OnMainAsync(() => sender.IsSuccess));
        Assert.True(taLock.SharedMode);
        Assert.False(taLock.AcousticSignal);
        // This send records a single request.
        Assert.Equal([0x02], taLock.Requests);
        await CancelAsync(page);
    }

    [Fact]
    public async Task ManualConfigurationWritesOnlyWhatChanged()
    {
        // AutoClosing starts at 30 and is expected to be unchanged by the send.
        var taLock = new TaLock(ProfileType.Pincode) { AutoClosing = 30 };
        var page = await app.OpenAsync<ManualConfigPincodePage>("//start/pincode/manualconfig");
        // Single throws unless exactly one EditProfileView is shown on the page.
        var editor = await AppFixture.OnMainAsync(() => AppFixture.Shown<EditProfileView>(page).Single());
        await AppFixture.TypeAsync(editor, "MasterCodeEntry", TaLock.FactoryMasterCode);
        await AppFixture.CheckAsync(editor, AppFixture.Text("EditProfile_off"));

        await SendAsync(page, taLock.Tag);
        Assert.False(taLock.AcousticSignal);
        Assert.Equal(30, taLock.AutoClosing);
        // The first manual send records four requests.
        Assert.Equal([0x05, 0x01, 0x08, 0x02], taLock.Requests);

        await CancelAsync(page);
        // The record is emptied so the second send is checked on its own.
        taLock.Requests.Clear();
        await SendAsync(page, taLock.Tag);
        // Sending the same settings again records the first three requests but not 0x02.
        Assert.Equal([0x05, 0x01, 0x08], taLock.Requests);
        await CancelAsync(page);
    }

    [Fact]
    public async Task ManualConfigurationRefusesAMasterCodeOfLetters()
    {
        var page = await app.OpenAsync<ManualConfigPincodePage>("//start/pincode/manualconfig");
        var editor = await AppFixture.OnMainAsync(() => AppFixture.Shown<EditProfileView>(page).Single());
        // A master code of letters must be refused before any send starts.
        await AppFixture.TypeAsync(editor, "MasterCodeEntry", "ab");
        int before = AppFixture.MessageCount;

        await AppFixture.PressAsync(page, AppFixture.Text("TransmitCmd"));

        Assert.Equal(AppFixture.Text("EditProfile_ValidateCode"), await AppFixture.OnMainAsync(() => ((ProfileViewModel)editor.BindingContext).MasterCodeValidationText));
        Assert.Contains("Toast: " + AppFixture.Text("EditProfile_ValidateCode"), AppFixture.MessagesSince(before));
        // The page stays in CreateProfile, so the send never reaches its search for a tag.
        Assert.Equal("CreateProfile", await AppFixture.OnMainAsync(() => ((dynamic)page.BindingContext).CurrentState));
    }

    [Fact]
    public async Task ManualConfigurationOfAFingerprintLock()
    {
        var taLock = new TaLock(ProfileType.Fingerprint);
        var page = await app.OpenAsync<ManualConfigFingerprintPage>("//start/fingerprint/manualconfig");
        var editor = await AppFixture.OnMainAsync(() => AppFixture.Shown<EditProfileView>(page).Single());
        await AppFixture.CheckAsync(editor, AppFixture.Text("EditProfile_SharedMode"));

        await SendAsync(page, taLock.Tag);

        Assert.True(taLock.SharedMode);
        Assert.Equal([0x08, 0x02], taLock.Requests);
        await CancelAsync(page);
    }

    [Fact]
    public async Task ExecuteResetWithTheMasterCode()
    {
        // The lock starts with master code 5555 and three users; the same code is written straight
        // into the MasterCodeEntryView's Text.
        var taLock = new TaLock(ProfileType.Pincode) { MasterCode = "5555", Users = 3 };
        var page = await app.OpenAsync<ExecutePincodePage>("//start/pincode/execute");
        await AppFixture.CheckAsync(page, AppFixture.Text("Command_Reset"));
        await AppFixture.OnMainAsync(() => AppFixture.Shown<MasterCodeEntryView>(page).Single().Text = "5555");

        var sender = await SendAsync(page, taLock.Tag);

        Assert.True(await AppFixture.OnMainAsync(() => sender.IsSuccess));
        // The reset leaves no users and puts the master code back to its factory value.
        Assert.Equal(0, taLock.Users);
        Assert.Equal(TaLock.FactoryMasterCode, taLock.MasterCode);
        await CancelAsync(page);
    }

    [Fact]
    public async Task ExecuteWithoutACommandShowsItsValidationText()
    {
        var page = await app.OpenAsync<ExecuteFingerprintPage>("//start/fingerprint/execute");
        int before = AppFixture.MessageCount;

        await AppFixture.PressAsync(page, AppFixture.Text("TransmitCmd"));

        // With no command checked, Transmit only sets the command validation text and shows it as
        // a toast.
        Assert.Equal(AppFixture.Text("Direct_CommandValid"), await AppFixture.OnMainAsync(() => ((ExecuteBaseViewModel)page.BindingContext).CommandValidationText));
        Assert.Contains("Toast: " + AppFixture.Text("Direct_CommandValid"), AppFixture.MessagesSince(before));
    }

    [Fact]
    public async Task ExecuteAFingerprintCommand()
    {
        // Two admins before, one after the delete.
        var taLock = new TaLock(ProfileType.Fingerprint) { Admins = 2 };
        var page = await app.OpenAsync<ExecuteFingerprintPage>("//start/fingerprint/execute");
        await AppFixture.CheckAsync(page, AppFixture.Text("Command_DeleteAdmin"));

        var sender = await SendAsync(page, taLock.Tag);

        Assert.True(await AppFixture.OnMainAsync(() => sender.IsSuccess));
        Assert.Equal(1, taLock.Admins);
        await CancelAsync(page);
    }

    [Fact]
    public async Task TheSendWaitsForALockAndStartsAgainForTheNextUntilCancel()
    {
        var first = new TaLock(ProfileType.Fingerprint) { Users = 5 };
        var second = new TaLock(ProfileType.Fingerprint) { Users = 5 };
        var page = await app.OpenAsync<ExecuteFingerprintPage>("//start/fingerprint/execute");
        await AppFixture.CheckAsync(page, AppFixture.Text("Command_DeleteAllUsers"));
        var sender = await SenderOf(page);
        // Property names raised off the main thread are collected here; the list is locked because
        // those handlers may run on other threads.
        var offMain = new List<string>();
        await AppFixture.OnMainAsync(() => sender.PropertyChanged += (s, e) => { if (!Host.Phone.MainThread.IsMainThread) lock (offMain) offMain.Add(e.PropertyName); });

        await AppFixture.PressAsync(page, AppFixture.Text("TransmitCmd"));
        // After the pause the page is expected to still be in SearchForTag: the send waits for a
        // lock and does not time out this soon.
        await Task.Delay(1500);
        Assert.Equal("SearchForTag", await AppFixture.OnMainAsync(() => sender.CurrentState));
        await app.Phone.HoldAsync(first.Tag.CreateTag());
        await AppFixture.WaitForAsync(() => sender.IsSuccess, 30000);
        Assert.Equal(0, first.Users);

        // After the first success the page goes back to searching, so a second lock can be held
        // without pressing Transmit again.
        await AppFixture.WaitForAsync(() => sender.CurrentState == "SearchForTag", 15000);
        await app.Phone.HoldAsync(second.Tag.CreateTag());
        await AppFixture.WaitForAsync(() => sender.IsSuccess, 30000);
        Assert.Equal(0, second.Users);

        await AppFixture.WaitForAsync(() => sender.CurrentState == "SearchForTag", 15000);
        await CancelAsync(page);
        // Cancel ends the loop: the page returns to SelectCommand and the sender reports it was
        // canceled.
        Assert.Equal("SelectCommand", await AppFixture.OnMainAsync(() => ((ExecuteBaseViewModel)page.BindingContext).CurrentState));
        Assert.True(await AppFixture.OnMainAsync(() => sender.IsCanceled));
        // An empty list means every property change during both runs and the cancel was raised on
        // the main thread.
        lock (offMain)
            Assert.Empty(offMain);
    }

    [Fact]
    public async Task StartingTheSendAgainDropsTheRunBefore()
    {
        var taLock = new TaLock(ProfileType.Fingerprint);
        var page = await app.OpenAsync<ExecuteFingerprintPage>("//start/fingerprint/execute");
        await AppFixture.CheckAsync(page, AppFixture.Text("Command_AddUser"));
        var sender = await SenderOf(page);
        await AppFixture.PressAsync(page, AppFixture.Text("TransmitCmd"));
        await AppFixture.WaitForAsync(() => sender.CurrentState == "SearchForTag");
        int before = AppFixture.MessageCount;

        // A second start while the first run is still searching; the first run is expected to be
        // dropped without any message.
        await AppFixture.OnMainAsync(() => sender.StartSendCommand(new ProfileData { ProfileType = ProfileType.Fingerprint }, CommandType.AddUser));
        await Task.Delay(2000);

        Assert.Empty(AppFixture.MessagesSince(before));
        Assert.Equal("SearchForTag", await AppFixture.OnMainAsync(() => sender.CurrentState));
        Assert.True(await app.Phone.HoldAsync(taLock.Tag.CreateTag()));
        await AppFixture.WaitForAsync(() => sender.IsSuccess, 30000);
        // One user added, not two: only one of the two starts acted on the tag.
        Assert.Equal(1, taLock.Users);
        await CancelAsync(page);
    }

    [Fact]
    public async Task InDeveloperModeASuccessShowsTheTries()
    {
        // Developer mode is switched on for the app before the page opens.
        await app.DevModeOnAsync();
        var taLock = new TaLock(ProfileType.Fingerprint);
        var page = await app.OpenAsync<ExecuteFingerprintPage>("//start/fingerprint/execute");
        await AppFixture.CheckAsync(page, AppFixture.Text("Command_AddUser"));
        int before = AppFixture.MessageCount;

        await SendAsync(page, taLock.Tag);

        // A successful send in developer mode logs a message that includes ": Try: 1" for a
        // first-try success.
        await AppFixture.WaitForAsync(() => AppFixture.MessagesSince(before).Contains(": Try: 1"));
        await CancelAsync(page);
    }
}
