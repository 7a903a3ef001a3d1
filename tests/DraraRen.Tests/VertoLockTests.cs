/*
 * Exercises the NFC pages against VertoLock objects built in each test: a factory lock from the
 * default constructor or a commissioned one from ConfiguredLock, whose admin key is derived from
 * the profile password through VertoSessionContext.AdminKeyOf. Most tests first save a profile
 * with a fresh project id, leave the editor, pick that profile on the Execute page and let
 * SendAsync press a command button, present the tag and wait for the sender to pass through
 * Finished. Results are read from the lock afterwards: project id, admin key, operating mode, bolt
 * state, config counter and credential revision, or from messages logged after a recorded count.
 * Validation tests press a button with missing or mismatched input and check the validation text,
 * the toast and the state the page stays in.
 */
using DraraRen.Controls;
using DraraRen.Model;
using DraraRen.Pages;
using DraraRen.Services.Protocol;
using DraraRen.ViewModels;
using Lock;

namespace DraraRen.Tests;

/// <summary>
/// Tests in the same xUnit collection run one after another and share one AppFixture, so saved
/// profiles and the message log carry over between tests.
/// </summary>
[Collection("App")]
public class VertoLockTests(AppFixture app)
{
    /// <summary>
    /// Used both as the password typed into profiles and, through AdminKeyOf, as the source of the
    /// configured lock's admin key; the two must match for a send to be accepted.
    /// </summary>
    private const string Password = "secret1";

    /// <summary>A lock commissioned for the project with the password, in Assigned mode.</summary>
    private static VertoLock ConfiguredLock(string projectId, string password = Password) => new()
    {
        TransportKey = VertoSessionContext.CONFIGURED_TRANSPORT_KEY,
        AdminKey = VertoSessionContext.AdminKeyOf(password),
        ProjectId = projectId,
        OperatingMode = NfcOperatingModeType.Assigned,
        ConfigCounter = 1,
        CredentialRevision = 1,
    };

    /// <summary>
    /// Takes the first 8 of the 32 hex digits of a new GUID and upper-cases them, for example
    /// "3F2A9C1B", so each test's profile and lock get their own project id.
    /// </summary>
    private static string NewProjectId() => Guid.NewGuid().ToString("N")[..8].ToUpperInvariant();

    /// <summary>Creates and saves an NFC profile on the profile page, which stays open in its editor.</summary>
    private async Task<(ProfilesNfcPage, EditProfileView)> SavedProfileAsync(string name, string projectId, string password = Password, string repeat = Password)
    {
        var page = await app.OpenAsync<ProfilesNfcPage>("//start/nfc/profile");
        var editor = await AppFixture.CreateProfileAsync(page, name);
        await AppFixture.TypeAsync(editor, "PasswordEntry", password);
        await AppFixture.TypeAsync(editor, "RepeatPasswordEntry", repeat);
        // The project id is set through the entry's Text on the main thread instead of being
        // typed.
        await AppFixture.OnMainAsync(() => editor.FindByName<Id8EntryView>("ProjectIdEntry").Text = projectId);
        await AppFixture.PressAsync(page, "save_white_24dp");
        return (page, editor);
    }

    /// <summary>
    /// The binding context is read through dynamic, so one helper serves any NFC page whose context
    /// exposes this property; a context without it throws at run time.
    /// </summary>
    private static Task<VertoNfcSendConfigViewModel> SenderOf(Page page)
        => AppFixture.OnMainAsync(() => (VertoNfcSendConfigViewModel)((dynamic)page.BindingContext).VertoNfcSendConfigViewModel);

    /// <summary>Starts a send with the button, holds the lock when the page searches for it, and waits for the end.</summary>
    private async Task<VertoNfcSendConfigViewModel> SendAsync(Page page, string button, VertoLock vertoLock)
    {
        // The sender is fetched before the press so that the wait below can poll its state from
        // the start of the run.
        var sender = await SenderOf(page);
        await AppFixture.PressAsync(page, button);
        // The button is either Transmit or a command's text; in both cases the tag is held only
        // once the page searches for it.
        await AppFixture.WaitForAsync(() => sender.CurrentState == "SearchForTag");
        // Seen as it changes: after an error the next send starts as soon as the dialog is closed.
        bool finished = false;
        // With |= the flag stays set once Finished has been seen, even if the state has moved on
        // by the next poll. The handler is never removed.
        await AppFixture.OnMainAsync(() => sender.PropertyChanged += (s, e) => finished |= sender.CurrentState == "Finished");
        // HoldAsync reports whether the tag was presented; the test fails at once if not.
        Assert.True(await app.Phone.HoldAsync(vertoLock.Tag.CreateTag()));
        await AppFixture.WaitForAsync(() => finished, 60000);
        return sender;
    }

