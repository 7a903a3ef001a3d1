/*
 * Manages the list of saved profiles of one profile type through a screen that switches between a
 * list state, an edit state and a send state via CurrentState. Editing always works on a separate
 * ProfileViewModel in NewProfile, and a snapshot of its model taken when editing starts decides
 * CanSave on every change. Saving and deleting go through the profile service and then reload
 * Profiles from it by clearing and refilling the collection. Sending needs a valid profile with no
 * unsaved changes before the model is handed to NfcSendConfigViewModel. Back navigation and
 * disappearing both return to the list state.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows.Input;
using CommunityToolkit.Mvvm.Input;
using DraraRen.Base;
using DraraRen.Interfaces;
using DraraRen.Model;
using Log = DraraRen.Base.Log.Base;

namespace DraraRen.ViewModels
{
    public abstract class ProfilesBaseViewModel : BaseViewModel, ICollectionViewItemTapped, IBackNavigationSupported
    {
        #region StateKey
        /// <summary>
        /// These are the only values this class assigns to CurrentState; Cancel and GoBack compare
        /// against them by string equality.
        /// </summary>
        private static class StateKey
        {
            public const string ProfileList = "ProfileList";
            public const string CreateProfile = "CreateProfile";
            public const string SendProfile = "SendProfile";
        }
        #endregion

        #region fields
        private IProfileService _profileService;
        /// <summary>
        /// Null until ExecuteOnAppearing or a command first sets it, since the constructor leaves
        /// it unset.
        /// </summary>
        private string _currentState;
        private ProfileViewModel _newProfile;
        /// <summary>
        /// Read once at construction; when true, sending keeps the edit state instead of switching
        /// to the send state.
        /// </summary>
        private readonly bool _osHasOwnNfcUI;
        private bool _canSave;
        /// <summary>
        /// Baseline for change detection, taken when editing starts and again after a successful
        /// save; while it is null, property changes never recompute CanSave.
        /// </summary>
        private ProfileData _profileDataBeforeEdit;
        #endregion

        #region properties
        /// <summary>
        /// Every profile service call here passes this value, so each subclass loads, saves and
        /// deletes only profiles of its own type.
        /// </summary>
        protected abstract ProfileType CurrentProfileType { get; }

        public string CurrentState
        {
            get => _currentState;
            set => SetProperty(ref _currentState, value);
        }

        public ProfileViewModel NewProfile
        {
            get => _newProfile;
            set
            {
                // The old reference is kept before SetProperty overwrites the field so its handler
                // can be detached; handlers move only when the reference actually changes, so
                // assigning the same instance again does not subscribe twice.
                var oldProfile = _newProfile;
                // set property
                if (SetProperty(ref _newProfile, value))
                {
                    if (oldProfile != null)
                    {
                        oldProfile.PropertyChanged -= NewProfilePropertyChanged;
                    }

                    if (value != null)
                    {
                        value.PropertyChanged += NewProfilePropertyChanged;
                    }
                }
            }
        }

        /// <summary>
        /// CanSave is true exactly while the freshly built model is not Equal to the snapshot, so
        /// undoing an edit can turn it false again.
        /// </summary>
        private void NewProfilePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (_profileDataBeforeEdit != null && NewProfile != null)
            {
                var areEqual = _profileDataBeforeEdit.Equals(NewProfile.GetModel());
                CanSave = !areEqual;
            }
        }

        public ObservableCollection<ProfileViewModel> Profiles { get; }
        public NfcSendConfigViewModel NfcSendConfigViewModel { get; }

        public bool CanSave
        {
            get => _canSave;
            set => SetProperty(ref _canSave, value);
        }

        /// <summary>
        /// Each getter returns a new command object on every read; a tap and the edit command both
        /// open the tapped profile for editing.
        /// </summary>
        public ICommand ItemTappedCommand => new Command(ExecuteOpenProfile);
        public ICommand ItemLongTappedCommand => new Command(ToggleSelection);
        public ICommand CreateProfileCommand => new Command(CreateProfile);
        public ICommand DeleteProfileCommand => new AsyncRelayCommand(DeleteProfileAsync);
        public ICommand EditProfileCommand => new Command(ExecuteOpenProfile);
        public ICommand SaveProfileCommand => new AsyncRelayCommand(SaveProfileAsync);
        public ICommand SendProfileCommand => new AsyncRelayCommand(ExecuteSendProfileAsync);
        public ICommand CancelCommand => new Command(Cancel);
        #endregion

        /// <summary>
        /// Guards the clear-and-refill in LoadProfilesImpl.
        /// </summary>
        private readonly object _lockProfiles = new();

        #region constructor
        public ProfilesBaseViewModel(
            IProfileService profileService,
            NfcSendConfigViewModel nfcSendConfigViewModel,
            INfcVService nfcService)
        {
            _osHasOwnNfcUI = nfcService.OSHasOwnUI;
            _profileService = profileService;
            NfcSendConfigViewModel = nfcSendConfigViewModel;

            Profiles = new ObservableCollection<ProfileViewModel>();
            Profiles.CollectionChanged += Profiles_CollectionChanged;

            // Not awaited, so the constructor returns at once and Profiles stays empty until the
            // service call completes.
            _ = LoadProfilesAsync(); // load initial data
        }

        /// <summary>
        /// Keeps every item in Profiles subscribed so that an IsSelected change on any of them
        /// reaches CheckDeleteButtonVisibility.
        /// </summary>
        private void Profiles_CollectionChanged(object? sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            if (e.NewItems != null && e.NewItems.Count > 0)
            {
                foreach (ProfileViewModel item in e.NewItems)
                {
                    item.PropertyChanged += ProfileItemPropertyChanged;
                }
            }
            else if (e.OldItems != null && e.OldItems.Count > 0)
            {
                foreach (ProfileViewModel item in e.OldItems)
                {
                    item.PropertyChanged -= ProfileItemPropertyChanged;
                }
            }
        }

        private void ProfileItemPropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(ProfileViewModel.IsSelected))
            {
                CheckDeleteButtonVisibility();
            }
        }
        #endregion

        #region life cycle
        public override void ExecuteOnAppearing()
        {
            base.ExecuteOnAppearing();
            // Reloads from the service on every appearing and resets to the list state, leaving
            // any edit in progress.
            _ = LoadProfilesAsync();
            CurrentState = StateKey.ProfileList;
        }

        public override void ExecuteOnNavigated()
        {
            base.ExecuteOnNavigated();
            InternalNavigationStack.Instance.Rebase();
        }

        public override void ExecuteOnDisappearing()
        {
            base.ExecuteOnDisappearing();
            Cancel();   // go back to the Profiles view when disappearing
        }
        #endregion

        #region commands
        /// <summary>
        /// The snapshot is taken from the blank profile right away, so CanSave stays false until
        /// the first change to it.
        /// </summary>
        private void CreateProfile(object param)
        {
            CurrentState = StateKey.CreateProfile;
            NewProfile = new ProfileViewModel
            {
                ProfileType = CurrentProfileType,
            };
            _profileDataBeforeEdit = NewProfile.GetModel();
            CanSave = false;
        }

        private void ExecuteOpenProfile(object param)
        {
            UnselectAll();
            CurrentState = StateKey.CreateProfile;
            // Edits a copy built from the tapped item's model, so the list entry is untouched
            // until a save reloads the list; param must be a ProfileViewModel, since a null from
            // the cast would throw on GetModel.
            NewProfile = new ProfileViewModel((param as ProfileViewModel).GetModel());
            _profileDataBeforeEdit = NewProfile.GetModel();
            CanSave = false;
        }

        private async Task DeleteProfileAsync()
        {
            await ExecuteDeleteAsync();
        }

        private async Task SaveProfileAsync() => await SaveProfileAsync(true);

        /// <summary>
        /// askForSaveing is true from the save command and false from the send path, where the user
        /// has already confirmed. An invalid profile returns silently with CanSave unchanged; after
        /// a save the snapshot is retaken so CanSave drops to false.
        /// </summary>
        private async Task SaveProfileAsync(bool askForSaveing)
        {
            try
            {
                var valid = Validate();
                if (valid)
                {
                    var profile = NewProfile.GetModel();
                    var alreadyExists = _profileService.ExistsProfileId(CurrentProfileType, profile);
                    // The override question is asked only when the service reports the profile's
                    // Id already exists and a prompt is wanted; Cancel leaves everything unsaved.
                    if (alreadyExists && askForSaveing)
                    {
                        bool resultAsk = await AskForOverrideAsync(profile);
                        if (!resultAsk) return;
                    }

                    await _profileService.AddOrUpdateProfileAsync(CurrentProfileType, profile);
                    await LoadProfilesAsync();

                    _profileDataBeforeEdit = NewProfile.GetModel();
                    CanSave = false;
                }
            }
            catch (TaException ex)
            {
                // A TaException message is shown as it is, while any other exception is logged and
                // replaced by a generic message; either way CanSave stays as it was.
                await Application.Current.MainPage.DisplayAlert(
                    PrisaRiaResUi.Get("Error"),
                    ex.Message,
                    PrisaRiaResUi.Get("OK"));
            }
            catch (Exception ex)
            {
                Log.e(ex.Message);
                Log.e(ex.StackTrace);
                await Application.Current.MainPage.DisplayAlert(
                    PrisaRiaResUi.Get("Error"),
                    PrisaRiaResUi.Get("ErrorWhileSavingSettings"),
                    PrisaRiaResUi.Get("OK"));
            }
        }

        /// <summary>
        /// With unsaved changes the user is asked to save first. Answering OK saves without the
        /// override prompt.
        /// </summary>
        private async Task ExecuteSendProfileAsync()
        {
            var valid = Validate();
            if (!valid) return;
            if(CanSave)
            {
                var profile = NewProfile.GetModel();
                var saveChange = await AskForSaveAsync(profile);
                if(saveChange)
                {
                    await SaveProfileAsync(false);
                }
            }
            // Checked again after the prompt: if the user answered Cancel, or the save failed and
            // CanSave stayed true, sending stops here.
            if(CanSave) return;

            // When the OS shows its own NFC interface, the view stays in the edit state and only
            // the send config view model is started.
            if (!_osHasOwnNfcUI)
            {
                CurrentState = StateKey.SendProfile;
            }
            NfcSendConfigViewModel.StartSendProfile(NewProfile.GetModel());
        }

        private async Task<bool> AskForOverrideAsync(ProfileData profileData)
        {
            var name = profileData.Name;

            var text = String.Format(
                PrisaRiaResUi.Get("EditProfile_AskForOne"),
                name);

            var result = await Application.Current.MainPage.DisplayAlert(
                PrisaRiaResUi.Get("Menu_EditProfile"),
                text,
                PrisaRiaResUi.Get("OK"),
                PrisaRiaResUi.Get("Cancel"));
            return result;
        }

        private async Task<bool> AskForSaveAsync(ProfileData profileData)
        {
            var text = String.Format(
                PrisaRiaResUi.Get("SaveProfile_AskForSave"),
                Array.Empty<object>());

            var result = await Application.Current.MainPage.DisplayAlert(
                PrisaRiaResUi.Get("Menu_EditProfile"),
                text,
                PrisaRiaResUi.Get("OK"),
                PrisaRiaResUi.Get("Cancel"));
            return result;
        }

        private bool Validate()
        {
            // Collects the names of all other profiles, skipping the one with the edited profile's
            // Id, so a profile being renamed is not compared with its own stored name.
            var allNames = Profiles
                .Where(item => item.Id != NewProfile.Id)
                .Select(item => item.ProfileName)
                .ToList();
            var valid = NewProfile.Validate(true, allNames, false);
            return valid;
        }

        /// <summary>
        /// The NFC send is cancelled only from the send state; the view then always returns to the
        /// list, while NewProfile keeps its last value.
        /// </summary>
        private void Cancel()
        {
            if (CurrentState == StateKey.SendProfile)
            {
                NfcSendConfigViewModel?.CancelCommand.Execute(null);
            }

            CurrentState = StateKey.ProfileList;
        }
        #endregion

        #region operations
        private async Task LoadProfilesAsync()
        {
            var allProfiles = await _profileService.GetAllAsync(CurrentProfileType);
            LoadProfilesImpl(allProfiles);
        }

        private async Task ExecuteDeleteAsync()
        {
            try
            {
                // UnselectAll runs whether the user confirms or cancels, but not when an exception
                // is thrown.
                var result = await AskForDeletionAsync();
                if (result)
                {
                    // Despite the name, this holds the full models of all selected items, which
                    // the service receives for deletion.
                    var ids = Profiles
                        .Where(item => item.IsSelected)
                        .Select(item => item.GetModel())
                        .ToList();

                    await _profileService.DeleteProfilesAsync(CurrentProfileType, ids);
                    await LoadProfilesAsync();

                    CurrentState = StateKey.ProfileList;
                }

                UnselectAll();
            }
            catch (TaException ex)
            {
                await Application.Current.MainPage.DisplayAlert(
                    PrisaRiaResUi.Get("Error"),
                    ex.Message,
                    PrisaRiaResUi.Get("OK"));
            }
            catch (Exception ex)
            {
                Log.e(ex.StackTrace);
                await Application.Current.MainPage.DisplayAlert(
                    PrisaRiaResUi.Get("Error"),
                    PrisaRiaResUi.Get("ErrorWhileSavingSettings"),
                    PrisaRiaResUi.Get("OK"));
            }
        }

        private async Task<bool> AskForDeletionAsync()
        {
            // Exactly one selected profile gets a message with its name; any other count,
            // including zero, uses the plural message with the count.
            var countSelected = Profiles.Count(item => item.IsSelected);

            string text;
            if (countSelected == 1)
            {
                var selectedProfile = Profiles.FirstOrDefault(item => item.IsSelected);
                var name = selectedProfile?.ProfileName;

                text = String.Format(
                    PrisaRiaResUi.Get("DeleteProfiles_AskForOne"),
                    name);
            }
            else
            {
                text = String.Format(
                    PrisaRiaResUi.Get("DeleteProfiles_AskForMany"),
                    countSelected);
            }

            var result = await Application.Current.MainPage.DisplayAlert(
                PrisaRiaResUi.Get("DeleteCaption"),
                text,
                PrisaRiaResUi.Get("OK"),
                PrisaRiaResUi.Get("Cancel"));
            return result;
        }

        /// <summary>
        /// Keeps at most one profile selected: all are cleared, then the long-tapped item gets the
        /// opposite of its earlier state, so long-tapping the selected item deselects it and
        /// long-tapping another one moves the selection.
        /// </summary>
        private void ToggleSelection(object param)
        {
            if (param is not ProfileViewModel item) return;
            var selectedBefore = item.IsSelected;

            UnselectAll();
            item.IsSelected = !selectedBefore;
            CheckDeleteButtonVisibility();
        }

        private void UnselectAll()
        {
            foreach (ProfileViewModel item in Profiles)
            {
                item.IsSelected = false;
            }
            CheckDeleteButtonVisibility();
        }

        private void CheckDeleteButtonVisibility()
        {
            var anySelected = Profiles.Any(item => item.IsSelected);
        }

        private void LoadProfilesImpl(IEnumerable<ProfileData> allProfiles)
        {
            try
            {
                // Profiles are reloaded on the UI thread (constructor, appearing) and after a save
                // or delete. The lock keeps one clear-and-refill from interleaving with another.
                lock (_lockProfiles)
                {
                    // Each Add raises CollectionChanged, which subscribes the new item to
                    // selection tracking.
                    Profiles.Clear();
                    foreach (var groupProfiles in allProfiles)
                    {
                        Profiles.Add(new ProfileViewModel(groupProfiles));
                    }
                }
            }
            catch (Exception ex)
            {
                Log.e(ex);
            }
        }
        #endregion

        #region IBackNavigationSupported
        /// <summary>
        /// Returns true when it handled back navigation by leaving the edit or send state, and
        /// false in the list state so the default back navigation can run.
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
        #endregion
    }
}
