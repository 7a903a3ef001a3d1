/*
 * Drives the profile lists of the pincode, fingerprint and NFC tabs in the running app: creating,
 * validating, saving, renaming, deleting and reopening profiles, and checking that state changes
 * and list refreshes happen where they should. The helpers reach the page's view model through its
 * BindingContext, mostly by dynamic access so that one helper serves every tab's view model type.
 * Reads of app state go through AppFixture.OnMainAsync. Most tests leave an open editor by the
 * undo button so the next test starts from the list. Names come from NewName, so profiles kept
 * from earlier tests do not collide with the name checks.
 */
using DraraRen.Base;
using DraraRen.Controls;
using DraraRen.Pages;
using DraraRen.ViewModels;

namespace DraraRen.Tests;

/// <summary>
/// Profiles of the three tabs. A row's tap, long press and delete button run the commands the row
/// binds on its list (ICollectionViewItemTapped), with the row's profile.
/// </summary>
[Collection("App")]
public class ProfileTests(AppFixture app)
{
    /// <summary>
    /// Eight hex characters of a new GUID, e.g. "Profile 3f2a9c1e", keep each test's profile names
    /// apart from names saved by other tests, since saved profiles outlive restarts.
    /// </summary>
    private static string NewName() => "Profile " + Guid.NewGuid().ToString("N")[..8];

    /// <summary>Saves the profile in the editor and goes back to the list, where it then shows.</summary>
    private static async Task SaveAndCloseAsync(Page page, string name)
    {
        await AppFixture.PressAsync(page, "save_white_24dp");
        await AppFixture.PressAsync(page, "undo_white_24dp");
        // It polls instead of asserting once, so a list that is refilled after the undo press
        // returns still counts; dynamic lets it read any tab's Profiles list.
        await AppFixture.WaitForAsync(() => ((System.Collections.IEnumerable)((dynamic)page.BindingContext).Profiles).Cast<dynamic>().Any(p => p.ProfileName == name));
    }

    /// <summary>
    /// Each code field gets a value of its own, enough for a pincode profile to be saved; a test
    /// can pass a bad masterCode, as the mistakes test does with "12".
    /// </summary>
    private static async Task<EditProfileView> CreatePincodeAsync(Page page, string name, string masterCode = "9080705555")
    {
        var editor = await AppFixture.CreateProfileAsync(page, name);
        await AppFixture.TypeAsync(editor, "MasterCodeEntry", masterCode);
        await AppFixture.TypeAsync(editor, "NewMasterCodeEntry", "24680");
        await AppFixture.TypeAsync(editor, "EmergencyCodeEntry", "13579");
        await AppFixture.TypeAsync(editor, "FixCodeEntry", "1234");
        return editor;
    }

    private static Task<List<string>> NamesAsync(Page page) => AppFixture.OnMainAsync(() =>
        ((System.Collections.IEnumerable)((dynamic)page.BindingContext).Profiles).Cast<dynamic>().Select(p => (string)p.ProfileName).ToList());

    /// <summary>
    /// Returns the list item itself, because the row commands take the row's profile object as
    /// their parameter.
    /// </summary>
    private static Task<object> RowAsync(Page page, string name) => AppFixture.OnMainAsync(() =>
        ((System.Collections.IEnumerable)((dynamic)page.BindingContext).Profiles).Cast<object>().First(p => ((dynamic)p).ProfileName == name));

    /// <summary>
    /// Executes the chosen command of the page's view model with the row on the main thread, as the
    /// row's tap, long press or delete button would.
    /// </summary>
    private static Task RunAsync(Page page, Func<ICollectionViewItemTapped, System.Windows.Input.ICommand> command, object row)
        => AppFixture.OnMainAsync(() => command((ICollectionViewItemTapped)page.BindingContext).Execute(row));

    /// <summary>
    /// The states seen in these tests are "CreateProfile" while the editor is open and
    /// "ProfileList" once it is left.
    /// </summary>
    private static Task<string> StateAsync(Page page) => AppFixture.OnMainAsync(() => (string)((dynamic)page.BindingContext).CurrentState);

