/*
 * Drives a screen that sends a command or profile data to a lock over NFC, showing a search step,
 * a sending step and a finished step. Each public Start method stores its inputs, picks the
 * matching internal runner as the restart delegate and calls it. The runner resets the texts
 * through InitTextAndData, awaits the lock service on the main thread and reports the outcome to
 * StateReceived. The lock service reports the found tag and the progress through the same
 * StateReceived and ProgressReceived callbacks, passed in via the processor built in the
 * constructor. A run number drops the results of replaced runs. A restart id lets HandleFinished
 * repeat the send after an error dialog or a five-second pause, until a cancel or a new Start
 * changes that id.
 */
using System.Windows.Input;
using CommunityToolkit.Mvvm.Input;
using DraraRen.Base;
using DraraRen.Interfaces;
using DraraRen.Model;
using DraraRen.Services;
using Microsoft.Maui.ApplicationModel;

namespace DraraRen.ViewModels
{
    public class VertoNfcSendConfigViewModel : BaseViewModel
    {
        /// <summary>
        /// Holds a fresh GUID from each Start call and is empty after a cancel. HandleFinished
        /// captures it and restarts only if it is still unchanged and not empty when its dialog or
        /// pause ends, so a restart queued for an earlier send cannot fire.
        /// </summary>
        private string _autoRestartId = "";
        /// <summary>
        /// Each Start method increments this once, and each internal run increments it again and
        /// keeps its own copy. Example: at 4, StartSendProfile raises it to 5 and the runner raises
        /// it to 6 and keeps 6. A run that kept 4 then returns after its await without reporting
        /// anything, and it leaves IsWorking alone.
        /// </summary>
        private int _runNumber;
        public string Instance = Guid.NewGuid().ToString();

        /// <summary>
        /// Values stored in CurrentState: SearchForTag after Started, Sending after TagFound, and
        /// Finished after a result or a cancel.
        /// </summary>
        private static class StateKey
        {
            public const string SearchForTag = "SearchForTag";
            public const string Sending = "Sending";
            public const string Finished = "Finished";
        }

        private string _currentState;
        private NfcResult _nfcResult;
        private ProfileData _profile;
        private CommandType _commandType;
        private bool _isFinished;
        private bool _isCanceled;
        private bool _isSuccess;
        private bool _isError;

        private readonly INfcVertoLockService _nfcLockService;
        private readonly IGeneralSettingsService _generalSettingsService;

        private string _profileNameText;
        private string _currentStepTitle;
        private string _currentStepText;
        /// <summary>
        /// Each Start sets this to true and only ExecuteCancel clears it; HandleFinished restarts
        /// only while it is set.
        /// </summary>
        private bool _autoRestart;
        
        private string _errorMsg;
        private string _successMessage;
        
        private bool _isFingerprint;
        
        private bool _showProfileName;
        private string _subtitle;
        /// <summary>
        /// Static, so every instance of this view model reads and writes the same flag.
        /// </summary>
        private static bool _isWorking;
        
        /// <summary>
        /// Built once with StateReceived and ProgressReceived as callbacks, so the lock service
        /// reports tag and progress steps into this view model. Before each run, InitTextAndData
        /// also loads the step texts into it.
        /// </summary>
        private readonly ProcessorReportInterface _processor;
        /// <summary>
        /// The runner that HandleFinished calls to repeat the send; each Start method sets it to
        /// its matching internal runner.
        /// </summary>
        private System.Action _restartDelegate;
        private string _infoAfterFinish;
        private string _progressText;

        /// <summary>
        /// Step texts for the current profile and command, rebuilt by InitTextAndData.
        /// StateReceived reads Step1 to Step3 from it, so it must be set before the first Started
        /// report.
        /// </summary>
        private NfcSendConfigViewModelHelper.TextContainer _textContainer;

        /// <summary>
        /// Zustand
        /// </summary>
        public string CurrentState
        {
            get => _currentState;
            set => SetProperty(ref _currentState, value);
        }

        /// <summary>
        /// Ergebnis
        /// </summary>
        public NfcResult NfcResult
        {
            get => _nfcResult;
            set => SetProperty(ref _nfcResult, value);
        }
        
        public bool IsFingerprint
        {
            get => _isFingerprint;
            set => SetProperty(ref _isFingerprint, value);
        }

        public bool IsFinished
        {
            get => _isFinished;
            set => SetProperty(ref _isFinished, value);
        }

        public bool IsSuccess
        {
            get => _isSuccess;
            set => SetProperty(ref _isSuccess, value);
        }

