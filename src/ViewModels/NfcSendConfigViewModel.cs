/*
 * Sends profile data or a command over NFC through the injected service and shows its progress as
 * bindable state. A start method stores the profile and a restart delegate, makes any earlier run
 * stale, cancels the service and runs its Internal method. That method resets the texts and posts
 * the send to the main thread. Progress reports from the processor and the final result both pass
 * through StateReceived, which maps a ProcessState to titles, texts and flags and calls
 * HandleFinished on every end state. HandleFinished shows an alert and then repeats the same send
 * through the restart delegate, until ExecuteCancel or a new start clears or replaces
 * _autoRestartId.
 */
using CommunityToolkit.Mvvm.Input;
using System.Windows.Input;
using DraraRen.Base;
using DraraRen.Interfaces;
using DraraRen.Model;
using DraraRen.Services;

namespace DraraRen.ViewModels
{
    public class NfcSendConfigViewModel : BaseViewModel
    {
        #region Members

        /// <summary>
        /// Values CurrentState takes: StateReceived sets SearchForTag on Started, Sending on
        /// TagFound, and Finished on success, error and cancel; ExecuteCancel also sets Finished.
        /// </summary>
        private static class StateKey
        {
            public const string SearchForTag = "SearchForTag";
            public const string Sending = "Sending";
            public const string Finished = "Finished";
        }

        private string _currentState;
        /// <summary>
        /// Token of the current auto-restart chain. Each start method assigns a new GUID and
        /// ExecuteCancel empties it. Restarts through _restartDelegate keep the same value, so the
        /// chain goes on until one of those two changes it.
        /// </summary>
        private string _autoRestartId = "";
        /// <summary>
        /// Generation counter for sends. Each start method increments it once, and each Internal
        /// method increments it again and captures the result. Example: at 4, StartSendCommand
        /// raises it to 5 and StartSendCommandInternal to 6, so run 6 is current. An automatic
        /// restart makes it 7, and run 6 finishing late then drops its result.
        /// </summary>
        private int _runNumber;
        private NfcResult _nfcResult = NfcResult.None;
        /// <summary>
        /// Null until a start method runs; the constructor's InitTextAndData sees null and so gets
        /// empty step texts and no profile name.
        /// </summary>
        private ProfileData? _profile;
        /// <summary>
        /// Read only for fingerprint profiles when choosing step texts, and passed to
        /// SendCommandAsync.
        /// </summary>
        private CommandType _commandType = CommandType.None;

        private bool _isFinished;
        private bool _isCanceled;
        private bool _isSuccess;
        private bool _isError;

        private readonly INfcTaLockService _nfcLockService;
        private readonly IGeneralSettingsService _generalSettingsService;
        /// <summary>
        /// Forwards every state report it gets to StateReceived and receives new step texts on each
        /// InitTextAndData.
        /// </summary>
        private readonly ProcessorReportInterface _processor;

        private string _profileNameText;
        private string _currentStepTitle;
        private string _currentStepText;

        private bool _autoRestart;
        /// <summary>
        /// Internal method of the last start method; HandleFinished invokes it to repeat the same
        /// kind of send with the current _profile and _commandType.
        /// </summary>
        private Action? _restartDelegate;

        private string? _errorMsg;
        /// <summary>
        /// Set on success to the dev-mode try text or null, and cleared on Canceled; when non-empty
        /// HandleFinished shows it before the restart delay.
        /// </summary>
        private string? _successMessage;
        private bool _isFingerprint;

        // Flags für Sichtbarkeit
        private bool _showProfileName;

        /// <summary>
        /// Static, so every instance of this view model shares it. Each send sets it, and clears it
        /// in its finally only while that run is still current.
        /// </summary>
        private static bool _isWorking = false;

        private string? _infoAfterFinish;

        /// <summary>
        /// StateReceived reads Step1 to Step3 from it, so InitTextAndData must assign it before
        /// raising Started.
        /// </summary>
        private NfcSendConfigViewModelHelper.TextContainer _textContainer;

        public string Instance = Guid.NewGuid().ToString();
        #endregion

        #region Properties

        public string CurrentState
        {
            get => this._currentState;
            set => this.SetProperty(ref _currentState, value);
        }

        public NfcResult NfcResult
        {
            get => this._nfcResult;
            set => this.SetProperty(ref _nfcResult, value);
        }

        public bool IsFingerprint
        {
            get => this._isFingerprint;
            set => this.SetProperty(ref _isFingerprint, value);
        }