    [Fact]
    public async Task APincodeProfileIsSavedAndKeptAfterARestart()
    {
        string name = NewName();
        var page = await app.OpenAsync<ProfilesPincodePage>("//start/pincode/profile");
        await CreatePincodeAsync(page, name);
        var viewModel = await AppFixture.OnMainAsync(() => (ProfilesBaseViewModel)page.BindingContext);
        // A new profile with valid fields makes CanSave true before anything is saved.
        Assert.True(await AppFixture.OnMainAsync(() => viewModel.CanSave));

        await AppFixture.PressAsync(page, "save_white_24dp");
        // CanSave turning false marks the end of the save before the editor is left by undo.
        await AppFixture.WaitForAsync(() => !viewModel.CanSave);
        await AppFixture.PressAsync(page, "undo_white_24dp");
        await AppFixture.WaitForAsync(() => viewModel.Profiles.Any(p => p.ProfileName == name));

        // After a restart a new page instance is opened, so finding the name again shows the
        // profile was stored, not just held in memory.
        await app.RestartAsync();
        page = await app.OpenAsync<ProfilesPincodePage>("//start/pincode/profile");
        await AppFixture.WaitForAsync(() => ((ProfilesBaseViewModel)page.BindingContext).Profiles.Any(p => p.ProfileName == name));
    }

    [Fact]
    public async Task MistakesInAPincodeProfileShowTheirTextsAndSaveNothing()
    {
        var page = await app.OpenAsync<ProfilesPincodePage>("//start/pincode/profile");
        // A name of blanks and a two-digit master code give two errors at once.
        var editor = await CreatePincodeAsync(page, "  ", masterCode: "12");
        var profile = await AppFixture.OnMainAsync(() => (ProfileViewModel)editor.BindingContext);
        // The count taken before the save lets MessagesSince see only the messages this save
        // produced.
        int before = AppFixture.MessageCount;

        await AppFixture.PressAsync(page, "save_white_24dp");

        Assert.Equal(AppFixture.Text("EditProfile_ValidateProfileNameLength"), await AppFixture.OnMainAsync(() => profile.ProfilNameValidationText));
        Assert.Equal(AppFixture.Text("EditProfile_ValidateCode"), await AppFixture.OnMainAsync(() => profile.MasterCodeValidationText));
        // Both validation texts appear in one toast, joined by a blank line, in the order name
        // first, then code.
        Assert.Contains($"Toast: {AppFixture.Text("EditProfile_ValidateProfileNameLength")}\n\n{AppFixture.Text("EditProfile_ValidateCode")}", AppFixture.MessagesSince(before));
        // CanSave stays true, so the editor is still open with nothing saved.
        Assert.True(await AppFixture.OnMainAsync(() => ((ProfilesBaseViewModel)page.BindingContext).CanSave));
        await AppFixture.PressAsync(page, "undo_white_24dp");
    }

    [Fact]
    public async Task ASavedProfileIsOpenedChangedAndSavedAfterConfirmation()
    {
        string name = NewName(), other = NewName();
        var page = await app.OpenAsync<ProfilesPincodePage>("//start/pincode/profile");
        foreach (var n in new[] { name, other })
        {
            await CreatePincodeAsync(page, n);
            await SaveAndCloseAsync(page, n);
        }

        // Tapping a saved row opens that profile in the single editor view found below.
        await RunAsync(page, c => c.ItemTappedCommand, await RowAsync(page, name));
        var editor = await AppFixture.OnMainAsync(() => AppFixture.Shown<EditProfileView>(page).Single());
        await AppFixture.TypeAsync(editor, "ProfileNameEntry", other);
        await AppFixture.PressAsync(page, "save_white_24dp");
        // Renaming to the second profile's name is refused as a duplicate.
        Assert.Equal(AppFixture.Text("EditProfile_ValidateProfileNameExists"), await AppFixture.OnMainAsync(() => ((ProfileViewModel)editor.BindingContext).ProfilNameValidationText));

        await AppFixture.TypeAsync(editor, "ProfileNameEntry", name + " new");
        int before = AppFixture.MessageCount;
        await AppFixture.PressAsync(page, "save_white_24dp");

        await AppFixture.WaitForAsync(() => !((ProfilesBaseViewModel)page.BindingContext).CanSave);
        // With a unique name the save asks for confirmation; the alert's title and formatted
        // question are logged as one message, and the accepted answer lets the save go through.
        Assert.Contains($"{AppFixture.Text("Menu_EditProfile")}: {string.Format(AppFixture.Text("EditProfile_AskForOne"), name + " new")}", AppFixture.MessagesSince(before));
        await AppFixture.PressAsync(page, "undo_white_24dp");
        Assert.Contains(name + " new", await NamesAsync(page));
        // The list holds exact names, so the old name is absent even though "name new" starts with
        // it.
        Assert.DoesNotContain(name, await NamesAsync(page));
    }