        public bool IsCanceled
        {
            get => _isCanceled;
            set => SetProperty(ref _isCanceled, value);
        }

        public bool IsError
        {
            get => _isError;
            set => SetProperty(ref _isError, value);
        }

        public bool ShowProfileName
        {
            get => _showProfileName;
            set => SetProperty(ref _showProfileName, value);
        }

        public string ProfileNameText
        {
            get => _profileNameText;
            set => SetProperty(ref _profileNameText, value);
        }

        public string CurrentStepTitle
        {
            get => _currentStepTitle;
            set => SetProperty(ref _currentStepTitle, value);
        }

        public string CurrentStepText
        {
            get => _currentStepText;
            set => SetProperty(ref _currentStepText, value);
        }

        /// <summary>
        /// Info nach Abschulss des Vorgangs
        /// </summary>
        public string InfoAfterFinish
        {
            get => _infoAfterFinish;
            set => SetProperty(ref _infoAfterFinish, value);
        }
        
        /// <summary>
        /// Fortschritt
        /// </summary>
        public string ProgressText
        {
            get => _progressText;
            set => SetProperty(ref _progressText, value);
        }

        /// <summary>
        /// Gesetzt, solange ein NFC-Vorgang im Gang ist.
        /// </summary>
        public static bool IsWorking
        {
            get => _isWorking;
            set => _isWorking = value;
        }

        /// <summary>
        /// Abbruch-Kommando
        /// </summary>
        public ICommand CancelCommand => new RelayCommand(ExecuteCancel);

        /// <summary>
        /// Aktion welche nach dem Erfolgreichen senden durchgeführt wird. (z.B. Zurücknavigieren)
        /// </summary>
        public Action? SuccessfullFinishedAction { get; set; }

        public VertoNfcSendConfigViewModel(INfcVertoLockService nfcLockService, IGeneralSettingsService generalSettingsService)
        {
            _nfcLockService = nfcLockService;
            _generalSettingsService = generalSettingsService;
            // The callbacks must exist before InitTextAndData runs, because that method reports
            // Started. At this point no profile or command is stored yet, so the first texts come
            // from a null profile and the default command value.
            _processor = new ProcessorReportInterface(StateReceived, ProgressReceived);
            InitTextAndData();
        }

        /// <summary>
        /// Starten
        /// </summary>
        public void StartSendCommand(ProfileData profile, CommandType commandType)
        {
            _profile = profile;
            _commandType = commandType;
            _subtitle = null;
            _autoRestart = true;
            // The new id invalidates any restart that an earlier send still has queued behind a
            // dialog or pause.
            _autoRestartId = Guid.NewGuid().ToString();
            _restartDelegate = StartSendCommandInternal;
            // Any NFC operation still in progress is canceled before the new one starts; its run
            // number is replaced first, so its result is dropped.
            _runNumber++;
            _nfcLockService.Cancel();
            StartSendCommandInternal();
        }

        /// <summary>
        /// Starten
        /// </summary>
        public void StartSendProfile(ProfileData profile)
        {
            // Follows the same sequence as StartSendCommand but sends the stored profile.
            // _commandType keeps its last value, which still feeds the step texts and the name
            // fallback.
            _profile = profile;
            _subtitle = null;
            _autoRestart = true;
            _autoRestartId = Guid.NewGuid().ToString();
            _restartDelegate = StartSendProfileInternal;
            _runNumber++;
            _nfcLockService.Cancel();
            StartSendProfileInternal();
        }
        
        /// <summary>
        /// Starten
        /// </summary>
        public void StartSendManuellProfile(ProfileData profile, string? subtitle = null)
        {
            // The only entry point that sets a subtitle; when the subtitle is not empty, it
            // replaces the profile name line.
            _profile = profile;
            _subtitle = subtitle;
            _autoRestart = true;
            _autoRestartId = Guid.NewGuid().ToString();
            _restartDelegate = StartSendManuellProfileInternal;
            _runNumber++;
            _nfcLockService.Cancel();
            StartSendManuellProfileInternal();
        }
        