        public bool IsFinished
        {
            get => this._isFinished;
            set => this.SetProperty(ref _isFinished, value);
        }

        public bool IsSuccess
        {
            get => this._isSuccess;
            set => this.SetProperty(ref _isSuccess, value);
        }

        public bool IsCanceled
        {
            get => this._isCanceled;
            set => this.SetProperty(ref _isCanceled, value);
        }


        public bool IsError
        {
            get => this._isError;
            set => this.SetProperty(ref _isError, value);
        }

        public bool ShowProfileName
        {
            get => this._showProfileName;
            set => this.SetProperty(ref _showProfileName, value);
        }

        public string ProfileNameText
        {
            get => this._profileNameText;
            set => this.SetProperty(ref _profileNameText, value);
        }

        public string CurrentStepTitle
        {
            get => this._currentStepTitle;
            set => this.SetProperty(ref _currentStepTitle, value);
        }

        public string CurrentStepText
        {
            get => this._currentStepText;
            set => this.SetProperty(ref _currentStepText, value);
        }

        public string? InfoAfterFinish
        {
            get => this._infoAfterFinish;
            set => this.SetProperty(ref _infoAfterFinish, value);
        }


        /// <summary>
        /// Exposes the shared static flag, so a read reflects a send from any instance and a write
        /// affects all of them.
        /// </summary>
        public static bool IsWorking
        {
            get => _isWorking;
            set => _isWorking = value;
        }

        #endregion

        #region Commands

        /// <summary>
        /// Expression-bodied, so each read of the property creates a new RelayCommand wrapping
        /// ExecuteCancel.
        /// </summary>
        public ICommand CancelCommand => new RelayCommand(this.ExecuteCancel);

        /// <summary>
        /// Invoked by HandleFinished right after a successful finish, before the alert and the
        /// restart delay run.
        /// </summary>
        public Action? SuccessfullFinishedAction { get; set; }

        #endregion

        #region Constructor

        public NfcSendConfigViewModel(INfcTaLockService nfcLockService, IGeneralSettingsService generalSettingsService)
        {
            _nfcLockService = nfcLockService;
            _generalSettingsService = generalSettingsService;
            _processor = new ProcessorReportInterface((state, msg) => StateReceived(state, msg));

            // With _profile still null this fills empty texts, clears all flags and raises
            // Started, so bindings begin in SearchForTag.
            InitTextAndData();
        }

        #endregion

        #region Init Methods

        /// <summary>
        /// Starts an auto-restarting send of commandType for profile; later finishes repeat this
        /// command until cancelled or replaced.
        /// </summary>
        public void StartSendCommand(ProfileData profile, CommandType commandType)
        {
            _profile = profile;
            _commandType = commandType;

            _autoRestart = true;
            _autoRestartId = Guid.NewGuid().ToString();
            _restartDelegate = StartSendCommandInternal;
            // Cancelling here may make the previous transfer fail or return, at once or late. Its
            // run number is replaced first, so its result is dropped, although InitTextAndData in
            // the new run resets IsCanceled.
            _runNumber++;
            _nfcLockService.Cancel();

            StartSendCommandInternal();
        }

        /// <summary>
        /// Sends the saved profile. _commandType is reset, so GetFlowType does not read a command
        /// an earlier StartSendCommand left for fingerprint profiles.
        /// </summary>
        public void StartSendProfile(ProfileData profile)
        {
            _profile = profile;
            _commandType = CommandType.None;

            _autoRestart = true;
            _autoRestartId = Guid.NewGuid().ToString();
            // Restarts from HandleFinished call StartSendProfileInternal, which reuses this
            // profile without cancelling the service again.
            _restartDelegate = StartSendProfileInternal;
            _runNumber++;
            _nfcLockService.Cancel();

            StartSendProfileInternal();
        }

        /// <summary>
        /// Same sequence as StartSendProfile, but it sends and restarts through the manual-profile
        /// methods.
        /// </summary>
        public void StartSendManuellProfile(ProfileData profile)
        {
            _profile = profile;
            _commandType = CommandType.None;

            _autoRestart = true;
            _autoRestartId = Guid.NewGuid().ToString();
            _restartDelegate = StartSendManuellProfileInternal;
            _runNumber++;
            _nfcLockService.Cancel();

            StartSendManuellProfileInternal();
        }

