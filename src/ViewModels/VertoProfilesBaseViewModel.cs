/*
 * Drives a profile screen whose CurrentState switches between the list, a create or edit form
 * backed by NewProfile, and a send view handled by VertoNfcSendConfigViewModel. Profiles is
 * rebuilt from IProfileService on construction, on appearing and after each save or delete, with a
 * generated installation-test entry placed first. CanSave follows property changes on the form by
 * comparing NewProfile.GetModel() with a snapshot taken when the form opened or was last saved.
 * Sending validates, offers to save unsaved changes, and starts only once nothing is left unsaved;
 * subclasses pick the ProfileType through CurrentProfileType.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using CommunityToolkit.Mvvm.Input;
using DraraRen.Base;
using DraraRen.Interfaces;
using DraraRen.Model;
using Application = Microsoft.Maui.Controls.Application;
using Command = Microsoft.Maui.Controls.Command;

namespace DraraRen.ViewModels;
public abstract class VertoProfilesBaseViewModel : BaseViewModel, ICollectionViewItemTapped, IBackNavigationSupported
{
    private IProfileService _profileService;
    private string _currentState;
    private VertoProfileViewModel _newProfile;
    private readonly bool _osHasOwnNfcUI;
    private bool _canSave;
    /// <summary>
    /// Snapshot of the model when the form opened or was last saved; while it is null,
    /// NewProfilePropertyChanged does nothing.
    /// </summary>
    private ProfileData _profileDataBeforeEdit;
    private ISettingsService _settingsService;

    /// <summary>
    /// Used for loading, saving and deleting, and given to new profiles.
    /// </summary>
    protected abstract ProfileType CurrentProfileType { get;}

    /// <summary>
    /// The values CurrentState takes; GoBack treats anything other than ProfileList as a state to
    /// leave.
    /// </summary>
    private static class StateKey
    {
        public const string ProfileList = "ProfileList";
        public const string CreateProfile = "CreateProfile";
        public const string SendProfile = "SendProfile";
    }

    public string CurrentState { get => _currentState; set => SetProperty(ref _currentState, value); }

    /// <summary>
    /// Moves the PropertyChanged subscription from the old form to the new one only when the value
    /// actually changes, so only the current form drives CanSave.
    /// </summary>
    public VertoProfileViewModel NewProfile 
    { 

        get => _newProfile; 

        set 
        {  
            VertoProfileViewModel old = _newProfile;
            if(SetProperty(ref _newProfile, value))
            {
                if(old != null)
                    old.PropertyChanged -= NewProfilePropertyChanged;
                if(value != null)
                    value.PropertyChanged += NewProfilePropertyChanged;
            }
        }
    }

    /// <summary>
    /// Any property change on the form, including validation texts, rebuilds the model and compares
    /// it with the snapshot; CanSave is true while they differ, as decided by ProfileData.Equals.
    /// </summary>
    private void NewProfilePropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        if (_profileDataBeforeEdit != null && NewProfile != null)
        {
            bool val = !_profileDataBeforeEdit.Equals(NewProfile.GetModel());
            CanSave = val;
        }
    }

    public ObservableCollection<VertoProfileViewModel> Profiles { get; }

    public VertoNfcSendConfigViewModel VertoNfcSendConfigViewModel { get; }

    public bool CanSave { get => _canSave; set => SetProperty(ref _canSave, value); }

    /// <summary>
    /// Each read of these command properties returns a new command instance.
    /// </summary>
    public ICommand ItemTappedCommand => new Microsoft.Maui.Controls.Command((param) => ExecuteOpenProfile(param));

    public ICommand ItemLongTappedCommand => new Microsoft.Maui.Controls.Command(param => ToggleSelection(param));

    public ICommand CreateProfileCommand => new Microsoft.Maui.Controls.Command(param => CreateProfile(param));

    public ICommand DeleteProfileCommand => new AsyncRelayCommand(DeleteProfileAsync);

    public ICommand EditProfileCommand => new Microsoft.Maui.Controls.Command(param => ExecuteOpenProfile(param));

    public ICommand SaveProfileCommand => new AsyncRelayCommand(SaveProfileAsync);

    public ICommand SendProfileCommand => new AsyncRelayCommand(ExecuteSendProfileAsync);

    public ICommand CancelCommand => new Microsoft.Maui.Controls.Command(() => Cancel());

    /// <summary>
    /// Held while LoadProfilesImpl clears and refills Profiles.
    /// </summary>
    private readonly object _lockProfiles = new();

    /// <summary>
    /// OSHasOwnUI is read once; when it is true, sending keeps the screen in its current state
    /// instead of switching to the send state.
    /// </summary>
    public VertoProfilesBaseViewModel(IProfileService profileService, VertoNfcSendConfigViewModel nfcSendConfigViewModel, INfcVService nfcService, ISettingsService settingsService)
    {
        this._osHasOwnNfcUI = nfcService.OSHasOwnUI;
        this._profileService = profileService;
        VertoNfcSendConfigViewModel = nfcSendConfigViewModel;
        _settingsService = settingsService;
        Profiles = new ObservableCollection<VertoProfileViewModel>();
        // Attached before the first load, so every item added through Add gets its IsSelected
        // watcher.
        Profiles.CollectionChanged += Profiles_CollectionChanged;
        // Loading is not awaited, so Profiles may still be empty right after construction.
        _ = LoadProfilesAsync();
    }

    /// <summary>
    /// An event carrying new items is handled as an addition; only when there are none are the old
    /// items unsubscribed.
    /// </summary>
    private void Profiles_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
    {
        if (e.NewItems != null && e.NewItems.Count > 0)
        {
            foreach (var item in e.NewItems)
            {
                if (item is VertoProfileViewModel pro)
                {
                    pro.PropertyChanged += ProfileItemPropertyChanged;
                }
            }
        }
        else if (e.OldItems != null && e.OldItems.Count > 0)
        {
            foreach(var item in e.OldItems)
            {
                if (item is VertoProfileViewModel pro)
                {
                    pro.PropertyChanged -= ProfileItemPropertyChanged;
                }
            }
        }
    }

    /// <summary>
    /// Only IsSelected matters here; it re-evaluates whether any item is selected.
    /// </summary>
    private void ProfileItemPropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName == nameof(VertoProfileViewModel.IsSelected))
        {
            CheckDeleteButtonVisibility();
        }
    }

    /// <summary>
    /// Every appearance reloads the list without awaiting it and returns to the list state.
    /// </summary>
    public override void ExecuteOnAppearing()
    {
        base.ExecuteOnAppearing();
        _ = LoadProfilesAsync();
        CurrentState = StateKey.ProfileList;
    }

    public override void ExecuteOnNavigated()
    {
        base.ExecuteOnNavigated();
        InternalNavigationStack.Instance.Rebase();
    }

    /// <summary>
    /// Leaving the page runs Cancel, which also cancels an active send.
    /// </summary>
    public override void ExecuteOnDisappearing()
    {
        base.ExecuteOnDisappearing();
        Cancel();
    }

    /// <summary>
    /// Opens an empty editable form that asks for the default project ID and uses this screen's
    /// ProfileType, then snapshots it so CanSave starts false.
    /// </summary>
    private void CreateProfile(object param)
    {
        CurrentState = StateKey.CreateProfile;
        NewProfile = new VertoProfileViewModel(_settingsService, true)
        {
            ProfileType = this.CurrentProfileType
        };
        // ProfileType is set in the initializer before NewProfile is assigned, so it is part of
        // the snapshot and raises no CanSave change.
        _profileDataBeforeEdit = NewProfile.GetModel();
        CanSave = false;
    }

    /// <summary>
    /// param must be a VertoProfileViewModel; the item is opened as a read-only copy built from its
    /// model, and all selections are cleared.
    /// </summary>
    private void ExecuteOpenProfile(object param)
    {
        var model = (param as VertoProfileViewModel).GetModel();
        UnselectAll();
        CurrentState = StateKey.CreateProfile;
        NewProfile = new VertoProfileViewModel(model, _settingsService);
        NewProfile.Editable = false;  //all items are read only
        _profileDataBeforeEdit = NewProfile.GetModel();
        CanSave = false;

        // The installation-test entry skips the form and immediately starts a Toggle command send.
        if (IsInstallationTest(model))
        {
            CurrentState = StateKey.SendProfile;
            VertoNfcSendConfigViewModel.StartSendCommand(model, CommandType.Toggle);
        }
    }

    /// <summary>
    /// Matches the generated entry, an Info profile with no master code; a stored Info profile with
    /// an empty MasterCode also matches.
    /// </summary>
    private bool IsInstallationTest(ProfileData profile)
    {
        return string.IsNullOrEmpty(profile.MasterCode) && profile.ProfileType == ProfileType.Info;
    }

    private async Task DeleteProfileAsync()
    {
        await ExecuteDeleteAsync();
    }

    private Task SaveProfileAsync()
    {
        return SaveProfileAsync(true);
    }

    /// <summary>
    /// Validates, asks before overwriting a stored ID when askForSaveing is true, saves, reloads
    /// the list and takes a new snapshot so CanSave returns to false. TaException shows its own
    /// message; any other exception is logged and shows a generic error.
    /// </summary>
    private async Task SaveProfileAsync(bool askForSaveing)
    {
        try
        {
            var valid = Validate();
            if (valid)
            {
                var profile = NewProfile.GetModel();

                // Declining the override returns with nothing saved and CanSave still true.
                if (_profileService.ExistsProfileId(this.CurrentProfileType, profile) && askForSaveing)
                {
                    if (!await AskForOverrideAsync(profile))
                        return;
                }

                await _profileService.AddOrUpdateProfileAsync(this.CurrentProfileType, profile);
                await LoadProfilesAsync();
                // The reload does not replace NewProfile, so the new snapshot equals the current
                // form.
                _profileDataBeforeEdit = NewProfile.GetModel();
                CanSave = false;
            }
        }
        catch (TaException taex)
        {
            await Application.Current.MainPage.DisplayAlert(PrisaRiaResUi.Get("Error"), taex.Message,
                PrisaRiaResUi.Get("OK"));
        }
        catch (Exception e)
        {
            Log.Base.e(e.Message);
            Log.Base.e(e.StackTrace);
            await Application.Current.MainPage.DisplayAlert(PrisaRiaResUi.Get("Error"), PrisaRiaResUi.Get("ErrorWhileSavingSettings"),
                PrisaRiaResUi.Get("OK"));
        }
    }

    /// <summary>
    /// An invalid form stops here. With unsaved changes the user is asked to save, and that save
    /// skips the override prompt.
    /// </summary>
    private async Task ExecuteSendProfileAsync()
    {
        var valid = Validate();
        if (!valid)
            return;

        if (CanSave)
        {
            var profile = NewProfile.GetModel();
            var save = await AskForSaveAsync(profile);
            if (save)
            {
                await SaveProfileAsync(false);
            }
        }
        // CanSave is read again: a successful save sets it false, while a declined or failed save
        // leaves it true and ends the send.
        if (CanSave)
            return;

        // When the OS shows its own NFC UI, the state is not changed before the send starts.
        if (!_osHasOwnNfcUI)
        {
            CurrentState = StateKey.SendProfile;
        }
        VertoNfcSendConfigViewModel.StartSendProfile(NewProfile.GetModel());
    }

    /// <summary>
    /// The message format is filled with the profile name; the result is true when OK is chosen.
    /// </summary>
    private async Task<bool> AskForOverrideAsync(ProfileData profileData)
    {
        string newProfileName = profileData.Name;
        string message = string.Format(PrisaRiaResUi.Get("EditProfile_AskForOne"), newProfileName);
        return await Application.Current.MainPage.DisplayAlert(
            PrisaRiaResUi.Get("Menu_EditProfile"), message,
            PrisaRiaResUi.Get("OK"), PrisaRiaResUi.Get("Cancel"));
    }

    private async Task<bool> AskForSaveAsync(ProfileData profileData)
    {
        string message = string.Format(PrisaRiaResUi.Get("SaveProfile_AskForSave"));
        return await Application.Current.MainPage.DisplayAlert(
            PrisaRiaResUi.Get("Menu_EditProfile"), message,
            PrisaRiaResUi.Get("OK"), PrisaRiaResUi.Get("Cancel"));
    }

    /// <summary>
    /// Collects the names of all other listed profiles, matched by Id, so an edited profile is not
    /// a duplicate of itself; empty codes are rejected here.
    /// </summary>
    private bool Validate()
    {
        var profileNames = Profiles
            .Where(item => item.Id != NewProfile.Id)
            .Select(item => item.ProfileName).ToList();
        var valid = NewProfile.Validate(true, profileNames, false); ;
        return valid;
    }

    /// <summary>
    /// Only the send state needs its own cancellation; every state then returns to the list, and
    /// NewProfile and the snapshot are left as they are.
    /// </summary>
    private void Cancel()
    {
        if (CurrentState == StateKey.SendProfile)
        {
            VertoNfcSendConfigViewModel?.CancelCommand.Execute(null);
        }
        CurrentState = StateKey.ProfileList;
    }

    /// <summary>
    /// Fetches the stored profiles for this screen's type and rebuilds Profiles.
    /// </summary>
    private async Task LoadProfilesAsync()
    {
        var allProfiles = await _profileService.GetAllAsync(this.CurrentProfileType);
        LoadProfilesImpl(allProfiles);
    }

    /// <summary>
    /// Asks first, and on confirmation deletes the selected items as models, reloads and shows the
    /// list. Selection is cleared whether or not the user confirmed.
    /// </summary>
    private async Task ExecuteDeleteAsync()
    {
        try
        {
            var deleteAnswered = await AskForDeletionAsync();
            if (deleteAnswered)
            {
                var selectedItems = Profiles.Where(item => item.IsSelected).Select(item => item.GetModel()).ToList();
                await _profileService.DeleteProfilesAsync(this.CurrentProfileType, selectedItems);
                await LoadProfilesAsync();
                CurrentState = StateKey.ProfileList;
            }
            UnselectAll();
        }
        catch (TaException taex)
        {
            await Application.Current.MainPage.DisplayAlert(PrisaRiaResUi.Get("Error"), taex.Message,
                PrisaRiaResUi.Get("OK"));
        }
        catch (Exception e)
        {
            Log.Base.e(e.StackTrace);
            await Application.Current.MainPage.DisplayAlert(PrisaRiaResUi.Get("Error"), PrisaRiaResUi.Get("ErrorWhileSavingSettings"),
                PrisaRiaResUi.Get("OK"));
        }
    }

    private async Task<bool> AskForDeletionAsync()
    {
        // Exactly one selected item is named in the message; any other count, including zero, is
        // shown as a number.
        var selected = Profiles.Count(item => item.IsSelected);
        string message;
        if (selected == 1)
        {
            string profileName = Profiles.FirstOrDefault(item => item.IsSelected)?.ProfileName;
            message = string.Format(PrisaRiaResUi.Get("DeleteProfiles_AskForOne"), profileName);
        }
        else
        {
            message = string.Format(PrisaRiaResUi.Get("DeleteProfiles_AskForMany"), selected);
        }
        return await Application.Current.MainPage.DisplayAlert(PrisaRiaResUi.Get("DeleteCaption"), message,
            PrisaRiaResUi.Get("OK"), PrisaRiaResUi.Get("Cancel"));
    }

    /// <summary>
    /// Long tap toggles one item and clears all others first, so at most one item is selected;
    /// non-profile params and the installation-test entry are ignored.
    /// </summary>
    private void ToggleSelection(object param)
    {
        var viewmodel = param as VertoProfileViewModel;
        if (viewmodel == null || IsInstallationTest(viewmodel.GetModel()))
            return;
        var current = viewmodel.IsSelected;
        UnselectAll();
        viewmodel.IsSelected = !current; 
        CheckDeleteButtonVisibility();
    }

    private void UnselectAll()
    {
        foreach (var item in Profiles)
            item.IsSelected = false;
        CheckDeleteButtonVisibility();
    }

    private void CheckDeleteButtonVisibility()
    {
        var show = Profiles.Any(item => item.IsSelected);
    }

    /// <summary>
    /// Under the lock, the list is cleared, a freshly generated installation-test entry is added,
    /// then one item per stored model in the given order. An exception is logged and leaves
    /// whatever was added so far.
    /// </summary>
    private void LoadProfilesImpl(IEnumerable<ProfileData> allProfiles)
    {
        try
        {
            lock (_lockProfiles)
            {
                Profiles.Clear();
                var installationTest = CreateInstallationTestProfile();
                Profiles.Add(new VertoProfileViewModel(installationTest, _settingsService)); //Installationstest ist immer der erste Eintrag

                foreach (var model in allProfiles)
                {
                    Profiles.Add(new VertoProfileViewModel(model, _settingsService));
                }
            }
        }
        catch (Exception e)
        {
            Log.Base.e(e);
        }
    }

    /// <summary>
    /// Each call makes a new Guid, so the entry's Id changes on every reload; the Info type with no
    /// MasterCode is what IsInstallationTest checks.
    /// </summary>
    private ProfileData CreateInstallationTestProfile()
    {
        return new ProfileData
        {
            NfcMode = NfcOperatingModeType.Undefined,
            Id = Guid.NewGuid().ToString(),
            ProfileType = ProfileType.Info,
            Name = " - " + PrisaRiaResUi.Get("InstallationTest") + " - ",
        };
    }

    /// <summary>
    /// From the form or send state it cancels and returns true to consume the back action; in the
    /// list state it returns false.
    /// </summary>
    public bool GoBack()
    {
        if (CurrentState != StateKey.ProfileList)
        {
            Cancel();
            return true;
        }
        return false;
    }
}
