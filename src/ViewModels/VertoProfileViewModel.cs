/*
 * Wraps a ProfileData record as a bindable profile form. LoadFromModel copies fields in, GetModel
 * builds a fresh ProfileData from the current values, and Validate checks the name, master code
 * and project ID, setting a text per field and showing one combined toast. The master code is
 * typed twice, and both setters re-check whether the entries match while the form is Editable.
 * Construction starts the default project ID lookup without awaiting it, loads an empty
 * ProfileData, clears validation and calls ResetIsModified.
 */
using System.Runtime.CompilerServices;
using DraraRen;
using Microsoft.Maui;
using DraraRen.Base;
using DraraRen.Interfaces;
using DraraRen.Model;
using System.Diagnostics.CodeAnalysis;
using CommunityToolkit.Maui.Alerts;
using CommunityToolkit.Maui.Core;
using System.Resources;

namespace DraraRen.ViewModels;

public class VertoProfileViewModel : BaseViewModel
{
    private CommandType _commandType;
    private string _id;
    private string _profileName;
    private string _newMasterCode;
    private string _newMasterCode2;
    private string _projectId;
    private ProfileType _profileType;
    private NfcOperatingModeType _nfcOperatingMode;
    private AcousticSignalType _acousticSignal;
    private string _profilNameValidationText;
    private string _newMasterCodeValidationText;
    private string _projectIdValidationText;
    private bool _isSelected;
    private bool _editable;
    private ISettingsService _settingsService;

    /// <summary>
    /// CommandType is held only for binding; GetModel does not copy it into ProfileData.
    /// </summary>
    public CommandType CommandType { get => _commandType; set => SetProperty(ref _commandType, value); }
    public string Id => _id;    // don't allow to change  
    public ProfileType ProfileType { get => _profileType; set => SetProperty(ref _profileType, value); }
    public string ProfileName { get => _profileName; set => SetProperty(ref _profileName, value); }
    public string ProjectId { get => _projectId; set => SetProperty(ref _projectId, value); }
    public NfcOperatingModeType NfcOperatingMode { get => _nfcOperatingMode; set => SetProperty(ref _nfcOperatingMode, value); }
    public AcousticSignalType AcousticSignal { get => _acousticSignal; set => SetProperty(ref _acousticSignal, value); }

    /// <summary>
    /// Setting the first code runs CheckWarnings and then CheckSamePassword; the latter always
    /// overwrites NewMasterCodeValidationText, so only the mismatch message or an empty text
    /// remains.
    /// </summary>
    public string NewMasterCode 
    { 
        get => _newMasterCode; 
        set 
        { 
            SetProperty(ref _newMasterCode, value); 
            CheckWarnings();
            CheckSamePassword();
        } 
    }

    /// <summary>
    /// Confirmation entry only; GetModel uses NewMasterCode for both MasterCode and MasterCodeNew.
    /// </summary>
    public string NewMasterCode2
    {
        get => _newMasterCode2;
        set
        {
            SetProperty(ref _newMasterCode2, value);
            CheckSamePassword();
        }
    }

    public string ProfilNameValidationText { get => _profilNameValidationText; set => SetProperty(ref _profilNameValidationText, value); }
    public string NewMasterCodeValidationText { get => _newMasterCodeValidationText; set => SetProperty(ref _newMasterCodeValidationText, value); }
    public string ProjectIdValidationText { get => _projectIdValidationText; set => SetProperty(ref _projectIdValidationText, value); }
    public bool IsSelected { get => _isSelected; set => SetProperty(ref _isSelected, value); }
    public bool Editable { get => _editable; set => SetProperty(ref _editable, value); }

    /// <summary>
    /// UpdateItemsAsync is not awaited: it runs to its first await and returns, so with
    /// fillDefaultProjectId true the default ProjectId can arrive after this constructor has
    /// finished.
    /// </summary>
    public VertoProfileViewModel(ISettingsService settingsService, bool fillDefaultProjectId)
    {
        _settingsService = settingsService;
        _editable = true;
        _nfcOperatingMode = NfcOperatingModeType.Assigned;  // Default value if no data is provided
        UpdateItemsAsync(fillDefaultProjectId);
        // Loading an empty ProfileData runs every property setter once, so the form starts from
        // the model's default values, with an Undefined acoustic signal shown as On.
        LoadFromModel(new ProfileData());
        // Texts set as side effects of the setters above, such as the mismatch check, are cleared
        // before ResetIsModified.
        ClearValidation();
        ResetIsModified();
    }