        /// <summary>
        /// Does not cancel the service or change _autoRestartId, so a restart from HandleFinished
        /// continues the same chain under a new run number.
        /// </summary>
        private void StartSendCommandInternal()
        {
            // Raises Started before the run number is taken, so the UI shows the search step at
            // once.
            this.InitTextAndData();
            // A run started later replaces this number; this run's result is then stale.
            var runNumber = ++_runNumber;

            MainThread.BeginInvokeOnMainThread(async () =>
            {
                try
                {
                    _isWorking = true;

                    var result = await _nfcLockService.SendCommandAsync(_commandType, _profile, _processor);
                    // A newer send has begun, so this result must not overwrite its state; finally
                    // still runs but leaves _isWorking to the newer run.
                    if (runNumber != _runNumber)
                        return;

                    // Once ExecuteCancel has set IsCanceled, both branches are skipped, since
                    // ExecuteCancel has already shown the cancel state.
                    if (result.HasError && !this.IsCanceled)
                        this.StateReceived(ProcessState.Error, result.ErrorMessage);
                    else if (!this.IsCanceled)
                    {
                        string? msg = null;
                        // In dev mode, RequiredTries 3 gives "Try: 3", which HandleFinished shows
                        // in an alert; otherwise msg stays null and no alert appears.
                        if (_generalSettingsService.IsDevModeEnabled())
                            msg = $"Try: {result.RequiredTries}";
                        this.StateReceived(ProcessState.FinishedWithSuccess, msg);
                    }
                        
                }
                catch (Exception ex)
                {
                    // Exceptions of a cancelled or stale run are swallowed without logging or a
                    // state change.
                    if(!this.IsCanceled && runNumber == _runNumber)
                    {
                        DraraRen.Base.Log.Base.e(ex);
                        this.StateReceived(ProcessState.Error, ex.Message);
                    }                   
                }
                finally
                {
                    // Example: run 6 ending after run 7 has started sees 6 != 7 and keeps
                    // _isWorking true for run 7.
                    if (runNumber == _runNumber)
                        _isWorking = false;
                }
            });
        }

        /// <summary>
        /// Same flow as StartSendCommandInternal, but it sends the profile data without a command.
        /// </summary>
        private void StartSendProfileInternal()
        {
            this.InitTextAndData();
            // A run started later replaces this number; this run's result is then stale.
            var runNumber = ++_runNumber;

            MainThread.BeginInvokeOnMainThread(async () =>
            {
                try
                {
                    _isWorking = true;

                    var result = await _nfcLockService.SendProfileDataAsync(_profile, _processor);
                    if (runNumber != _runNumber)
                        return;

                    if (result.HasError && !this.IsCanceled)
                        this.StateReceived(ProcessState.Error, result.ErrorMessage);
                    else if (!this.IsCanceled)
                    {
                        string? msg = null;
                        if (_generalSettingsService.IsDevModeEnabled())
                            msg = $"Try: {result.RequiredTries}";
                        this.StateReceived(ProcessState.FinishedWithSuccess, msg);
                    }
                }
                catch (Exception ex)
                {
                    if (!this.IsCanceled && runNumber == _runNumber)
                    {
                        DraraRen.Base.Log.Base.e(ex);
                        this.StateReceived(ProcessState.Error, ex.Message);
                    }
                }
                finally
                {
                    if (runNumber == _runNumber)
                        _isWorking = false;
                }
            });
        }

        /// <summary>
        /// Same flow again, using SendManuellProfileDataAsync.
        /// </summary>
        private void StartSendManuellProfileInternal()
        {
            this.InitTextAndData();
            // A run started later replaces this number; this run's result is then stale.
            var runNumber = ++_runNumber;

            MainThread.BeginInvokeOnMainThread(async () =>
            {
                try
                {
                    _isWorking = true;

                    var result = await _nfcLockService.SendManuellProfileDataAsync(_profile, _processor);
                    if (runNumber != _runNumber)
                        return;

                    if (result.HasError && !this.IsCanceled)
                        this.StateReceived(ProcessState.Error, result.ErrorMessage);
                    else if (!this.IsCanceled)
                    {
                        string? msg = null;
                        if (_generalSettingsService.IsDevModeEnabled())
                            msg = $"Try: {result.RequiredTries}";
                        this.StateReceived(ProcessState.FinishedWithSuccess, msg);
                    }
                }
                catch (Exception ex)
                {
                    if (!this.IsCanceled && runNumber == _runNumber)
                    {
                        DraraRen.Base.Log.Base.e(ex);
                        this.StateReceived(ProcessState.Error, ex.Message);
                    }
                }
                finally
                {
                    if (runNumber == _runNumber)
                        _isWorking = false;
                }
            });
        }

