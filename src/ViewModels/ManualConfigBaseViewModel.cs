/*
 * Base view model for pages that build a profile by hand and send it to a device over NFC. It
 * switches between a create state and a send state, held in CurrentState. The constructor creates
 * a fresh ProfileViewModel for the type given by the derived class. ExecuteSendProfile validates
 * that profile and passes its model to NfcSendConfigViewModel. Cancel, GoBack and leaving the page
 * all stop the send through that view model's CancelCommand.
 */
using System.Windows.Input;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using CommunityToolkit.Mvvm.ComponentModel;
using DraraRen.Base;
using DraraRen.Interfaces;
using DraraRen.Model;

namespace DraraRen.ViewModels;

public abstract class ManualConfigBaseViewModel : BaseViewModel, IBackNavigationSupported
{
    private string _currentState;
    private ProfileViewModel _currentProfile;
    private readonly bool _osHasOwnNfcUI;

    private static class StateKey
    {
        public const string CreateProfile = "CreateProfile";
        public const string SendProfile = "SendProfile";
    }

    protected abstract ProfileType CurrentProfileType { get; }
    public string CurrentState
    {
        get => _currentState;
        set => SetProperty(ref _currentState, value);
    }

    public ProfileViewModel CurrentProfile
    {
        get => _currentProfile;
        set => SetProperty(ref _currentProfile, value);
    }

    public NfcSendConfigViewModel NfcSendConfigViewModel { get; }

    public ICommand SendProfileCommand => new Command(ExecuteSendProfile);
    public ICommand CancelCommand => new Command(ExecuteCancel);

    public ManualConfigBaseViewModel(NfcSendConfigViewModel nfcSendConfigViewModel,
        INfcVService nfcService)
    {
        _osHasOwnNfcUI = nfcService.OSHasOwnUI;
        NfcSendConfigViewModel = nfcSendConfigViewModel;
        CurrentState = StateKey.CreateProfile;
        // The profile is created only here, so entries made by the user survive when the page
        // appears again; only the state is reset.
        CreateProfile();
    }

    public override void ExecuteOnAppearing()
    {
        base.ExecuteOnAppearing();
        // Always start in the edit view, even if the page was left during a send.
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
        NfcSendConfigViewModel?.CancelCommand.Execute(null);
    }

    private void CreateProfile()
    {
        CurrentProfile = new ProfileViewModel
        {
            // set type must before SetOptionsToUndefined() because that depends of type
            ProfileType = CurrentProfileType,
        };
        // Puts every option into its undefined state for the type set just above.
        CurrentProfile.SetOptionsToUndefined();
    }


    private void ExecuteSendProfile(object param)
    {
        // An invalid profile sends nothing and leaves the state unchanged.
        bool isValid = CurrentProfile.Validate(false, null, true);
        if (isValid)
        {
            // bei Android the OS handling NFC show its own UI, so switching to manual config page not needed
            if (!_osHasOwnNfcUI)
            {
                CurrentState = StateKey.SendProfile;
            }

            var profileData = CurrentProfile.GetModel();
            // The send starts in both branches; only the page switch depends on whether the OS
            // shows its own NFC screen.
            NfcSendConfigViewModel.StartSendManuellProfile(profileData);
        }
    }

    private void ExecuteCancel(object param)
    {
        CurrentState = StateKey.CreateProfile;
        NfcSendConfigViewModel.CancelCommand.Execute(null);
    }

    /// <summary>
    /// Returns true after cancelling from the send state, and false otherwise, where the back press
    /// is not handled here.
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