    /// <summary>Opens the Execute page with the profile chosen in the picker.</summary>
    private async Task<ExecuteNfcPage> ExecutePageAsync(string profileName)
    {
        var page = await app.OpenAsync<ExecuteNfcPage>("//start/nfc/execute");
        // Single throws unless the page shows exactly one Picker.
        var picker = await AppFixture.OnMainAsync(() => AppFixture.Shown<Picker>(page).Single());
        // The picker's items may still be null or loading; the comparison with true also covers
        // null, so the wait keeps polling until the named profile is listed.
        await AppFixture.WaitForAsync(() => picker.ItemsSource?.Cast<ProfileData>().Any(p => p.Name == profileName) == true);
        await AppFixture.OnMainAsync(() => picker.SelectedItem = picker.ItemsSource.Cast<ProfileData>().First(p => p.Name == profileName));
        return page;
    }

    private static Task CancelAsync(Page page) => AppFixture.PressAsync(page, AppFixture.Text("Cancel"));

    private async Task<(ExecuteNfcPage, VertoLock)> ConfiguredLockAndExecutePageAsync()
    {
        // A GUID in the name keeps this run's profile apart from profiles saved by earlier tests,
        // so the picker lookup by name finds only it.
        string name = "Lock " + Guid.NewGuid(), projectId = NewProjectId();
        var (profiles, _) = await SavedProfileAsync(name, projectId);
        // The undo icon leaves the editor before the Execute page is opened.
        await AppFixture.PressAsync(profiles, "undo_white_24dp");
        // The returned lock is commissioned with the same project id and password as the saved
        // profile, so commands from it are expected to be accepted.
        return (await ExecutePageAsync(name), ConfiguredLock(projectId));
    }

    [Fact]
    public async Task TheInstallationTestTogglesAFactoryLock()
    {
        var vertoLock = new VertoLock();
        var page = await app.OpenAsync<ProfilesNfcPage>("//start/nfc/profile");
        var viewModel = await AppFixture.OnMainAsync(() => (VertoProfilesBaseViewModel)page.BindingContext);
        // Tapping below needs at least one profile in the list.
        await AppFixture.WaitForAsync(() => viewModel.Profiles.Count > 0);
        var sender = await SenderOf(page);

        // Tapping the first profile starts a send that targets the factory lock.
        await AppFixture.OnMainAsync(() => viewModel.ItemTappedCommand.Execute(viewModel.Profiles[0]));
        await AppFixture.WaitForAsync(() => sender.CurrentState == "SearchForTag");
        await app.Phone.HoldAsync(vertoLock.Tag.CreateTag());
        await AppFixture.WaitForAsync(() => sender.CurrentState == "Finished", 60000);

        Assert.True(await AppFixture.OnMainAsync(() => sender.IsSuccess));
        Assert.Equal(BoltState.Open, vertoLock.BoltState);
        // The lock stays in its factory state after the test.
        Assert.True(vertoLock.FactoryState);
        await CancelAsync(page);
    }

    [Fact]
    public async Task SendASavedProfileToAFactoryLock()
    {
        var vertoLock = new VertoLock();
        string projectId = NewProjectId();
        var (page, editor) = await SavedProfileAsync("Gate " + Guid.NewGuid(), projectId);
        // Shared mode and the "off" option are checked on the already saved profile, and it is
        // saved again before the send.
        await AppFixture.CheckAsync(editor, AppFixture.Text("EditProfile_SharedMode"));
        await AppFixture.CheckAsync(editor, AppFixture.Text("EditProfile_off"));
        await AppFixture.PressAsync(page, "save_white_24dp");

        var sender = await SendAsync(page, AppFixture.Text("TransmitCmd"), vertoLock);

        Assert.True(await AppFixture.OnMainAsync(() => sender.IsSuccess));
        Assert.Equal(projectId, vertoLock.ProjectId);
        // After the send the lock holds the admin key derived from the profile password and the
        // profile's project id.
        Assert.Equal(VertoSessionContext.AdminKeyOf(Password), vertoLock.AdminKey);
        Assert.Equal(NfcOperatingModeType.Shared, vertoLock.OperatingMode);
        Assert.False(vertoLock.AcousticSignal);
        // A configured lock no longer reports its factory state.
        Assert.False(vertoLock.FactoryState);
        await CancelAsync(page);
    }