        /// <summary>
        /// Resets the bindable state for a new attempt from the current _profile and _commandType,
        /// and hands the step texts to the processor before raising Started.
        /// </summary>
        private void InitTextAndData()
        {
            this.IsFinished = false;
            this.IsSuccess = false;
            this.IsCanceled = false;
            this.IsError = false;

            var name = _profile?.Name;

            // False when _profile is null, since the null-conditional then yields null rather than
            // Fingerprint.
            this.IsFingerprint = _profile?.ProfileType == ProfileType.Fingerprint;
            NotifyPropertyChanged(nameof(IsFingerprint));

            // Empty when the profile or its name is null or whitespace; otherwise the name is
            // inserted into the SendConfig_ProfileName format.
            this.ProfileNameText = !String.IsNullOrWhiteSpace(name) ? string.Format(PrisaRiaResUi.Get("SendConfig_ProfileName"), name) : string.Empty;


            _textContainer = NfcSendConfigViewModelHelper.GetTextForSteps(_profile, _commandType);

            this._processor.OsUIStep1Text = _textContainer.Step1;
            this._processor.OsUIStep2Text = _textContainer.Step2;
            this._processor.OsUIStepSuccessText = _textContainer.Step3;
            // The helper uses the Android texts, which never set Step4, so InfoAfterFinish is
            // empty for every flow.
            this.InfoAfterFinish = _textContainer.Step4;

            // Must follow the _textContainer assignment, because Started reads Step1 from it.
            StateReceived(ProcessState.Started, string.Empty);
        }

        #endregion

        #region Command Executions

        /// <summary>
        /// Shows the cancel state directly instead of through StateReceived, so HandleFinished, its
        /// alert and SuccessfullFinishedAction do not run. IsFinished and IsError keep their
        /// previous values.
        /// </summary>
        private void ExecuteCancel()
        {
            // Set before the service is cancelled, so a result or exception that the cancellation
            // produces is ignored by the send lambda's IsCanceled checks.
            this.IsCanceled = true;

            this.IsSuccess = false;
            // HandleFinished checks both values, and an empty id also blocks a restart already
            // waiting behind an alert or the delay.
            this._autoRestart = false;
            _autoRestartId = String.Empty;
            CurrentStepText = PrisaRiaResUi.Get("SendConfig_Cancel_Step3");
            this.NfcResult = NfcResult.Canceled;
            this.CurrentState = StateKey.Finished;

            this._nfcLockService.Cancel();
        }

        #endregion

        #region State Management

