/*
 * Base view model for a page where the user picks a stored profile and runs a command that goes
 * out over NFC through the shared send-config view model. Each time the page appears it returns to
 * command selection and loads the profiles of the subclass's profile type, preselecting the last
 * used profile or the only one. Running a command stores the selected profile id, checks that a
 * profile is chosen (except for ReadToken), builds a ProfileData from the selected codes and hands
 * it to the send-config view model. When the OS has its own NFC UI, the page does not switch to
 * its send state; after a successful send that has info text, it shows that text and returns to
 * selection about nine seconds later.
 */
using System.Collections.ObjectModel;
using System.Windows.Input;

using CommunityToolkit.Maui.Alerts;
using CommunityToolkit.Maui.Core;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using DraraRen.Base;
using DraraRen.Interfaces;
using DraraRen.Model;

namespace DraraRen.ViewModels;

public abstract class VertoExecuteBaseViewModel : BaseViewModel, IBackNavigationSupported
{
    #region Constants

    /// <summary>
    /// Settings key for the id of the profile used by the latest command; the stored id is read
    /// back when profiles load, to preselect that profile.
    /// </summary>
    private const string LAST_PROFILE_KEY = "LAST_PROFILE";

    #endregion

    /// <summary>
    /// The values CurrentState takes in this class; GoBack acts only in SendCommand, and the
    /// delayed reset acts only in ShowInfoCommand.
    /// </summary>
    private static class StateKey
    {
        public const string SelectCommand = "SelectCommand";
        public const string SendCommand = "SendCommand";
        public const string ShowInfoCommand = "ShowInfoCommand";
    }

    #region Services

    private IGeneralSettingsService? _generalSettings;

    private IProfileService? _profileService;
    private ISettingsService? _settingsService;

    #endregion

    /// <summary>
    /// Read once in the constructor; when true, ExecuteLockCommand registers a finish callback
    /// instead of switching to SendCommand.
    /// </summary>
    private readonly bool _osHasOwnNfcUI;

    /// <summary>
    /// Makes LoadProfilesImpl's rebuild of Profiles and its selection step run as one unit.
    /// </summary>
    private readonly object _lockProfiles = new object();

    /// <summary>
    /// Identifies the latest send when the OS has its own NFC UI; ShowInfoAfterFinishing compares a
    /// captured copy so an older delayed reset cannot close the info of a newer send.
    /// </summary>
    private string _sendCommandId = Guid.NewGuid().ToString();

    protected abstract ProfileType CurrentProfileType { get; }

    private bool _isDevMode;
    public bool IsDevMode
    {
        get => _isDevMode;
        set => SetProperty(ref _isDevMode, value);
    }

    private string? _currentState;
    public string? CurrentState
    {
        get => _currentState;
        set => SetProperty(ref _currentState, value);
    }

    private string? _profileValidationText;
    public string? ProfileValidationText
    {
        get => _profileValidationText;
        set => SetProperty(ref _profileValidationText, value);
    }

    public VertoNfcSendConfigViewModel VertoNfcSendConfigViewModel { get; }
    public VertoNfcSendConfigInfoViewModel VertoNfcSendInfoViewModel { get; }

    /// <summary>
    /// A new RelayCommand is built on each get; its parameter picks which command
    /// ExecuteLockCommand runs.
    /// </summary>
    public ICommand ExecuteCommand => new RelayCommand<CommandType>(ExecuteLockCommand);

    public ICommand CancelCommand => new RelayCommand(Cancel);

    public ObservableCollection<ProfileData> Profiles { get; }

    private ProfileData? _selectedProfile;
    public ProfileData? SelectedProfile
    {
        get => _selectedProfile;
        set
        {
            // Clears any earlier "no profile" message on every selection change, including a
            // change to null.
            ProfileValidationText = string.Empty;
            SetProperty(ref _selectedProfile, value);
        }
    }

    #region Constructor / Destructor

    /// <summary>
    /// Starts in SelectCommand with an empty Profiles list; the list is filled only when the page
    /// appears.
    /// </summary>
    public VertoExecuteBaseViewModel(IGeneralSettingsService generalSettings,
                                     VertoNfcSendConfigViewModel nfcSendConfigViewModel,
                                     INfcVService nfcService,
                                     IProfileService profileService,
                                     ISettingsService settingsService)
    {
        _osHasOwnNfcUI = nfcService.OSHasOwnUI;

        VertoNfcSendConfigViewModel = nfcSendConfigViewModel;
        VertoNfcSendInfoViewModel = new VertoNfcSendConfigInfoViewModel();

        CurrentState = StateKey.SelectCommand;

        _generalSettings = generalSettings;
        IsDevMode = _generalSettings!.IsDevModeEnabled();

        Profiles = [];

        _profileService = profileService;
        _settingsService = settingsService;
    }