    [Fact]
    public async Task LearnModeIsTurnedOnAndShown()
    {
        var (page, vertoLock) = await ConfiguredLockAndExecutePageAsync();
        int before = AppFixture.MessageCount;

        await SendAsync(page, AppFixture.Text("Command_LearnMode"), vertoLock);

        Assert.True(vertoLock.LearnMode);
        // The config counter goes from the configured 1 to 2.
        Assert.Equal(2u, vertoLock.ConfigCounter);
        // The expected text is the command name, a colon, a blank line, ten spaces and the
        // on-for-30s text; the message only has to begin with the localized "Info", a colon and
        // this text.
        string info = AppFixture.Text("Command_LearnMode") + ":\n\n          " + AppFixture.Text("EditProfile_on_30s");
        await AppFixture.WaitForAsync(() => AppFixture.MessagesSince(before).Any(m => m.StartsWith($"{AppFixture.Text("Info")}: {info}")));
        await CancelAsync(page);
    }

    [Fact]
    public async Task TheOperatingModeIsChanged()
    {
        var (page, vertoLock) = await ConfiguredLockAndExecutePageAsync();

        await SendAsync(page, AppFixture.Text("EditProfile_UnlimitedSharedMode"), vertoLock);

        Assert.Equal(NfcOperatingModeType.SharedUnlimited, vertoLock.OperatingMode);
        // Changing the operating mode raises both the config counter and the credential revision,
        // each from 1 to 2.
        Assert.Equal((2u, 2u), (vertoLock.ConfigCounter, vertoLock.CredentialRevision));
        await CancelAsync(page);
    }

    [Fact]
    public async Task TheSoundIsSwitchedOff()
    {
        var (page, vertoLock) = await ConfiguredLockAndExecutePageAsync();

        await SendAsync(page, AppFixture.Text("Command_SoundOff"), vertoLock);

        Assert.False(vertoLock.AcousticSignal);
        Assert.Equal(NfcOperatingModeType.Assigned, vertoLock.OperatingMode);
        // Switching the sound off raises only the config counter; the operating mode and
        // credential revision keep their configured values.
        Assert.Equal((2u, 1u), (vertoLock.ConfigCounter, vertoLock.CredentialRevision));
        await CancelAsync(page);
    }

    [Fact]
    public async Task AnAdminCommandOpensTheLock()
    {
        var (page, vertoLock) = await ConfiguredLockAndExecutePageAsync();

        var sender = await SendAsync(page, AppFixture.Text("Command_Open"), vertoLock);

        Assert.True(await AppFixture.OnMainAsync(() => sender.IsSuccess));
        Assert.Equal(BoltState.Open, vertoLock.BoltState);
        await CancelAsync(page);
    }