    /// <summary>
    /// Runs the base constructor with fillDefaultProjectId false, so the stored default is ensured
    /// but not applied, then overlays the given data and calls ResetIsModified again.
    /// </summary>
    public VertoProfileViewModel(ProfileData data, ISettingsService settingsService) : this(settingsService, false)
    {
        LoadFromModel(data);
        ResetIsModified();
    }

    /// <summary>
    /// async void, so exceptions are caught here. It keeps a stored default project ID, creating
    /// one if missing, and gives it to a new profile.
    /// </summary>
    public async void UpdateItemsAsync(bool fillDefaultProjectId)
    {
        try
        {
            var key = "VERTO_DEFAULT_PROJECT_ID";
            var projectId = await _settingsService.GetStringAsync(key);
            // A null or empty stored value counts as missing, so a new ID is generated and
            // persisted before use.
            if (string.IsNullOrEmpty(projectId))
            {
                projectId = Utils.generateProjectId();
                await _settingsService.SetStringAsync(key, projectId);
            }

            if (fillDefaultProjectId)
            {
                ProjectId = projectId;
            }
        }
        catch (Exception e)
        {
            // Any failure from the settings service is logged and ProjectId keeps its current
            // value.
            Log.Base.e("Error while loading", e);
        }
    }

    /// <summary>
    /// Setters raise change notifications and the code setters run their match checks. Id is
    /// written to the field because the Id property has no setter.
    /// </summary>
    public void LoadFromModel(ProfileData data)
    {
        _id = data.Id;
        ProfileType = data.ProfileType;
        ProfileName = data.Name;
        NewMasterCode = data.MasterCodeNew;
        // Both entries get MasterCodeNew, so a loaded profile starts with matching codes and no
        // mismatch text.
        NewMasterCode2 = data.MasterCodeNew;
        NfcOperatingMode = data.NfcMode;
        // Undefined becomes On; for example, Off stays Off and Undefined shows as On.
        AcousticSignal = (data.AcousticSignal == AcousticSignalType.Undefined) ? AcousticSignalType.On : data.AcousticSignal;

        // An empty UserCode keeps the current ProjectId, such as the default filled in by
        // UpdateItemsAsync.
        if (!string.IsNullOrEmpty(data.UserCode))
        {
            ProjectId = data.UserCode;
        }
    }

    /// <summary>
    /// Builds a new ProfileData on each call, which the list view model compares with a snapshot to
    /// decide CanSave. Fields this form does not edit get fixed values: empty strings, Undefined
    /// modes and -1 for AutoClosing and AutoOpening.
    /// </summary>
    public ProfileData GetModel()
    {
        return new ProfileData()
        {
            Id = _id,
            ProfileType = ProfileType,
            Name = ProfileName,
            MasterCode = NewMasterCode,
            MasterCodeNew = NewMasterCode,
            EmergencyCode = string.Empty,
            FingerprintMode = FingerprintOperatingModeType.Undefined,
            PincodeMode = PincodeOperatingModeType.Undefined,
            NfcMode = NfcOperatingMode,
            UserCode = ProjectId,
            AutoClosing = -1,
            AutoOpening = -1,
            AcousticSignal = AcousticSignal,
            LockName = string.Empty
        };
    }

    /// <summary>
    /// Resets the editable options to Undefined or empty; the code setters run the match check
    /// again, and with an empty second code it clears the mismatch text.
    /// </summary>
    public void SetOptionsToUndefined()
    {
        NfcOperatingMode = NfcOperatingModeType.Undefined;
        AcousticSignal = AcousticSignalType.Undefined;
        ProjectId = string.Empty;
        NewMasterCode = string.Empty;
        NewMasterCode2 = string.Empty;
    }

    public void ClearValidation()
    {
        ProfilNameValidationText = string.Empty;
        NewMasterCodeValidationText = string.Empty;
        ProjectIdValidationText = string.Empty;
    }