        private void StartSendCommandInternal()
        {
            //Init text and button
            InitTextAndData();
            // A run started later replaces this number; this run's result is then stale.
            var runNumber = ++_runNumber;
            
            // Runs the send on the main thread, so property changes and the shared run number are
            // handled from one thread. Stale, canceled and failed runs each leave through the
            // checks below.
            MainThread.BeginInvokeOnMainThread(async () =>
            {   
                try
                {
                    IsWorking = true;
                    //Starten!
                    var vertoResult = await _nfcLockService.SendCommandAsync(_commandType, _profile, _processor);
                    // A later Start or restart has replaced this run, so its result is dropped
                    // silently.
                    if (runNumber != _runNumber)
                        return;
    	            // Errors from a canceled run are not reported, because ExecuteCancel has
    	            // already shown the finished state.
    	            if (vertoResult.HasError && !IsCanceled)
	                {
	                    StateReceived(ProcessState.Error, vertoResult.ErrorMessage);
    	                return;
	                }
    	            // A canceled run reports nothing, even if the lock accepted the command.
    	            if (!IsCanceled)
    	            {
	                    //Finished Success with Info
	                    string info = null;
	                    // For LearnMode, the info is one line under the command name with the
	                    // learn mode state the lock reported.
	                    if (_commandType == CommandType.LearnMode)
	                    {
		                    string onOffStateLearnMode = vertoResult.LearnMode ? PrisaRiaResUi.Get("EditProfile_on_30s") : PrisaRiaResUi.Get("EditProfile_off");
		                    info = PrisaRiaResUi.Get("Command_LearnMode") + ":\n\n          " + onOffStateLearnMode;
	                    }
	                    else if (_commandType == CommandType.None)
	                    {
		                    // The status query (None) builds a multi-line report. It has product
		                    // and firmware, the mode name, learn mode only in Assigned mode, and
		                    // credential revision and sound unless the mode is Undefined. Then
		                    // comes a blank line, bolt state, project id and config counter.
		                    // Example: Shared mode gives product, mode, revision, sound, blank
		                    // line, bolt, project and counter.
		                    string learnModeOnOff = PrisaRiaResUi.Get("Command_LearnMode") + ": " + (vertoResult.LearnMode
			                    ? PrisaRiaResUi.Get("EditProfile_on")
			                    : PrisaRiaResUi.Get("EditProfile_off"));
		                    string soundOnOff = vertoResult.AcousticSignal ? PrisaRiaResUi.Get("EditProfile_on") : PrisaRiaResUi.Get("EditProfile_off");

	                        info = vertoResult.ProductName + " (v" + vertoResult.FirmwareVersion + ")\n";
		                    info += OperatingModeName(vertoResult.OperatingMode);
		                    info += vertoResult.OperatingMode == NfcOperatingModeType.Assigned? "\n" + learnModeOnOff:"";
		                    info += vertoResult.OperatingMode != NfcOperatingModeType.Undefined ? "\n" + PrisaRiaResUi.Get("Direct_CredRev") + ": " +
		                            vertoResult.CredentialRevision.ToString() : "";
		                    info += vertoResult.OperatingMode != NfcOperatingModeType.Undefined
			                    ? "\n" + PrisaRiaResUi.Get("Command_Sound") + ": " + soundOnOff
			                    : "";
	                        info += "\n\n";
	                        info += PrisaRiaResUi.Get("Direct_BoltState") + ": " + BoltStateName(vertoResult.BoltState);
	                        info += "\n" + PrisaRiaResUi.Get("EditProfile_ProjectId") + ": " + vertoResult.ProjectId;
	                        info += "\n" + PrisaRiaResUi.Get("Direct_ConfigCounter") + ": " + vertoResult.ConfigCounter.ToString();
	                    }
	                    
	                    //Dev only
	                    if (_generalSettingsService.IsDevModeEnabled())
	                    {
		                    // Other commands leave info null, so in dev mode the try count is the
		                    // whole text; after a report, it is appended on its own line.
		                    if (info == null)
		                    {
			                    info = $"Try: {vertoResult.RequiredTries}";
		                    }
		                    else
		                    {
			                    info += $"\nTry: {vertoResult.RequiredTries}";
		                    }
	                    }
	                    
	                    // A null info leaves _successMessage empty, so HandleFinished shows no
	                    // info dialog and only pauses before the restart check.
	                    StateReceived(ProcessState.FinishedWithSuccess, info);
	                }
                }
                catch(Exception e)
                {
                    // Exceptions are logged and shown only for the current, uncanceled run;
                    // otherwise they are swallowed.
                    if (!IsCanceled && runNumber == _runNumber)
                    {
                        Log.Base.e(e);
                        StateReceived(ProcessState.Error, e.Message);
                    }
                }
                finally
                {
                    // IsWorking is cleared even on the early return after an error, but not by a
                    // run that a later one replaced.
                    if (runNumber == _runNumber)
                        IsWorking = false;
                }
            });
        }


