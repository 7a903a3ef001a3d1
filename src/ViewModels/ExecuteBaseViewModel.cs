/*
 * Base view model for pages that send a chosen command to a device over NFC. The page moves
 * through three states held in CurrentState: choosing a command, sending it, and showing an info
 * text after the send. ExecuteLockCommand validates the master code and the command type, then
 * hands a ProfileData and the command type to NfcSendConfigViewModel. If the OS shows its own NFC
 * screen, the page stays on the selection state and waits for a success callback. That callback
 * shows the returned info text, then a delayed task switches the page back. Derived classes supply
 * only CurrentProfileType, which decides whether a master code is needed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using CommunityToolkit.Maui.Alerts;
using CommunityToolkit.Maui.Core;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Maui.ApplicationModel;
using DraraRen.Base;
using DraraRen.Interfaces;
using DraraRen.Model;

namespace DraraRen.ViewModels;

public abstract class ExecuteBaseViewModel : BaseViewModel, IBackNavigationSupported
{
    private IGeneralSettingsService _generalSettings;
    private readonly bool _osHasOwnNfcUI;
    private bool _isDevMode;
    private string _currentState;

    /// <summary>
    /// State names compared by GoBack and by the delayed return in ShowInfoAfterFinishing, so views
    /// that bind to CurrentState must use these same strings.
    /// </summary>
    private static class StateKey
    {
        public const string SelectCommand = "SelectCommand";
        public const string SendCommand = "SendCommand";
        public const string ShowInfoCommand = "ShowInfoCommand";
    }

    private CommandType _commandType;
    private string _masterCode;
    private string _masterCodeValidationText;
    private string _commandValidationText;
    /// <summary>
    /// Marks the latest send so the delayed switch back from the info state can tell whether a
    /// newer send has started in the meantime.
    /// </summary>
    private string _sendCommandId = System.Guid.NewGuid().ToString();
    protected abstract ProfileType CurrentProfileType { get; }
    public bool IsDevMode
    {
        get => _isDevMode;
        set => SetProperty(ref _isDevMode, value);
    }

    public CommandType CommandType
    {
        get => _commandType;
        set => SetProperty(ref _commandType, value);
    }

    public string CurrentState
    {
        get => _currentState;
        set => SetProperty(ref _currentState, value);
    }

    public string MasterCode
    {
        get => _masterCode;
        set => SetProperty(ref _masterCode, value);
    }

    public string MasterCodeValidationText
    {
        get => _masterCodeValidationText;
        set => SetProperty(ref _masterCodeValidationText, value);
    }

    public string CommandValidationText
    {
        get => _commandValidationText;
        set => SetProperty(ref _commandValidationText, value);
    }

    public NfcSendConfigViewModel NfcSendConfigViewModel { get; }

    public NfcSendConfigInfoViewModel NfcSendInfoViewModel { get; }

    public ICommand ExecuteCommand => new RelayCommand(ExecuteLockCommand);

    public ICommand CancelCommand => new RelayCommand(Cancel);

    public ExecuteBaseViewModel(IGeneralSettingsService generalSettings,
        NfcSendConfigViewModel nfcSendConfigViewModel,
        INfcVService nfcService)
    {
        _osHasOwnNfcUI = nfcService.OSHasOwnUI;
        NfcSendConfigViewModel = nfcSendConfigViewModel;
        NfcSendInfoViewModel = new NfcSendConfigInfoViewModel();
        CurrentState = StateKey.SelectCommand;

        _generalSettings = generalSettings;
        IsDevMode = _generalSettings.IsDevModeEnabled();
    }

    public override void ExecuteOnAppearing()
    {
        base.ExecuteOnAppearing();

        // Each time the page appears it returns to an empty selection, so a command chosen on a
        // previous visit is not sent again by accident.
        CommandType = CommandType.None;
        CurrentState = StateKey.SelectCommand;
        // Read again on every appearance so a changed developer setting takes effect without
        // rebuilding the view model.
        IsDevMode = _generalSettings.IsDevModeEnabled();
    }

    public override void ExecuteOnNavigated()
    {
        base.ExecuteOnNavigated();

        InternalNavigationStack.Instance.Rebase();
    }

    public override void ExecuteOnDisappearing()
    {
        base.ExecuteOnDisappearing();
        // Leaving the page aborts any NFC send still running.
        NfcSendConfigViewModel?.CancelCommand.Execute(null);
    }

    private void Cancel()
    {
        CurrentState = StateKey.SelectCommand;
        NfcSendConfigViewModel?.CancelCommand.Execute(null);
    }

    private void ExecuteLockCommand()
    {
        // Both checks always run, so the user sees every problem at once and not only the first.
        bool isValid = CheckValidation(out var errorMessages);
        if (!isValid)
        {
            // Joins the messages with blank lines; for example, two errors "A" and "B" give
            // "A\n\nB". FirstOrDefault("") yields an empty string when the list is empty, and no
            // toast is shown then.
            string message = errorMessages.FirstOrDefault("");
            for (int i = 1; i < errorMessages.Count; i++)
            {
                message += "\n\n" + errorMessages[i];
            }

            if (!string.IsNullOrEmpty(message))
                Toast.Make(message, duration: ToastDuration.Long, 14).Show();

            return;
        }

        var profile = new ProfileData
        {
            ProfileType = CurrentProfileType,
            MasterCode = MasterCode,
        };

        // bei Android the OS handling NFC show its own UI, so switching not needed
        if (!_osHasOwnNfcUI)
        {
            // Without an OS NFC screen the page itself switches to the sending view, and Cancel or
            // GoBack returns it to selection.
            CurrentState = StateKey.SendCommand;
        }
        else
        {
            // The callback is set only in this branch, so the info state is reached only when the
            // OS shows its own NFC screen. A new id is created so an older pending switch back is
            // ignored.
            NfcSendConfigViewModel.SuccessfullFinishedAction = ShowInfoAfterFinishing;
            _sendCommandId = Guid.NewGuid().ToString();
        }

        NfcSendConfigViewModel?.StartSendCommand(profile, CommandType);
    }

    private void ShowInfoAfterFinishing()
    {
        // Cleared first so a later success cannot run this handler again unless ExecuteLockCommand
        // sets it again.
        NfcSendConfigViewModel.SuccessfullFinishedAction = null;

        // With an empty or whitespace info text the page simply stays in its current state.
        if (!string.IsNullOrWhiteSpace(NfcSendConfigViewModel.InfoAfterFinish))
        {
            // CurrentState and the info texts are bound to the UI, so they are set on the main
            // thread.
            _ = MainThread.InvokeOnMainThreadAsync(() =>
            {
                CurrentState = StateKey.ShowInfoCommand;
                NfcSendInfoViewModel.Text = NfcSendConfigViewModel.InfoAfterFinish;
                NfcSendInfoViewModel.Title = PrisaRiaResUi.Get("SendConfig_Step3Title");
            });

            // display info for a period and then switch back to send command page
            var commandId = _sendCommandId;
            // The id is captured before the delay. After 9000 ms the page returns to selection
            // only if it is still active, still shows the info, and no newer send has replaced the
            // id.
            Task.Run(async () =>
            {
                await Task.Delay(9000);
                if (IsActive
                    && CurrentState == StateKey.ShowInfoCommand
                    && commandId == _sendCommandId)
                {
                    _ = MainThread.InvokeOnMainThreadAsync(() =>
                    {
                        CurrentState = StateKey.SelectCommand;
                    });
                }
            });
        }
    }

    /// <summary>
    /// Returns true only when a command type is chosen and, for a master profile, the master code
    /// passes IsNumericCode. Each check also sets or clears its validation text for the view, and
    /// adds one message to errorMessages when it fails.
    /// </summary>
    private bool CheckValidation(out List<string> errorMessages)
    {
        errorMessages = new List<string>();
        bool isValid = true;

        // Other profile types do not check the master code at all, so isValid stays true for them.
        if (CurrentProfileType == ProfileType.Master)
        {
            isValid = ValidationUtils.IsNumericCode(MasterCode, false);
            MasterCodeValidationText = isValid ? string.Empty : PrisaRiaResUi.Get("EditProfile_ValidateCode");
            if (!isValid)
                errorMessages.Add(PrisaRiaResUi.Get("EditProfile_ValidateCode"));
        }

        bool isAccessRightSet = CommandType != CommandType.None;
        CommandValidationText = isAccessRightSet ? string.Empty : PrisaRiaResUi.Get("Direct_CommandValid");
        if (!isAccessRightSet)
            errorMessages.Add(PrisaRiaResUi.Get("Direct_CommandValid"));

        return isAccessRightSet && isValid;
    }

    /// <summary>
    /// Returns true after cancelling while a send is shown, and false in every other state, where
    /// the back press is not handled here.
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
