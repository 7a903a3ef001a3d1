/*
 * Base view model for building a new profile by hand and sending it over NFC. The constructor
 * creates one VertoProfileViewModel of the subclass's profile type with every option Undefined.
 * Sending validates it, switches to SendProfile unless the OS has its own NFC UI, and passes its
 * model to the shared send-config view model. Cancel, back during sending, and leaving the page
 * all cancel the send.
 */
using System.Windows.Input;

using DraraRen.Base;
using DraraRen.Controls;
using DraraRen.Interfaces;
using DraraRen.Model;
using CommunityToolkit.Maui.Alerts;

namespace DraraRen.ViewModels;

public abstract class VertoManualConfigBaseViewModel : BaseViewModel, IBackNavigationSupported
{
    /// <summary>
    /// The values CurrentState takes here; GoBack acts only in SendProfile.
    /// </summary>
    private static class StateKey
    {
        public const string CreateProfile    = "CreateProfile";
        public const string SendProfile      = "SendProfile";
    }

    #region Fields

    private readonly bool _osHasOwnNfcUI;

    private readonly ISettingsService _settingsService;

    #endregion

    #region Properties

    private string? _currentState;
    public string? CurrentState
    {
        get => _currentState;
        set
        {
            SetProperty(ref _currentState, value);
        }
    }

    protected abstract ProfileType CurrentProfileType { get; }

    private VertoProfileViewModel? _currentProfile;
    public VertoProfileViewModel? CurrentProfile
    {
        get => _currentProfile;
        set => SetProperty(ref _currentProfile, value);
    }

    public VertoNfcSendConfigViewModel VertoNfcSendConfigViewModel { get; }

    private PasswordEntryView? _password;
    public PasswordEntryView? Password
    {
        get => _password;
        set => SetProperty(ref _password, value);
    }

    private PasswordEntryView? _newPassword1;
    public PasswordEntryView? NewPassword1
    {
        get => _newPassword1;
        set => SetProperty(ref _newPassword1, value);
    }

    /// <summary>
    /// Each get builds a new Command.
    /// </summary>
    public ICommand SendProfileCommand => new Command(ExecuteSendProfile);
    public ICommand CancelCommand => new Command(ExecuteCancel);

    #endregion

    public VertoManualConfigBaseViewModel(VertoNfcSendConfigViewModel nfcSendConfigViewModel,
                                          INfcVService                nfcService,
                                          ISettingsService            settingsService)
    {
        _osHasOwnNfcUI = nfcService.OSHasOwnUI;

        VertoNfcSendConfigViewModel = nfcSendConfigViewModel;
        _settingsService        = settingsService;

        CurrentState = StateKey.CreateProfile;

        // The profile is created only here, so values entered stay across visits; appearing resets
        // only the state.
        CreateProfile();
    }

    public override void ExecuteOnAppearing()
    {
        base.ExecuteOnAppearing();
        CurrentState = StateKey.CreateProfile;
    }

    public override void ExecuteOnNavigated()
    {
        base.ExecuteOnNavigated();
        InternalNavigationStack.Instance.Rebase();
    }

    public override void ExecuteOnDisappearing()
    {
        base.ExecuteOnDisappearing();
        VertoNfcSendConfigViewModel?.CancelCommand.Execute(null);
    }

    private void CreateProfile()
    {
        CurrentProfile = new VertoProfileViewModel(_settingsService, false) { ProfileType = CurrentProfileType };
        // Every option starts Undefined before the user sets any.
        CurrentProfile.SetOptionsToUndefined();
    }

    private void ExecuteSendProfile(object param)
    {
        // An invalid profile leaves the state and the send untouched.
        bool valid = CurrentProfile!.Validate(false, null, true);
        if (valid)
        {
            if (!_osHasOwnNfcUI)
            {
                CurrentState = StateKey.SendProfile;
            }

			ProfileData profile = CurrentProfile.GetModel();
			// Sent without a command name, unlike the named mode commands in
			// VertoExecuteBaseViewModel.
			VertoNfcSendConfigViewModel.StartSendManuellProfile(profile, null);
		}
    }

    private void ExecuteCancel(object param)
    {
        CurrentState = StateKey.CreateProfile;
        VertoNfcSendConfigViewModel!.CancelCommand.Execute(null);
    }

    /// <summary>
    /// During SendProfile, back cancels the send and is consumed (true); otherwise false leaves
    /// navigation to the caller.
    /// </summary>
    public bool GoBack()
    {
        if (CurrentState == StateKey.SendProfile)
        {
            ExecuteCancel(null);

            return true;
        }

        return false;
    }

}