        /// <summary>
        /// Modes not listed here, including Undefined, show the factory state label.
        /// </summary>
        private string OperatingModeName(NfcOperatingModeType mode)
        {
            return mode switch
            {
                NfcOperatingModeType.Assigned => PrisaRiaResUi.Get("EditProfile_AssignedMode"),
                NfcOperatingModeType.Shared => PrisaRiaResUi.Get("EditProfile_SharedMode"),
                NfcOperatingModeType.SharedUnlimited => PrisaRiaResUi.Get("EditProfile_UnlimitedSharedMode"),
                _ => PrisaRiaResUi.Get("Error_FactoryState")
            };
        }

        /// <summary>
        /// Bolt values not listed here show the general error label.
        /// </summary>
        private string BoltStateName(BoltState boltState)
        {
            return boltState switch
            {
                BoltState.Open => PrisaRiaResUi.Get("BoltState_Open"),
                BoltState.Closed => PrisaRiaResUi.Get("BoltState_Closed"),
                BoltState.Unknown => PrisaRiaResUi.Get("BoltState_Unknown"),
                _ => PrisaRiaResUi.Get("Error")
            };
        }

        /// <summary>
        /// Display name of a command, used as the profile name line when there is neither a profile
        /// name nor a subtitle. ChangeMode_4 and ChangeMode_5 map to the sound on and off labels,
        /// and unlisted commands give an empty string.
        /// </summary>
        public string CommandName(CommandType command)
        {
            return command switch
            {
                CommandType.None => PrisaRiaResUi.Get("Command_LockStatus"),
                CommandType.Reset => PrisaRiaResUi.Get("Command_Reset"),
                CommandType.Close => PrisaRiaResUi.Get("Command_Close"),
                CommandType.Open => PrisaRiaResUi.Get("Command_Open"),
                CommandType.LearnMode => PrisaRiaResUi.Get("Command_LearnMode"),
                CommandType.StartBootloader => PrisaRiaResUi.Get("Command_StartBootloader"),
                CommandType.ChangeMode_1 => PrisaRiaResUi.Get("EditProfile_AssignedMode"),
                CommandType.ChangeMode_2 => PrisaRiaResUi.Get("EditProfile_SharedMode"),
                CommandType.ChangeMode_3 => PrisaRiaResUi.Get("EditProfile_UnlimitedSharedMode"),
                CommandType.ChangeMode_4 => PrisaRiaResUi.Get("Command_SoundOn"),
                CommandType.ChangeMode_5 => PrisaRiaResUi.Get("Command_SoundOff"),
                _ => string.Empty,
            };
        }

        /// <summary>
        /// Same flow as StartSendCommandInternal but sends the stored profile; the success info
        /// holds at most the dev-mode try count.
        /// </summary>
        private void StartSendProfileInternal()
        {
          //Init text and button
            InitTextAndData();
            // A run started later replaces this number; this run's result is then stale.
            var runNumber = ++_runNumber;
            
            MainThread.BeginInvokeOnMainThread(async () =>
            {   
                try
                {
                    IsWorking = true;
                    //Starten!
                    var vertoResult = await _nfcLockService.SendProfileDataAsync(_profile, _processor);
                    if (runNumber != _runNumber)
                        return;
    	            if (vertoResult.HasError && !IsCanceled)
	                {
	                    StateReceived(ProcessState.Error, vertoResult.ErrorMessage);
    	                return;
	                }
    	            if (!IsCanceled)
    	            {
	                    string info = null;
	                    //Dev only
	                    if (_generalSettingsService.IsDevModeEnabled())
	                    {
		                    info = $"Try: {vertoResult.RequiredTries}";
	                    }
	                    
	                    StateReceived(ProcessState.FinishedWithSuccess, info);
	                }
                }
                catch(Exception e)
                {
                    if (!IsCanceled && runNumber == _runNumber)
                    {
                        Log.Base.e(e);
                        StateReceived(ProcessState.Error, e.Message);
                    }
                }
                finally
                {
                    if (runNumber == _runNumber)
                        IsWorking = false;
                }
            });
        }
        