    /// <summary>
    /// Returns true only if the name (when requested), master code, code match and project ID all
    /// pass. Each failed check sets its field text and adds a message, and the messages are joined
    /// into one long toast. allowEmptyCode applies to both the code check and the project ID check.
    /// </summary>
    public bool Validate(bool validateProfileName, IEnumerable<string> profileNames, bool allowEmptyCode)
    {
        var errorMessages = new List<string>();
        // With validateProfileName false the name is not checked and counts as valid.
        var validProfilname = !validateProfileName || (validateProfileName && ValidateProfileName(profileNames, errorMessages));
        var validPassword1 = true;
        var passwordsMatching = true;
        var validProjectId = true;

        NewMasterCodeValidationText = string.Empty;

        validPassword1 = ValidationUtils.IsValidPassword(NewMasterCode, allowEmptyCode);
        // The match check runs only when the code itself is valid and the form is Editable, so
        // read-only forms skip it.
        if (validPassword1 && Editable)
        {
            passwordsMatching = NewMasterCode == NewMasterCode2;
            if (!passwordsMatching)
            {
                string message = PrisaRiaResUi.Get("EditProfile_PasswordsDontMatch");
                errorMessages.Add(message);
                NewMasterCodeValidationText = message;
            }
        }

        validProjectId = ValidationUtils.IsValidId8(ProjectId, allowEmptyCode);

        var message1 = PrisaRiaResUi.Get("EditProfile_ValidatePassword");
        // An invalid code replaces any mismatch text with the password rule message; otherwise the
        // mismatch text, or empty, is kept.
        NewMasterCodeValidationText = validPassword1 ? NewMasterCodeValidationText : message1;
        if (!validPassword1) 
        {
            errorMessages.Add(message1);
        }

        // The project ID message is a format string filled with the localized field label.
        var message3 = string.Format(PrisaRiaResUi.Get("EditProfile_ValidateProjectId"), PrisaRiaResUi.Get("EditProfile_ProjectId"));
        ProjectIdValidationText = validProjectId ? string.Empty : message3;
        if (!validProjectId)
        {
            errorMessages.Add(message3);
        }

        // Clears NewMasterCodeValidationText only if it holds the should-not-be-default warning;
        // the result does not depend on the text.
        CheckWarnings();

        var valid =  validProfilname && validPassword1 
            && passwordsMatching && validProjectId
            ;

        if (!valid)
        {
            // Joins the messages with a blank line between them, so errors A and B give A, a blank
            // line, then B; FirstOrDefault("") yields empty text when no message was added, and
            // then no toast is shown.
            var text = errorMessages.FirstOrDefault("");
            for (int i = 1; i < errorMessages.Count; i++)
                text += "\n\n" + errorMessages[i];
            if (!string.IsNullOrEmpty(text))
                Toast.Make(text, ToastDuration.Long, fontSize: 14)
                    .Show();
        }

        return valid;
    }

    /// <summary>
    /// Only the exact localized should-not-be-default text is cleared; any other message stays.
    /// </summary>
    private void CheckWarnings()
    {
        // ignore Warnings as Errors
        if (this.NewMasterCodeValidationText == PrisaRiaResUi.Get("EditProfile_ValidateShouldNotBeDefault"))
            this.NewMasterCodeValidationText = string.Empty;
    }

    /// <summary>
    /// Shows the mismatch message while Editable when the second code is non-empty and differs.
    /// Otherwise it clears the text, along with any earlier validation message. For example, "1234"
    /// with "" gives no message, but "1234" with "1243" does.
    /// </summary>
    private void CheckSamePassword()
    {
        if (Editable
            && (!string.IsNullOrEmpty(NewMasterCode2)) 
            && NewMasterCode != NewMasterCode2)
            this.NewMasterCodeValidationText = PrisaRiaResUi.Get("EditProfile_PasswordsDontMatch");
        else
            this.NewMasterCodeValidationText = string.Empty;
    }

    /// <summary>
    /// Trims the name and rejects an empty result, then rejects an exact match with any entry in
    /// profileNames; the caller leaves out the edited profile's own name. A null list skips the
    /// duplicate check.
    /// </summary>
    private bool ValidateProfileName(IEnumerable<string> profileNames, List<string> errorMessages)
    {
        var name = ProfileName?.Trim();
        if (string.IsNullOrWhiteSpace(name) || name.Length < 1)  /// Profilname: min 1 Zeichen
        {
            this.ProfilNameValidationText = PrisaRiaResUi.Get("EditProfile_ValidateProfileNameLength");
            errorMessages.Add(this.ProfilNameValidationText);
            return false;
        }

        if(profileNames != null)
        {
            foreach (var other in profileNames)
            {
                // string.Compare with ignoreCase false, so names differing only in letter case are
                // not duplicates.
                if (string.Compare(other, name, false) == 0)
                {
                    this.ProfilNameValidationText = PrisaRiaResUi.Get("EditProfile_ValidateProfileNameExists");
                    errorMessages.Add(this.ProfilNameValidationText);
                    return false;
                }
            }
        }
        return true;
    }
}