    [Fact]
    public async Task ALongPressedProfileIsDeletedAfterConfirmation()
    {
        string name = NewName();
        var page = await app.OpenAsync<ProfilesPincodePage>("//start/pincode/profile");
        await CreatePincodeAsync(page, name);
        await SaveAndCloseAsync(page, name);
        var row = (ProfileViewModel)await RowAsync(page, name);

        // A long press marks the row as selected before the delete button acts on it.
        await RunAsync(page, c => c.ItemLongTappedCommand, row);
        Assert.True(await AppFixture.OnMainAsync(() => row.IsSelected));
        // AlertAnswer decides the answer of the confirmation alert; false declines the deletion.
        Microsoft.Maui.StandIn.MauiPlatform.AlertAnswer = (title, message) => false;
        try
        {
            await RunAsync(page, c => c.DeleteProfileCommand, row);
            // A declined deletion clears the selection and keeps the profile.
            await AppFixture.WaitForAsync(() => !row.IsSelected);
            Assert.Contains(name, await NamesAsync(page));
        }
        finally
        {
            // Set back to true even if an assertion failed, so later confirmations, including the
            // one below, are accepted.
            Microsoft.Maui.StandIn.MauiPlatform.AlertAnswer = (title, message) => true;
        }

        // The row is long-pressed again because the declined delete cleared its selection.
        await RunAsync(page, c => c.ItemLongTappedCommand, row);
        await RunAsync(page, c => c.DeleteProfileCommand, row);
        await AppFixture.WaitForAsync(() => !((ProfilesBaseViewModel)page.BindingContext).Profiles.Any(p => p.ProfileName == name));
    }

    [Fact]
    public async Task AFingerprintProfileNeedsOnlyAUniqueName()
    {
        string name = NewName();
        var page = await app.OpenAsync<ProfilesFingerprintPage>("//start/fingerprint/profile");
        // A fingerprint profile is saved with nothing but its name.
        await AppFixture.CreateProfileAsync(page, name);
        await SaveAndCloseAsync(page, name);

        var editor = await AppFixture.CreateProfileAsync(page, name);
        await AppFixture.PressAsync(page, "save_white_24dp");

        Assert.Equal(AppFixture.Text("EditProfile_ValidateProfileNameExists"), await AppFixture.OnMainAsync(() => ((ProfileViewModel)editor.BindingContext).ProfilNameValidationText));
        await AppFixture.PressAsync(page, "undo_white_24dp");
        // Exactly one entry with the name remains, so the duplicate was not added.
        Assert.Single(await NamesAsync(page), n => n == name);
    }

    [Fact]
    public async Task AnNfcProfileNeedsMatchingPasswordsAndOpensReadOnly()
    {
        string name = NewName();
        var page = await app.OpenAsync<ProfilesNfcPage>("//start/nfc/profile");
        var editor = await AppFixture.CreateProfileAsync(page, name);
        await AppFixture.TypeAsync(editor, "PasswordEntry", "secret1");
        await AppFixture.TypeAsync(editor, "RepeatPasswordEntry", "secret2");
        var profile = await AppFixture.OnMainAsync(() => (VertoProfileViewModel)editor.BindingContext);
        // The mismatch text shows as soon as the repeat field is typed, before any save.
        Assert.Equal(AppFixture.Text("EditProfile_PasswordsDontMatch"), await AppFixture.OnMainAsync(() => profile.NewMasterCodeValidationText));
        await AppFixture.PressAsync(page, "save_white_24dp");
        // Saving with mismatched passwords adds nothing to the list.
        Assert.DoesNotContain(name, await NamesAsync(page));

        await AppFixture.TypeAsync(editor, "RepeatPasswordEntry", "secret1");
        await SaveAndCloseAsync(page, name);
        string projectId = await AppFixture.OnMainAsync(() => profile.ProjectId);
        // A saved NFC profile carries an eight-character project id, the length IsValidId8
        // accepts.
        Assert.Equal(8, projectId.Length);
        var next = await AppFixture.CreateProfileAsync(page, NewName());
        // A new NFC profile starts with the project id of the saved one.
        await AppFixture.WaitForAsync(() => ((VertoProfileViewModel)next.BindingContext).ProjectId == projectId);
        await AppFixture.PressAsync(page, "undo_white_24dp");

        await RunAsync(page, c => c.ItemTappedCommand, await RowAsync(page, name));
        var opened = await AppFixture.OnMainAsync(() => (VertoProfileViewModel)AppFixture.Shown<EditProfileView>(page).Single().BindingContext);
        // A saved NFC profile reopens read-only, with nothing to save.
        Assert.False(await AppFixture.OnMainAsync(() => opened.Editable));
        Assert.False(await AppFixture.OnMainAsync(() => ((VertoProfilesBaseViewModel)page.BindingContext).CanSave));
        await AppFixture.PressAsync(page, "undo_white_24dp");
    }