        /// <summary>
        /// Same flow as StartSendProfileInternal but calls the manual profile send of the lock
        /// service.
        /// </summary>
        private void StartSendManuellProfileInternal()
        {
          //Init text and button
            InitTextAndData();
            // A run started later replaces this number; this run's result is then stale.
            var runNumber = ++_runNumber;
            
            MainThread.BeginInvokeOnMainThread(async () =>
            {   
                try
                {
                    IsWorking = true;
                    //Starten!
                    var vertoResult = await _nfcLockService.SendManualProfileDataAsync(_profile, _processor);
                    if (runNumber != _runNumber)
                        return;
    	            if (vertoResult.HasError && !IsCanceled)
	                {
	                    StateReceived(ProcessState.Error, vertoResult.ErrorMessage);
    	                return;
	                }
    	            if (!IsCanceled)
    	            {
	                    string info = null;
	                    //Dev only
	                    if (_generalSettingsService.IsDevModeEnabled())
	                    {
		                    info = $"Try: {vertoResult.RequiredTries}";
	                    }
	                    
	                    StateReceived(ProcessState.FinishedWithSuccess, info);
	                }
                }
                catch(Exception e)
                {
                    if (!IsCanceled && runNumber == _runNumber)
                    {
                        Log.Base.e(e);
                        StateReceived(ProcessState.Error, e.Message);
                    }
                }
                finally
                {
                    if (runNumber == _runNumber)
                        IsWorking = false;
                }
            });
        }

        /// <summary>
        /// Resets the result flags, the name line and the step texts, then reports Started, which
        /// shows step 1 and clears the progress text. The constructor and every run call it,
        /// including auto restarts.
        /// </summary>
        private void InitTextAndData()
        {
            //Init Status
            IsFinished = false;
            IsSuccess = false;
            IsCanceled = false;
            IsError = false;
            
            //Init Steps
            var profileName = _profile?.Name;

            // A null profile gives false.
            IsFingerprint = _profile?.ProfileType == ProfileType.Fingerprint;
            NotifyPropertyChanged(nameof(IsFingerprint));
            
            // A subtitle takes priority. Otherwise the line shows the formatted profile name, or
            // the command name when the name is null or blank.
            if (string.IsNullOrEmpty(_subtitle))
            {
                ProfileNameText = !string.IsNullOrWhiteSpace(profileName) ? 
                    string.Format(PrisaRiaResUi.Get("SendConfig_ProfileName"),  profileName) :
                    CommandName(_commandType);
            }
            else
            {
                ProfileNameText = _subtitle;
            }
            
            // The step texts are also handed to the processor, which the lock service receives
            // with every send call.
            _textContainer = NfcSendConfigViewModelHelper.GetTextForSteps(_profile, _commandType);
            _processor.OsUIStep1Text = _textContainer.Step1;
            _processor.OsUIStep2Text = _textContainer.Step2;
            _processor.OsUIStepSuccessText = _textContainer.Step3;
            
            // Step4 is not shown as a step; it becomes the text for after the send ends.
            InfoAfterFinish = _textContainer.Step4;

            StateReceived(ProcessState.Started, String.Empty);
        }

        /// <summary>
        /// Cancels from the UI without going through StateReceived or HandleFinished, so no dialog
        /// or restart follows from it. Because IsCanceled is set, a run that returns later reports
        /// nothing, but its finally block still clears IsWorking.
        /// </summary>
        private void ExecuteCancel()
        {
            IsCanceled = true;
            IsSuccess = false;
            _autoRestart = false;
            _autoRestartId = string.Empty;
            CurrentStepText = PrisaRiaResUi.Get("SendConfig_Cancel_Step3");
            NfcResult = NfcResult.Canceled;
            CurrentState = StateKey.Finished;
            _nfcLockService.Cancel();
        }