    #endregion

    /// <summary>
    /// Clearing SelectedProfile before the reload means LoadProfilesImpl's rule (last used, else
    /// the only profile) decides the selection, not the one left from the last visit.
    /// </summary>
    public override void ExecuteOnAppearing()
    {
        base.ExecuteOnAppearing();
        CurrentState = StateKey.SelectCommand;

        IsDevMode = _generalSettings!.IsDevModeEnabled();

        SelectedProfile = null;

        Log.d("ExecuteOnAppearing - loading profiles");
        // Loading is not awaited. It continues on the UI thread, which changes Profiles and
        // SelectedProfile, and errors end up in the catch of LoadProfilesImpl.
        _ = LoadProfilesAsync();
    }

    public override void ExecuteOnNavigated()
    {
        base.ExecuteOnNavigated();
        InternalNavigationStack.Instance.Rebase();
    }

    public override void ExecuteOnDisappearing()
    {
        base.ExecuteOnDisappearing();
        // Cancels any send still running when the page is left.
        VertoNfcSendConfigViewModel?.CancelCommand.Execute(null);
    }

    /// <summary>
    /// Shared by CancelCommand and GoBack: returns to selection and cancels the running send.
    /// </summary>
    private void Cancel()
    {
        CurrentState = StateKey.SelectCommand;
        VertoNfcSendConfigViewModel?.CancelCommand.Execute(null);
    }

    /// <summary>
    /// Fetches the profiles of CurrentProfileType and the stored last profile id, then applies both
    /// in one step.
    /// </summary>
    private async Task LoadProfilesAsync()
    {
        IReadOnlyCollection<ProfileData> allProfiles = await _profileService!.GetAllAsync(CurrentProfileType);
        string? lastProfileId = await _settingsService!.GetStringAsync(LAST_PROFILE_KEY);

        LoadProfilesImpl(allProfiles, lastProfileId);
    }

    /// <summary>
    /// Rebuilds Profiles and picks a selection: a profile whose id matches the stored one wins;
    /// otherwise, with exactly one profile, that one is chosen; otherwise the selection stays as it
    /// was. Example: three profiles with the stored id matching the second selects the second; no
    /// match and a single profile selects that profile.
    /// </summary>
    private void LoadProfilesImpl(IEnumerable<ProfileData> allProfiles,
                                  string? lastProfileId)
    {
        try
        {
            lock (_lockProfiles)
            {
                Profiles.Clear();

                ProfileData? lastProfile = null;
                foreach (ProfileData p in allProfiles)
                {
                    Profiles.Add(p);
                    // If several profiles share the stored id, the last of them in the sequence is
                    // the one kept.
                    if (p.Id.Equals(lastProfileId))
                    {
                        lastProfile = p;
                    }
                }

                Log.d($"LoadProfilesImpl - profiles: {Profiles?.ToString()}");

                if (lastProfile is not null)
                {
                    SelectedProfile = lastProfile;
                }
                else if (Profiles.Count == 1)
                {
                    SelectedProfile = Profiles[0];
                }

                if (SelectedProfile is not null)
                {
                    ProfileValidationText = string.Empty;
                }
            }
        }
        catch (Exception ex)
        {
            Log.e(ex);
        }
    }