    [Fact]
    public async Task AnNfcProfileIsDeletedButNotTheInstallationTest()
    {
        string name = NewName();
        var page = await app.OpenAsync<ProfilesNfcPage>("//start/nfc/profile");
        var editor = await AppFixture.CreateProfileAsync(page, name);
        await AppFixture.TypeAsync(editor, "PasswordEntry", "secret1");
        await AppFixture.TypeAsync(editor, "RepeatPasswordEntry", "secret1");
        await SaveAndCloseAsync(page, name);
        var viewModel = await AppFixture.OnMainAsync(() => (VertoProfilesBaseViewModel)page.BindingContext);

        // The first entry of the NFC list is the installation test profile; a long press leaves it
        // unselected, so it cannot be marked for deletion.
        var installationTest = await AppFixture.OnMainAsync(() => viewModel.Profiles[0]);
        await RunAsync(page, c => c.ItemLongTappedCommand, installationTest);
        Assert.False(await AppFixture.OnMainAsync(() => installationTest.IsSelected));

        await RunAsync(page, c => c.ItemLongTappedCommand, await RowAsync(page, name));
        // The command is given null, so the profile deleted is the one selected by the long press
        // above.
        await RunAsync(page, c => c.DeleteProfileCommand, null);
        await AppFixture.WaitForAsync(() => !viewModel.Profiles.Any(p => p.ProfileName == name));
        // The installation test profile is still first after the deletion.
        Assert.Equal(installationTest.ProfileName, (await AppFixture.OnMainAsync(() => viewModel.Profiles[0])).ProfileName);
    }

    [Theory]
    [InlineData("//start/pincode/profile")]
    [InlineData("//start/nfc/profile")]
    [InlineData("//start/nfc/execute")]
    public async Task AnAppearingPageListsItsProfilesOnTheMainThread(string route)
    {
        var page = await app.OpenAsync<Page>(route);
        var onMain = new List<bool>();
        // Each change to the Profiles list records whether it ran on the main thread; the lock
        // guards the list in case a change arrives on another thread.
        await AppFixture.OnMainAsync(() => ((System.Collections.Specialized.INotifyCollectionChanged)((dynamic)page.BindingContext).Profiles).CollectionChanged
            += (sender, e) => { lock (onMain) onMain.Add(Host.Phone.MainThread.IsMainThread); });

        // Going to another page and back makes the page appear again and refill its list.
        await app.Phone.GoToAsync("//about");
        await app.Phone.GoToAsync(route);

        await AppFixture.WaitForAsync(() => { lock (onMain) return onMain.Count > 0; });
        // The extra half second lets later changes of the same refill be recorded before all of
        // them are checked.
        await Task.Delay(500);
        lock (onMain)
            Assert.All(onMain, Assert.True);
    }

    [Fact]
    public async Task BackLeavesTheEditorAndCancelLeavesTheSend()
    {
        var page = await app.OpenAsync<ProfilesFingerprintPage>("//start/fingerprint/profile");
        await AppFixture.CreateProfileAsync(page, NewName());
        // Creating a profile switches the page into its editor state.
        Assert.Equal("CreateProfile", await StateAsync(page));

        // The phone's back button leaves the editor and returns to the list, not to the previous
        // page.
        await app.Phone.BackAsync();
        Assert.Equal("ProfileList", await StateAsync(page));

        var execute = await app.OpenAsync<ExecuteFingerprintPage>("//start/fingerprint/execute");
        await AppFixture.CheckAsync(execute, AppFixture.Text("Command_AddUser"));
        await AppFixture.PressAsync(execute, AppFixture.Text("TransmitCmd"));
        var sender = await AppFixture.OnMainAsync(() => ((ExecuteBaseViewModel)execute.BindingContext).NfcSendConfigViewModel);
        // The send is waiting for a lock once its state reads "SearchForTag".
        await AppFixture.WaitForAsync(() => sender.CurrentState == "SearchForTag");

        await app.OpenAsync<AboutPage>("//about");
        // Leaving the page during that wait cancels the send.
        Assert.True(await AppFixture.OnMainAsync(() => sender.IsCanceled));
    }
}