        /// <summary>
        /// The central state handler, called by the runners and by the lock service through the
        /// processor. It sets the flags and texts each view state needs; Finished and unknown
        /// states change nothing.
        /// </summary>
        private void StateReceived(ProcessState state, string msg)
        {
            switch (state)
            {
                // Started clears every result flag, IsCanceled included, so a restarted run is not
                // treated as canceled.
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
                    ProgressReceived(0);
                    break;
                    
                case ProcessState.TagFound:
                    IsFinished = false;
                    IsError = false;

                    CurrentState = StateKey.Sending;
                    CurrentStepTitle = PrisaRiaResUi.Get("SendConfig_Step2Title");
                    CurrentStepText = _textContainer.Step2;
                    ShowProfileName = false;
                    NfcResult = NfcResult.None;
                    // A found tag shows 20 percent; any later values come from the service through
                    // ProgressReceived.
                    ProgressReceived(20);
                    
                    break;
                    
                case ProcessState.FinishedWithSuccess:
                {
	                IsFinished = true;
	                IsError = false;
	                    
                    CurrentState = StateKey.Finished;
                    CurrentStepTitle = PrisaRiaResUi.Get("SendConfig_Step3Title");
                    CurrentStepText = _textContainer.Step3;
                    ShowProfileName = false;
                    NfcResult = NfcResult.Success;
	                IsSuccess = true;
	                // Only stored here; HandleFinished reads it when its queued work runs.
	                _successMessage = msg;
	                HandleFinished();
                    break;
                }

                case ProcessState.Error:
                {
	                IsFinished = true;
	                IsError = true;
	                    
                    CurrentState = StateKey.Finished;
                    NfcResult = NfcResult.Failed;
                    CurrentStepTitle = PrisaRiaResUi.Get("SendConfig_Step3Title");
                    _errorMsg = msg;
                    CurrentStepText = _errorMsg;
                    ShowProfileName = false;
					HandleFinished();
				    break;
                }

                // A cancel reported by the service also sets IsError and clears the success
                // message. Unlike ExecuteCancel, it keeps auto restart on, so HandleFinished
                // repeats the send after the five-second pause.
                case ProcessState.Canceled:
                {
                    IsFinished = true;
                    IsError = true;
                    
                    CurrentState = StateKey.Finished;
                    NfcResult = NfcResult.Canceled;
                    CurrentStepTitle = PrisaRiaResUi.Get("SendConfig_Step3Title");
                    // Uses a different text key from the one ExecuteCancel shows.
                    CurrentStepText = PrisaRiaResUi.Get("SendConfig_Canceled_Step3");
                    ShowProfileName = false;
                    
                    _successMessage = null;
                    
                    HandleFinished();
                    break;
                }

                case ProcessState.Finished:
                default:
                    break;
            }
        }

        /// <summary>
        /// Zero clears the text instead of showing 0%; any other value shows as, for example, 20%.
        /// </summary>
        private void ProgressReceived(int percent)
        {
            if (percent == 0)
            {
                ProgressText = string.Empty;
                return;
            }
            
            ProgressText = "" + percent + "%";
        }


        /// <summary>
        /// Runs for every result state. It clears the progress, queues the dialog and restart check
        /// on the main thread, and invokes SuccessfullFinishedAction without waiting for them.
        /// </summary>
        private void HandleFinished()
        {
            ProgressReceived(0);
            
            // Captured now, so the queued work can tell whether a cancel or a new Start happened
            // in the meantime.
            var currentAutoRestartId = _autoRestartId;
            var success = NfcResult.Success == NfcResult;

            // An error shows a dialog and checks for a restart as soon as the dialog is closed.
            // errorMsg is copied first, so a later error cannot change the text shown.
            if (NfcResult == NfcResult.Failed && !IsCanceled)
            {
	            var errorMsg = _errorMsg;
	            MainThread.BeginInvokeOnMainThread(async () =>
	            {
					await Microsoft.Maui.Controls.Application.Current.MainPage.DisplayAlert(PrisaRiaResUi.Get("Error"), errorMsg, PrisaRiaResUi.Get("OK"));
					// Restart only if auto restart is still on and no cancel or new start happened
					// while the error dialog was open; ExecuteCancel sets the id to empty, which
					// fails the last check. Still on the main thread, so a cancel cannot slip in
					// between the check and the restart.
					if (_autoRestart && currentAutoRestartId == _autoRestartId && !string.IsNullOrEmpty(_autoRestartId))
					{
						_restartDelegate();
					}
				});
            }
            else
            {
                // Covers success and a cancel reported by the service: an optional info dialog,
                // then a five-second pause before the restart check. _successMessage is read when
                // this work runs, not when it is queued.
                MainThread.BeginInvokeOnMainThread(async () =>
                {
					if (!string.IsNullOrEmpty(_successMessage))
					{
						await Microsoft.Maui.Controls.Application.Current.MainPage.DisplayAlert(PrisaRiaResUi.Get("Info"), _successMessage, PrisaRiaResUi.Get("OK"));
					}
					
					await Task.Delay(5000);
					if (_autoRestart && currentAutoRestartId == _autoRestartId && !string.IsNullOrEmpty(_autoRestartId))
					{
						_restartDelegate();
					}
				});
            }
            
            // Runs only after a successful send, right after the work above is queued, so it does
            // not wait for the dialog or the pause. The auto restart still follows unless the id
            // changes first.
            if (success)
            {
                SuccessfullFinishedAction?.Invoke();
            }
        }
    }
}