        /// <summary>
        /// Called from the processor callback, from InitTextAndData and from the send lambdas.
        /// FinishedWithSuccess, Error and Canceled each end in HandleFinished; other states change
        /// nothing.
        /// </summary>
        private void StateReceived(ProcessState state, string msg)
        {
            switch (state)
            {
                // Repeats the flag reset of InitTextAndData, so a Started report from the
                // processor clears the flags as well.
                case ProcessState.Started:
                    IsFinished = false;
                    IsSuccess = false;
                    IsCanceled = false;
                    IsError = false;

                    CurrentState = StateKey.SearchForTag;
                    CurrentStepText = _textContainer.Step1;
                    CurrentStepTitle = PrisaRiaResUi.Get("SendConfig_Step1Title");
                    ShowProfileName = true;

                    NfcResult = NfcResult.None;
                    break;
                // IsCanceled and IsSuccess are left as they are.
                case ProcessState.TagFound:
                    IsFinished = false;
                    IsError = false;
                    CurrentState = StateKey.Sending;
                    CurrentStepTitle = PrisaRiaResUi.Get("SendConfig_Step2Title");

                    CurrentStepText = _textContainer.Step2;
                    ShowProfileName = false;

                    NfcResult = NfcResult.None;
                    break;
                case ProcessState.FinishedWithSuccess:
                    IsFinished = true;
                    IsError = false;
                    this.CurrentState = StateKey.Finished;
                    CurrentStepTitle = PrisaRiaResUi.Get("SendConfig_Step3Title");
                    CurrentStepText = _textContainer.Step3;
                    ShowProfileName = false;

                    NfcResult = NfcResult.Success;
                    IsSuccess = true;
                    _successMessage = msg;
                    HandleFinished();
                    break;
                case ProcessState.Error:
                    IsFinished = true;
                    IsError = true;
                    this.CurrentState = StateKey.Finished;
                    NfcResult = NfcResult.Failed;
                    CurrentStepTitle = PrisaRiaResUi.Get("SendConfig_Step3Title");
                    // A null msg adds nothing, as C# concatenation treats null as empty, so only
                    // the prefix text is shown.
                    _errorMsg = PrisaRiaResUi.Get("SendConfig_Error_Step3") + msg;
                    CurrentStepText = _errorMsg;
                    ShowProfileName = false;
                    HandleFinished();
                    break;
                // Sets IsError but gives NfcResult.Canceled, so HandleFinished takes its non-error
                // branch. There it shows no alert, because _successMessage is cleared, and
                // restarts after the delay if auto-restart is still on.
                case ProcessState.Canceled:
                    IsFinished = true;
                    IsError = true;
                    this.CurrentState = StateKey.Finished;
                    NfcResult = NfcResult.Canceled;
                    CurrentStepTitle = PrisaRiaResUi.Get("SendConfig_Step3Title");
                    CurrentStepText = PrisaRiaResUi.Get("SendConfig_Canceled_Step3");
                    ShowProfileName = false;
                    _successMessage = null;
                    HandleFinished();
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Schedules the follow-up on the main thread and returns at once. A failure gets an error
        /// alert and an immediate restart; any other end gets an optional message alert, a 5000 ms
        /// wait and then a restart.
        /// </summary>
        private void HandleFinished()
        {
            // Captured now, so the restart scheduled here is skipped if a new start or
            // ExecuteCancel changes the id before it fires.
            var currentAutoRestartId = _autoRestartId;

            var isSuccess = this.NfcResult == NfcResult.Success;



            // A failure after a cancel takes the other branch, so no error dialog appears.
            if (this.NfcResult == NfcResult.Failed && !this.IsCanceled)
            {
                // Copied before dispatch, so a later failure cannot change the text of this alert.
                var msg = _errorMsg;
                MainThread.BeginInvokeOnMainThread(async () =>
                {
                    await Application.Current.MainPage
                        .DisplayAlert(PrisaRiaResUi.Get("Error"), msg, PrisaRiaResUi.Get("OK"));

                    // The restart runs only after the user has dismissed the error dialog, so the
                    // next attempt does not start while the alert is still on screen. It runs on
                    // the main thread, as the rest of this continuation, so InitTextAndData sets
                    // the bound texts there and a cancel cannot slip in between.
                    if (_autoRestart
                        && currentAutoRestartId == _autoRestartId && !String.IsNullOrEmpty(_autoRestartId))
                        _restartDelegate?.Invoke();
                });
            }
            else
                MainThread.BeginInvokeOnMainThread(async () =>
                {
                    // Example: with dev mode on and RequiredTries 2, the alert shows "Try: 2", and
                    // the 5000 ms wait starts only after it is dismissed.
                    if (!String.IsNullOrEmpty(this._successMessage))
                        await Application.Current.MainPage
                         .DisplayAlert(string.Empty, this._successMessage, PrisaRiaResUi.Get("OK"));

                    await Task.Delay(5000);

                    // Checked after the wait, so cancelling or starting anew during those 5000 ms
                    // stops this restart.
                    if (_autoRestart
                        && currentAutoRestartId == _autoRestartId && !String.IsNullOrEmpty(_autoRestartId))
                        _restartDelegate?.Invoke();
                });

            // Runs synchronously, before any alert or restart scheduled above.
            if (isSuccess)
                SuccessfullFinishedAction?.Invoke();
        }

        #endregion
    }

    #region Helper

    /// <summary>
    /// Chooses the step texts for a send from the profile type and the command type.
    /// </summary>
    internal static class NfcSendConfigViewModelHelper
    {
        private enum FlowType
        {
            Flow1, // add profile
            Flow2, // add fingerprint
            Flow3, // add user
            Flow4, // remove user
        }

        /// <summary>
        /// Step1 to Step3 feed the SearchForTag, Sending and Finished step texts, and Step4 becomes
        /// InfoAfterFinish; unset steps stay empty strings.
        /// </summary>
        public class TextContainer
        {
            public string Step1 { get; set; } = String.Empty;
            public string Step2 { get; set; } = String.Empty;
            public string Step3 { get; set; } = String.Empty;
            public string Step4 { get; set; } = String.Empty;
        }

        /// <summary>
        /// A null profile yields four empty strings, which is what the view model's constructor
        /// receives.
        /// </summary>
        public static TextContainer GetTextForSteps(ProfileData? profile, CommandType commandType)
        {
            if (profile == null)
                return new TextContainer();

            var f = GetFlowType(profile, commandType);

            return GetTextForSteps(f);
        }

        /// <summary>
        /// Example: a fingerprint profile with RemoveAdmin gives Flow4 and with CommandType.None
        /// gives Flow2; any other profile type gives Flow1, whatever the command.
        /// </summary>
        private static FlowType GetFlowType(ProfileData? profile, CommandType commandType)
        {
            if (profile?.ProfileType == ProfileType.Fingerprint)
            {
                switch (commandType)
                {
                    case CommandType.AddUser:
                    case CommandType.AddAdmin:
                        return FlowType.Flow3;

                    case CommandType.RemoveUser:
                    case CommandType.RemoveAdmin:
                        return FlowType.Flow4;

                    default:
                        return FlowType.Flow2;
                }
            }
            else
                return FlowType.Flow1;
        }

        /// <summary>
        /// Always returns the Android texts, whatever the platform.
        /// </summary>
        private static TextContainer GetTextForSteps(FlowType flowType)
        {
            return GetTextForStepsForAndroid(flowType);
        }

        /// <summary>
        /// Fills Step1 and Step2 for every flow and, unlike the Android variant, also Step4 for
        /// Flow3 and Flow4.
        /// </summary>
        private static TextContainer GetTextForStepsForiOs(FlowType flowType)
        {
            var text = new TextContainer();
            switch (flowType)
            {
                case FlowType.Flow1:
                    text.Step1 = PrisaRiaResUi.Get("SendConfig_Text1");
                    text.Step2 = PrisaRiaResUi.Get("SendConfig_Text2");
                    break;
                case FlowType.Flow2:
                    text.Step1 = PrisaRiaResUi.Get("SendConfig_Text4");
                    text.Step2 = PrisaRiaResUi.Get("SendConfig_Text2");
                    break;
                case FlowType.Flow3:
                    text.Step1 = PrisaRiaResUi.Get("SendConfig_Text4");
                    text.Step2 = PrisaRiaResUi.Get("SendConfig_Text2");
                    text.Step3 = PrisaRiaResUi.Get("SendConfig_Text5");
                    text.Step4 = PrisaRiaResUi.Get("SendConfig_Text11");
                    break;
                case FlowType.Flow4:
                    text.Step1 = PrisaRiaResUi.Get("SendConfig_Text4");
                    text.Step2 = PrisaRiaResUi.Get("SendConfig_Text2");
                    text.Step3 = PrisaRiaResUi.Get("SendConfig_Text6");
                    text.Step4 = PrisaRiaResUi.Get("SendConfig_Text12");
                    break;
            }

            return text;
        }

        /// <summary>
        /// Step4 is never set, and Step3 only for Flow3 and Flow4, so Flow1 and Flow2 show an empty
        /// text in the Finished state.
        /// </summary>
        private static TextContainer GetTextForStepsForAndroid(FlowType flowType)
        {
            var text = new TextContainer();
            switch (flowType)
            {
                case FlowType.Flow1:
                    text.Step1 = PrisaRiaResUi.Get("SendConfig_Text7");
                    text.Step2 = PrisaRiaResUi.Get("SendConfig_Text8");
                    break;
                case FlowType.Flow2:
                    text.Step1 = PrisaRiaResUi.Get("SendConfig_Text10");
                    text.Step2 = PrisaRiaResUi.Get("SendConfig_Text8");
                    break;
                case FlowType.Flow3:
                    text.Step1 = PrisaRiaResUi.Get("SendConfig_Text10");
                    text.Step2 = PrisaRiaResUi.Get("SendConfig_Text8");
                    text.Step3 = PrisaRiaResUi.Get("SendConfig_Text11");
                    break;
                case FlowType.Flow4:
                    text.Step1 = PrisaRiaResUi.Get("SendConfig_Text10");
                    text.Step2 = PrisaRiaResUi.Get("SendConfig_Text8");
                    text.Step3 = PrisaRiaResUi.Get("SendConfig_Text12");
                    break;
            }

            return text;
        }

    }

    #endregion
}