    /// <summary>
    /// Flow: remember the profile, validate, build the profile to send, set up state or the finish
    /// callback, then start the send for the chosen command.
    /// </summary>
    private void ExecuteLockCommand(CommandType command)
    {
        if (SelectedProfile is not null)
        {
            // The save is not awaited, so the command goes on while the id is written.
            _settingsService!.SetStringAsync(LAST_PROFILE_KEY, SelectedProfile.Id);
        }

        // ReadToken skips the check, so it can run with no profile selected; MasterCode and
        // UserCode are then null.
        if (command != CommandType.ReadToken)
        {
            if (!CheckValidation(out List<string>? errorMessages))
            {
                // Joins all messages with a blank line between them; for messages "A" and "B" the
                // toast text is "A\n\nB". An empty result shows no toast, and the command still
                // stops.
                string error = errorMessages!.FirstOrDefault("")!;
                for (int i = 1; i < errorMessages!.Count; i++)
                {
                    error += "\n\n" + errorMessages[i];
                }

                if (!string.IsNullOrEmpty(error))
                {
                    IToast toast = Toast.Make(error, ToastDuration.Long, 14);
                    toast.Show();
                }

                return;
            }
        }

        // Base profile with only the codes; mode and acoustic signal stay Undefined unless a case
        // below sets them.
        ProfileData profile = new ProfileData
        {
            ProfileType = CurrentProfileType,
            MasterCode = _selectedProfile?.MasterCode,
            NfcMode = NfcOperatingModeType.Undefined,
            AcousticSignal = AcousticSignalType.Undefined,
            UserCode = _selectedProfile?.UserCode
        };

        // In-app send state only without an OS NFC UI; otherwise a new id and the finish callback
        // are set before the send starts, so the callback sees this send's id.
        if (!_osHasOwnNfcUI)
        {
            CurrentState = StateKey.SendCommand;
        }
        else
        {
            VertoNfcSendConfigViewModel!.SuccessfullFinishedAction = ShowInfoAfterFinishing;
            _sendCommandId = Guid.NewGuid().ToString();
        }

        switch (command)
        {
            // Mode commands merge the selected profile in first and set NfcMode after it, so the
            // chosen mode is what gets sent: 1 Assigned, 2 Shared, 3 SharedUnlimited.
            case CommandType.ChangeMode_1:
            case CommandType.ChangeMode_2:
            case CommandType.ChangeMode_3:
                profile.AddDataFromProfile(_selectedProfile);

                switch (command)
                {
                    case CommandType.ChangeMode_1:
                        profile.NfcMode = NfcOperatingModeType.Assigned;
                        break;

                    case CommandType.ChangeMode_2:
                        profile.NfcMode = NfcOperatingModeType.Shared;
                        break;

                    case CommandType.ChangeMode_3:
                        profile.NfcMode = NfcOperatingModeType.SharedUnlimited;
                        break;
                }

                VertoNfcSendConfigViewModel?.StartSendManuellProfile(profile, VertoNfcSendConfigViewModel?.CommandName(command));
                break;

            // Same pattern for the acoustic signal: 4 turns it On, 5 Off.
            case CommandType.ChangeMode_4:
            case CommandType.ChangeMode_5:
                profile.AddDataFromProfile(_selectedProfile);

                switch (command)
                {
                    case CommandType.ChangeMode_4:
                        profile.AcousticSignal = AcousticSignalType.On;
                        break;

                    case CommandType.ChangeMode_5:
                        profile.AcousticSignal = AcousticSignalType.Off;
                        break;
                }

                VertoNfcSendConfigViewModel?.StartSendManuellProfile(profile, VertoNfcSendConfigViewModel?.CommandName(command));
                break;

            // Any other command is sent by its type with the base profile.
            default:
                VertoNfcSendConfigViewModel?.StartSendCommand(profile, command);
                break;
        }
    }

    /// <summary>
    /// Runs after a successful send when the OS has its own NFC UI; it unregisters itself, so a
    /// later send triggers it only if ExecuteLockCommand registers it again.
    /// </summary>
    private void ShowInfoAfterFinishing()
    {
        VertoNfcSendConfigViewModel.SuccessfullFinishedAction = null;

        if (!string.IsNullOrWhiteSpace(VertoNfcSendConfigViewModel.InfoAfterFinish))
        {
            // The state and info texts are set on the main thread; without info text nothing
            // changes.
            MainThread.InvokeOnMainThreadAsync(() =>
            {
                CurrentState = StateKey.ShowInfoCommand;
                VertoNfcSendInfoViewModel.Text = VertoNfcSendConfigViewModel.InfoAfterFinish;
                VertoNfcSendInfoViewModel.Title = PrisaRiaResUi.Get("SendConfig_Step3Title");
            });

            // Example: send A at 0 s, then send B at 5 s gives a new id; A's check at 9 s sees a
            // different id and leaves B's info open. The reset also needs the page to be active
            // and still in ShowInfoCommand.
            var currentCommandId = _sendCommandId;
            Task.Run(async () =>
            {
                await Task.Delay(9000);

                if (IsActive && CurrentState == StateKey.ShowInfoCommand && currentCommandId == _sendCommandId)
                {
                    MainThread.InvokeOnMainThreadAsync(() =>
                    {
                        CurrentState = StateKey.SelectCommand;
                    });
                }
            });
        }
    }

    /// <summary>
    /// The only check is that a profile is selected; it also sets or clears ProfileValidationText
    /// so the view shows the same message.
    /// </summary>
    private bool CheckValidation(out List<string>? errorMessages)
    {
        errorMessages = new List<string>();

        bool allCool = true;

        allCool = _selectedProfile is not null;
        if (!allCool)
        {
            var message = PrisaRiaResUi.Get("Execute_ValidateProfile");
            errorMessages.Add(message);
            ProfileValidationText = message;
        }
        else
        {
            ProfileValidationText = string.Empty;
        }

        return allCool;
    }

    /// <summary>
    /// Back is handled here only during SendCommand: the send is cancelled and true is returned;
    /// otherwise false leaves navigation to the caller.
    /// </summary>
    public bool GoBack()
    {
        if (CurrentState == StateKey.SendCommand)
        {
            Cancel();
            return true;
        }

        return false;
    }
}