    [Fact]
    public async Task StartingTheSendAgainDropsTheRunBeforeAndTheNextStartsOnTheMainThread()
    {
        var (page, vertoLock) = await ConfiguredLockAndExecutePageAsync();
        var sender = await SenderOf(page);
        await AppFixture.PressAsync(page, AppFixture.Text("Command_Open"));
        await AppFixture.WaitForAsync(() => sender.CurrentState == "SearchForTag");
        var offMain = new List<string>();
        // Property names raised off the main thread are collected here; the list is locked because
        // those handlers may run on other threads.
        await AppFixture.OnMainAsync(() => sender.PropertyChanged += (s, e) => { if (!Host.Phone.MainThread.IsMainThread) lock (offMain) offMain.Add(e.PropertyName); });
        int before = AppFixture.MessageCount;

        // In this profile the password goes in MasterCode and the lock's project id in UserCode.
        var profile = new ProfileData { ProfileType = ProfileType.Nfc, MasterCode = Password, UserCode = vertoLock.ProjectId };
        // A second start while the first run is still searching; the first run is expected to be
        // dropped without any message.
        await AppFixture.OnMainAsync(() => sender.StartSendCommand(profile, CommandType.Open));
        await Task.Delay(2000);
        // Two seconds with no new messages shows the dropped run did not report an error or a
        // cancel.
        Assert.Empty(AppFixture.MessagesSince(before));
        Assert.True(await app.Phone.HoldAsync(vertoLock.Tag.CreateTag()));
        await AppFixture.WaitForAsync(() => sender.IsSuccess, 30000);
        Assert.Equal(BoltState.Open, vertoLock.BoltState);
        // After success the page is back to searching, then Cancel ends the loop; the list below
        // must still be empty.
        await AppFixture.WaitForAsync(() => sender.CurrentState == "SearchForTag", 15000);
        await CancelAsync(page);
        lock (offMain)
            Assert.Empty(offMain);
    }

    [Fact]
    public async Task TheLockStatusIsShown()
    {
        var (page, vertoLock) = await ConfiguredLockAndExecutePageAsync();
        // The bolt is set open before the status command, so the report must show it open.
        vertoLock.BoltState = BoltState.Open;
        int before = AppFixture.MessageCount;

        await SendAsync(page, AppFixture.Text("Command_LockStatus"), vertoLock);

        // The status message begins with the localized "Info", a colon and "Verto (v1.0.0)"; the
        // checks below look for each field inside that one message.
        await AppFixture.WaitForAsync(() => AppFixture.MessagesSince(before).Any(m => m.StartsWith(AppFixture.Text("Info") + ": Verto (v1.0.0)")));
        string info = AppFixture.MessagesSince(before).First(m => m.StartsWith(AppFixture.Text("Info") + ": Verto"));
        Assert.Contains(AppFixture.Text("EditProfile_AssignedMode"), info);
        // The expected values 1 for the credential revision and config counter, and Assigned mode,
        // are the ones ConfiguredLock sets.
        Assert.Contains($"{AppFixture.Text("Direct_CredRev")}: 1", info);
        Assert.Contains($"{AppFixture.Text("Direct_BoltState")}: {AppFixture.Text("BoltState_Open")}", info);
        Assert.Contains($"{AppFixture.Text("EditProfile_ProjectId")}: {vertoLock.ProjectId}", info);
        Assert.Contains($"{AppFixture.Text("Direct_ConfigCounter")}: 1", info);
        await CancelAsync(page);
    }

    [Fact]
    public async Task ACommandWithoutAProfileShowsItsValidationText()
    {
        var page = await app.OpenAsync<ExecuteNfcPage>("//start/nfc/execute");
        await Task.Delay(1000);
        // Clearing the picker's selection leaves the command with no profile.
        await AppFixture.OnMainAsync(() => AppFixture.Shown<Picker>(page).Single().SelectedItem = null);
        int before = AppFixture.MessageCount;

        await AppFixture.PressAsync(page, AppFixture.Text("Command_Open"));

        // Pressing a command with no profile sets the profile validation text and shows it as a
        // toast.
        Assert.Equal(AppFixture.Text("Execute_ValidateProfile"), await AppFixture.OnMainAsync(() => ((VertoExecuteBaseViewModel)page.BindingContext).ProfileValidationText));
        Assert.Contains("Toast: " + AppFixture.Text("Execute_ValidateProfile"), AppFixture.MessagesSince(before));
    }

    [Fact]
    public async Task TheExecutePagePreselectsTheLastUsedProfile()
    {
        var (page, vertoLock) = await ConfiguredLockAndExecutePageAsync();
        // The profile chosen by the helper is remembered before the send.
        var chosen = await AppFixture.OnMainAsync(() => ((VertoExecuteBaseViewModel)page.BindingContext).SelectedProfile);
        await SendAsync(page, AppFixture.Text("Command_Open"), vertoLock);
        await CancelAsync(page);

        // Going to another route and back to Execute must bring the same profile back into
        // SelectedProfile, compared by Id.
        await app.OpenAsync<AboutPage>("//about");
        await app.OpenAsync<ExecuteNfcPage>("//start/nfc/execute");

        await AppFixture.WaitForAsync(() => ((VertoExecuteBaseViewModel)page.BindingContext).SelectedProfile?.Id == chosen.Id);
    }

