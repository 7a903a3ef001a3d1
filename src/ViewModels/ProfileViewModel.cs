/*
 * Holds the editable state of one profile for the UI, filled from a ProfileData by LoadFromModel
 * and turned back into one by GetModel, with each property setter going through SetProperty. The
 * auto-close and auto-open pickers are coupled with the pincode and fingerprint operating modes. A
 * positive auto-close time forces the fixed or assigned mode, and a positive auto-open time forces
 * the free or shared mode. Each mode change resets the timer that does not fit the new mode.
 * Validate writes per-field error texts, adds default-code warnings through CheckWarnings, and
 * shows the collected errors in one toast.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DraraRen.Base;
using CommunityToolkit.Maui.Alerts;
using CommunityToolkit.Maui.Core;
using DraraRen.Model;

namespace DraraRen.ViewModels
{
    public class ProfileViewModel : BaseViewModel
    {
        private CommandType _commandType;
        /// <summary>
        /// Written only by LoadFromModel. The Id property is read-only, so the identity comes from
        /// the loaded ProfileData and GetModel copies it back unchanged.
        /// </summary>
        private string _id;
        private string _profileName;
        private string _newMasterCode;
        private string _fixCode;
        private string _emergencyCode;
        private string _masterCode;
        /// <summary>
        /// Holds one of the entries of AutoCloseItems, or null when AutoCloseValue was given a
        /// number that is not in the list. _autoOpen works the same way with AutoOpenItems.
        /// </summary>
        private ListItemViewModel<int> _autoClose;
        private ListItemViewModel<int> _autoOpen;
        private ProfileType _profileType;
        private PincodeOperatingModeType _pincodeOperatingMode;
        private FingerprintOperatingModeType _fingerprintOperatingMode;
        private NfcOperatingModeType _nfcOperatingMode;
        private AcousticSignalType _acousticSignal;
        private string _profilNameValidationText;
        private string _fixCodeValidationText;
        private string _emergencyCodeValidationText;
        private string _masterCodeValidationText;
        private string _newMasterCodeValidationText;
        private bool _isSelected;

        public CommandType CommandType
        {
            get { return _commandType; }
            set { SetProperty(ref _commandType, value); }
        }

        public string Id => _id;

        public ProfileType ProfileType
        {
            get { return _profileType; }
            set { SetProperty(ref _profileType, value); }
        }

        public string ProfileName
        {
            get { return _profileName; }
            set { SetProperty(ref _profileName, value); }
        }

        /// <summary>
        /// Nur bei PinCode vorhanden
        /// </summary>
        public string FixCode
        {
            get { return _fixCode; }
            set { SetProperty(ref _fixCode, value); }
        }

        public string MasterCode
        {
            get { return _masterCode; }
            set { SetProperty(ref _masterCode, value); }
        }

        public PincodeOperatingModeType PincodeOperatingMode
        {
            get { return _pincodeOperatingMode; }
            set
            {
                // Resets run only when the mode actually changed. FixCode keeps the auto-close
                // time and drops auto-open, FreeCode does the reverse, and any other mode, such as
                // Undefined, drops both.
                if (SetProperty(ref _pincodeOperatingMode, value))
                {
                    if (PincodeOperatingMode == PincodeOperatingModeType.FixCode)
                    {
                        ResetAutoOpen();
                    }
                    else if (PincodeOperatingMode == PincodeOperatingModeType.FreeCode)
                    {
                        ResetAutoClose();
                    }
                    else
                    {
                        ResetAutoOpen();
                        ResetAutoClose();
                    }
                }

                // Runs even when the value did not change, so assigning any mode other than
                // FixCode always empties FixCode. LoadFromModel sets FixCode after the mode, so
                // the loaded code survives that step.
                if (PincodeOperatingMode != PincodeOperatingModeType.FixCode)
                    FixCode = string.Empty;
            }
        }

        public FingerprintOperatingModeType FingerprintOperatingMode
        {
            get { return _fingerprintOperatingMode; }
            set
            {
                // Same pattern as the pincode mode: Assigned keeps auto-close and drops auto-open,
                // Shared does the reverse, and anything else drops both. There is no code field to
                // clear here.
                if (SetProperty(ref _fingerprintOperatingMode, value))
                {
                    if (FingerprintOperatingMode == FingerprintOperatingModeType.Assigned)
                    {
                        ResetAutoOpen();
                    }
                    else if (FingerprintOperatingMode == FingerprintOperatingModeType.Shared)
                    {
                        ResetAutoClose();
                    }
                    else
                    {
                        ResetAutoOpen();
                        ResetAutoClose();
                    }
                }
            }
        }

        public NfcOperatingModeType NfcOperatingMode
        {
            get { return _nfcOperatingMode; }
            set { SetProperty(ref _nfcOperatingMode, value); }
        }

        public AcousticSignalType AcousticSignal
        {
            get { return _acousticSignal; }
            set { SetProperty(ref _acousticSignal, value); }
        }

        public string NewMasterCode
        {
            get { return _newMasterCode; }
            set
            {
                // CheckWarnings runs on every assignment, even an unchanged one, so the
                // default-code warning appears or disappears as the value is edited.
                SetProperty(ref _newMasterCode, value);
                CheckWarnings();
            }
        }

        public string EmergencyCode
        {
            get { return _emergencyCode; }
            set
            {
                // As with NewMasterCode, the warning for a default emergency code is re-evaluated
                // on each assignment.
                SetProperty(ref _emergencyCode, value);
                CheckWarnings();
            }
        }

        public string ProfilNameValidationText
        {
            get { return _profilNameValidationText; }
            set { SetProperty(ref _profilNameValidationText, value); }
        }

        public string FixCodeValidationText
        {
            get { return _fixCodeValidationText; }
            set { SetProperty(ref _fixCodeValidationText, value); }
        }

        public string EmergencyCodeValidationText
        {
            get { return _emergencyCodeValidationText; }
            set { SetProperty(ref _emergencyCodeValidationText, value); }
        }

        public string MasterCodeValidationText
        {
            get { return _masterCodeValidationText; }
            set { SetProperty(ref _masterCodeValidationText, value); }
        }

        public string NewMasterCodeValidationText
        {
            get { return _newMasterCodeValidationText; }
            set { SetProperty(ref _newMasterCodeValidationText, value); }
        }

        /// <summary>
        /// Filled by UpdateItems. SetOptionsToUndefined may put an extra "not changed" entry with
        /// value -1 at index 0, which stays until UpdateItems rebuilds the list.
        /// </summary>
        public List<ListItemViewModel<int>> AutoCloseItems { get; }

        public ListItemViewModel<int> AutoClose
        {
            get { return _autoClose; }
            set
            {
                // Only a positive time switches the mode; "off" (0) and "not changed" (-1) leave
                // it alone. Example: a Pincode profile in FreeCode with auto-open 300 gets
                // auto-close 30. The mode becomes FixCode, whose setter resets auto-open to the
                // first entry, 0, and that reset does not cascade because 0 is not positive.
                if (SetProperty(ref _autoClose, value) && AutoCloseValue > 0)
                {
                    if (ProfileType == ProfileType.Pincode)
                    {
                        PincodeOperatingMode = PincodeOperatingModeType.FixCode;
                    }
                    else if (ProfileType == ProfileType.Fingerprint)
                    {
                        FingerprintOperatingMode = FingerprintOperatingModeType.Assigned;
                    }
                }
            }
        }

        public int AutoCloseValue
        {
            // A null selection reads as 0, the same as "off".
            get { return AutoClose?.Value ?? 0; }
            set
            {
                // Maps a number back to the list entry with that value. A number that is not
                // offered, such as 45, finds nothing and sets AutoClose to null, so AutoCloseValue
                // then reads 0 and GetModel writes 0.
                ListItemViewModel<int> item = AutoCloseItems.Find(x => x.Value == value);
                AutoClose = item;
            }
        }

        public List<ListItemViewModel<int>> AutoOpenItems { get; }

        public ListItemViewModel<int> AutoOpen
        {
            get { return _autoOpen; }
            set
            {
                // Mirror of AutoClose: a positive auto-open time moves a Pincode profile to
                // FreeCode and a Fingerprint profile to Shared, and those mode setters then reset
                // auto-close. Other profile types keep their mode.
                if (SetProperty(ref _autoOpen, value) && AutoOpenValue > 0)
                {
                    if (ProfileType == ProfileType.Pincode)
                    {
                        PincodeOperatingMode = PincodeOperatingModeType.FreeCode;
                    }
                    else if (ProfileType == ProfileType.Fingerprint)
                    {
                        FingerprintOperatingMode = FingerprintOperatingModeType.Shared;
                    }
                }
            }
        }

        public int AutoOpenValue
        {
            get { return AutoOpen?.Value ?? 0; }
            set
            {
                // As with AutoCloseValue, a value missing from AutoOpenItems leaves AutoOpen null,
                // and it reads back as 0.
                ListItemViewModel<int> item = AutoOpenItems.Find(x => x.Value == value);
                AutoOpen = item;
            }
        }

        public bool IsSelected
        {
            get { return _isSelected; }
            set { SetProperty(ref _isSelected, value); }
        }

        public ProfileViewModel()
        {
            // The lists must exist before UpdateItems fills them and before any mode setter calls
            // ResetAutoOpen or ResetAutoClose.
            AutoCloseItems = new List<ListItemViewModel<int>>();
            AutoOpenItems = new List<ListItemViewModel<int>>();

            UpdateItems();

            AutoCloseValue = 0;
            AutoOpenValue = 0;

            // Loads a default ProfileData so every property starts from the model's defaults.
            // Texts set by CheckWarnings during that load are then cleared, and ResetIsModified
            // comes after every setter call above.
            LoadFromModel(new ProfileData());
            ClearValidation();
            ResetIsModified();
        }
        /// <summary>
        /// Runs the parameterless constructor first, so the lists exist and defaults are loaded,
        /// then overwrites them with data. ClearValidation is not repeated, so default-code
        /// warnings raised while loading data stay visible.
        /// </summary>
        public ProfileViewModel(ProfileData data) : this()
        {
            LoadFromModel(data);
            ResetIsModified();
        }

        /// <summary>
        /// Rebuilds both picker lists with localized labels and values in seconds, e.g. 5 * 60 =
        /// 300 for five minutes and 7 * 24 * 3600 = 604800 for seven days. The first entry of each
        /// list is "off" with value 0, which ResetAutoClose and ResetAutoOpen select.
        /// </summary>
        public void UpdateItems()
        {
            AutoCloseItems.Clear();
            AutoCloseItems.AddRange(new ListItemViewModel<int>[]
            {
                new ListItemViewModel<int>(PrisaRiaResUi.Get("AutoCloseOpen_off"), 0),
                new ListItemViewModel<int>(string.Format(PrisaRiaResUi.Get("AutoCloseOpen_Seconds"), 10), 10),
                new ListItemViewModel<int>(string.Format(PrisaRiaResUi.Get("AutoCloseOpen_Seconds"), 30), 30),
                new ListItemViewModel<int>(string.Format(PrisaRiaResUi.Get("AutoCloseOpen_1Minute")), 60),
                new ListItemViewModel<int>(string.Format(PrisaRiaResUi.Get("AutoCloseOpen_Minutes"), 5), 5 * 60),
                new ListItemViewModel<int>(string.Format(PrisaRiaResUi.Get("AutoCloseOpen_Minutes"), 15), 15 * 60),
                new ListItemViewModel<int>(string.Format(PrisaRiaResUi.Get("AutoCloseOpen_1Hour")), 3600),
                new ListItemViewModel<int>(string.Format(PrisaRiaResUi.Get("AutoCloseOpen_Hours"), 6), 6 * 3600),
                new ListItemViewModel<int>(string.Format(PrisaRiaResUi.Get("AutoCloseOpen_Hours"), 12), 12 * 3600),
                new ListItemViewModel<int>(string.Format(PrisaRiaResUi.Get("AutoCloseOpen_Hours"), 24), 24 * 3600),
            });
            // List<T> raises no change events, so the binding is told explicitly that the contents
            // changed.
            NotifyPropertyChanged(nameof(AutoCloseItems));


            AutoOpenItems.Clear();
            AutoOpenItems.AddRange(new ListItemViewModel<int>[]
            {
                new ListItemViewModel<int>(PrisaRiaResUi.Get("AutoCloseOpen_off"), 0),
                new ListItemViewModel<int>(string.Format(PrisaRiaResUi.Get("AutoCloseOpen_Minutes"), 5), 5 * 60),
                new ListItemViewModel<int>(string.Format(PrisaRiaResUi.Get("AutoCloseOpen_Minutes"), 15), 15 * 60),
                new ListItemViewModel<int>(string.Format(PrisaRiaResUi.Get("AutoCloseOpen_Minutes"), 30), 30 * 60),
                new ListItemViewModel<int>(string.Format(PrisaRiaResUi.Get("AutoCloseOpen_1Hour")), 3600),
                new ListItemViewModel<int>(string.Format(PrisaRiaResUi.Get("AutoCloseOpen_Hours"), 6), 6 * 3600),
                new ListItemViewModel<int>(string.Format(PrisaRiaResUi.Get("AutoCloseOpen_Hours"), 12), 12 * 3600),
                new ListItemViewModel<int>(string.Format(PrisaRiaResUi.Get("AutoCloseOpen_Hours"), 24), 24 * 3600),
                new ListItemViewModel<int>(string.Format(PrisaRiaResUi.Get("AutoCloseOpen_Hours"), 48), 48 * 3600),
                new ListItemViewModel<int>(string.Format(PrisaRiaResUi.Get("AutoCloseOpen_Days"), 7), 7 * 24 * 3600),
            });
            NotifyPropertyChanged(nameof(AutoOpenItems));
        }

        /// <summary>
        /// The modes are assigned before FixCode and the timer values, because mode setters clear
        /// FixCode and reset timers. The timers come last and may switch the mode again:
        /// AutoOpening 300 on a Pincode profile sets FreeCode and empties FixCode.
        /// </summary>
        public void LoadFromModel(ProfileData data)
        {
            // ID can not be changed
            _id = data.Id;
            ProfileType = data.ProfileType;
            ProfileName = data.Name;
            MasterCode = data.MasterCode;
            NewMasterCode = data.MasterCodeNew;
            EmergencyCode = data.EmergencyCode;
            FingerprintOperatingMode = data.FingerprintMode;
            PincodeOperatingMode = data.PincodeMode;
            NfcOperatingMode = data.NfcMode;
            FixCode = data.UserCode;
            AutoCloseValue = data.AutoClosing;
            AutoOpenValue = data.AutoOpening;
            AcousticSignal = data.AcousticSignal;
        }

        /// <summary>
        /// Timers are written from AutoCloseValue and AutoOpenValue, so a null selection becomes 0
        /// and the "not changed" entry becomes -1.
        /// </summary>
        public ProfileData GetModel()
        {
            return new ProfileData
            {
                Id = _id,
                ProfileType = ProfileType,
                Name = ProfileName,
                MasterCode = MasterCode,
                MasterCodeNew = NewMasterCode,
                EmergencyCode = EmergencyCode,
                FingerprintMode = FingerprintOperatingMode,
                PincodeMode = PincodeOperatingMode,
                NfcMode = NfcOperatingMode,
                UserCode = FixCode,
                AutoClosing = AutoCloseValue,
                AutoOpening = AutoOpenValue,
                AcousticSignal = AcousticSignal
            };
        }

        /// <summary>
        /// Puts every option into a "not changed" state: Undefined for the modes and -1 for the
        /// timers. The mode setters run first and reset both timers to "off". A -1 entry is then
        /// prepended to each list, and the index 0 check keeps repeated calls from adding a second
        /// one. Because -1 is not positive, selecting it leaves the modes as they are.
        /// </summary>
        public void SetOptionsToUndefined()
        {
            AcousticSignal = AcousticSignalType.Undefined;
            PincodeOperatingMode = PincodeOperatingModeType.Undefined;
            FingerprintOperatingMode = FingerprintOperatingModeType.Undefined;
            NfcOperatingMode = NfcOperatingModeType.Undefined;

            if (AutoCloseItems[0].Value != -1)
            {
                AutoCloseItems.Insert(0, new ListItemViewModel<int>(PrisaRiaResUi.Get("EditProfile_NotChanged"), -1));
            }

            AutoClose = AutoCloseItems[0];
            AutoCloseValue = -1;

            if (AutoOpenItems[0].Value != -1)
            {
                AutoOpenItems.Insert(0, new ListItemViewModel<int>(PrisaRiaResUi.Get("EditProfile_NotChanged"), -1));
            }

            AutoOpen = AutoOpenItems[0];
            AutoOpenValue = -1;
        }

        /// <summary>
        /// Empties all five texts, including any default-code warning from CheckWarnings.
        /// </summary>
        public void ClearValidation()
        {
            ProfilNameValidationText = string.Empty;
            FixCodeValidationText = string.Empty;
            EmergencyCodeValidationText = string.Empty;
            MasterCodeValidationText = string.Empty;
            NewMasterCodeValidationText = string.Empty;
        }

        /// <summary>
        /// Returns true only when the name passes (if requested) and, for Pincode profiles, all
        /// four codes pass; other profile types check only the name. allowEmptyCode lets the
        /// emergency and new master codes be empty. MasterCode, and FixCode in FixCode mode, must
        /// always hold 3 to 10 numeric characters.
        /// </summary>
        public bool Validate(bool validateProfileName, IEnumerable<string> profileNames, bool allowEmptyCode)
        {
            List<string> errorMessages = new List<string>();

            bool isValidProfileName = !validateProfileName ||
                (validateProfileName && ValidateProfileName(profileNames, errorMessages));

            bool isValidFixCode = true;
            bool isValidEmergency = true;
            bool isValidMasterCode = true;
            bool isValidNewMasterCode = true;

            if (this.ProfileType == ProfileType.Pincode)
            {
                // FixCode is checked only in FixCode mode; in any other mode it counts as valid.
                isValidFixCode = this.PincodeOperatingMode != PincodeOperatingModeType.FixCode ||
                     (this.PincodeOperatingMode == PincodeOperatingModeType.FixCode && ValidationUtils.IsNumericCode(FixCode, false));
                isValidEmergency = ValidationUtils.IsNumericCode(EmergencyCode, allowEmptyCode);
                isValidNewMasterCode = ValidationUtils.IsNumericCode(NewMasterCode, allowEmptyCode);
                isValidMasterCode = ValidationUtils.IsNumericCode(MasterCode, false);

                // All four code fields share one message, and it goes into the toast list once
                // even when several codes fail.
                string errorMessageForCodes = PrisaRiaResUi.Get("EditProfile_ValidateCode");
                this.FixCodeValidationText = isValidFixCode ? string.Empty : errorMessageForCodes;
                this.EmergencyCodeValidationText = isValidEmergency ? string.Empty : errorMessageForCodes;
                this.MasterCodeValidationText = isValidMasterCode ? string.Empty : errorMessageForCodes;
                this.NewMasterCodeValidationText = isValidNewMasterCode ? string.Empty : errorMessageForCodes;

                if (!isValidFixCode || !isValidEmergency || !isValidMasterCode || !isValidNewMasterCode)
                {
                    errorMessages.Add(errorMessageForCodes);
                }
            }

            // Runs after the error texts are set, so a default emergency or new master code shows
            // the warning instead of an empty text. The warning does not change the return value.
            CheckWarnings();

            bool isValid = isValidProfileName && isValidFixCode && isValidEmergency && isValidNewMasterCode && isValidMasterCode;
            if (!isValid)
            {
                // Messages are joined with a blank line between them; this FirstOrDefault overload
                // returns "" for an empty list.
                string textForToast = errorMessages.FirstOrDefault("");
                for (int i = 1; i < errorMessages.Count; i++)
                {
                    textForToast += "\n\n" + errorMessages[i];
                }

                if (!string.IsNullOrEmpty(textForToast))
                {
                    var toast = Toast.Make(textForToast, ToastDuration.Long, 14);
                    // Show is started without awaiting it, so Validate returns at once.
                    _ = toast.Show();
                }
            }
            return isValid;
        }

        /// <summary>
        /// Sets the "should not be default" text on a field whose code equals the default. It
        /// removes that text only when the current text is exactly that warning, so a format error
        /// written by Validate stays in place.
        /// </summary>
        private void CheckWarnings()
        {
            if (ValidationUtils.IsDefaultEmergencyCode(EmergencyCode))
            {
                EmergencyCodeValidationText = PrisaRiaResUi.Get("EditProfile_ValidateShouldNotBeDefault");
            }
            else
            {
                if (EmergencyCodeValidationText == PrisaRiaResUi.Get("EditProfile_ValidateShouldNotBeDefault"))
                {
                    EmergencyCodeValidationText = string.Empty;
                }
            }

            if (ValidationUtils.IsDefaultMasterCode(NewMasterCode))
            {
                NewMasterCodeValidationText = PrisaRiaResUi.Get("EditProfile_ValidateShouldNotBeDefault");
            }
            else
            {
                if (NewMasterCodeValidationText == PrisaRiaResUi.Get("EditProfile_ValidateShouldNotBeDefault"))
                {
                    NewMasterCodeValidationText = string.Empty;
                }
            }
        }

        private void ResetAutoClose()
        {
            // Selects the first entry: normally "off" (0), or "not changed" (-1) after
            // SetOptionsToUndefined. An empty list gives 0.
            ListItemViewModel<int> item = AutoCloseItems.FirstOrDefault();
            AutoCloseValue = item?.Value ?? 0;
        }

        private void ResetAutoOpen()
        {
            ListItemViewModel<int> item = AutoOpenItems.FirstOrDefault();
            AutoOpenValue = item?.Value ?? 0;
        }

        /// <summary>
        /// Fails when the trimmed name is null, empty or blank, or when it equals an entry of
        /// profileNames. The comparison is case-sensitive and compares the trimmed name with the
        /// entries as given, so "Home" clashes with "Home" but not with "home". Each failure adds
        /// its text to errorMessages and stops at the first problem.
        /// </summary>
        private bool ValidateProfileName(IEnumerable<string> profileNames, List<string> errorMessages)
        {
            string name = ProfileName?.Trim();
            if (string.IsNullOrWhiteSpace(name) || name.Length < 1)
            {
                ProfilNameValidationText = PrisaRiaResUi.Get("EditProfile_ValidateProfileNameLength");
                errorMessages.Add(ProfilNameValidationText);
                return false;
            }

            // if check Profile name is available (create new Profile, name was changed)
            if (profileNames != null)
            {
                foreach (string prof in profileNames)
                {
                    if (String.Compare(prof, name, ignoreCase: false) == 0)
                    {
                        ProfilNameValidationText = PrisaRiaResUi.Get("EditProfile_ValidateProfileNameExists");
                        errorMessages.Add(ProfilNameValidationText);
                        return false;
                    }
                }
            }

            return true;
        }
    }
}