    [Fact]
    public async Task ManualConfigurationChangesAConfiguredLock()
    {
        string projectId = NewProjectId();
        // The lock is commissioned with the same project id and the default password that are
        // entered below.
        var vertoLock = ConfiguredLock(projectId);
        var page = await app.OpenAsync<ManualConfigNfcPage>("//start/nfc/manualconfig");
        var editor = await AppFixture.OnMainAsync(() => AppFixture.Shown<EditProfileView>(page).Single());
        await AppFixture.TypeAsync(editor, "PasswordEntry", Password);
        await AppFixture.TypeAsync(editor, "RepeatPasswordEntry", Password);
        await AppFixture.OnMainAsync(() => editor.FindByName<Id8EntryView>("ProjectIdEntry").Text = projectId);
        await AppFixture.CheckAsync(editor, AppFixture.Text("EditProfile_SharedMode"));

        var sender = await SendAsync(page, AppFixture.Text("TransmitCmd"), vertoLock);

        Assert.True(await AppFixture.OnMainAsync(() => sender.IsSuccess));
        Assert.Equal(NfcOperatingModeType.Shared, vertoLock.OperatingMode);
        // The sound was not switched off here, so the lock keeps its acoustic signal on.
        Assert.True(vertoLock.AcousticSignal);
        await CancelAsync(page);
    }

    [Fact]
    public async Task ManualConfigurationRefusesPasswordsThatDiffer()
    {
        var page = await app.OpenAsync<ManualConfigNfcPage>("//start/nfc/manualconfig");
        var editor = await AppFixture.OnMainAsync(() => AppFixture.Shown<EditProfileView>(page).Single());
        await AppFixture.TypeAsync(editor, "PasswordEntry", "abcdef");
        // The two passwords differ only in their last character; that is enough to refuse the
        // send.
        await AppFixture.TypeAsync(editor, "RepeatPasswordEntry", "abcdeg");
        int before = AppFixture.MessageCount;

        await AppFixture.PressAsync(page, AppFixture.Text("TransmitCmd"));

        Assert.Contains("Toast: " + AppFixture.Text("EditProfile_PasswordsDontMatch"), AppFixture.MessagesSince(before));
        // The page stays in CreateProfile, so no search for a tag starts.
        Assert.Equal("CreateProfile", await AppFixture.OnMainAsync(() => ((VertoManualConfigBaseViewModel)page.BindingContext).CurrentState));
    }

    [Fact]
    public async Task ALockOfAnotherProjectEndsInWrongProject()
    {
        var (page, _) = await ConfiguredLockAndExecutePageAsync();
        // The lock belongs to the project "OTHERPRJ", not to the project of the profile picked on
        // the page.
        var foreign = ConfiguredLock("OTHERPRJ");
        int before = AppFixture.MessageCount;

        await SendAsync(page, AppFixture.Text("Command_Open"), foreign);

        // The error quotes the lock's project id, in a message that is not taken from the
        // localized texts.
        await AppFixture.WaitForAsync(() => AppFixture.MessagesSince(before).Contains($"{AppFixture.Text("Error")}: Wrong Project: 'OTHERPRJ'"), 60000);
        // The refused command leaves the bolt closed.
        Assert.Equal(BoltState.Closed, foreign.BoltState);
        await CancelAsync(page);
    }

    [Fact]
    public async Task AWrongPasswordEndsInWrongProjectPassword()
    {
        var (page, vertoLock) = await ConfiguredLockAndExecutePageAsync();
        // The lock's admin key now comes from a different password, while the profile still
        // carries the default one.
        vertoLock.AdminKey = VertoSessionContext.AdminKeyOf("another");
        int before = AppFixture.MessageCount;

        await SendAsync(page, AppFixture.Text("Command_Open"), vertoLock);

        await AppFixture.WaitForAsync(() => AppFixture.MessagesSince(before).Contains($"{AppFixture.Text("Error")}: {AppFixture.Text("Error_WrongProjectPassword")}"));
        // The command is refused and the bolt stays closed.
        Assert.Equal(BoltState.Closed, vertoLock.BoltState);
        await CancelAsync(page);
    }
}
