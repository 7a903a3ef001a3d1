/*
 * Holds the title and text shown after a successful send; VertoExecuteBaseViewModel sets both
 * before switching to its ShowInfoCommand state.
 */
using DraraRen.Base;

namespace DraraRen.ViewModels;

public class VertoNfcSendConfigInfoViewModel : BaseViewModel
{
    #region Properties

    private string? _title;
    public string? Title
    {
        get => _title;
        set => SetProperty(ref _title, value);
    }

    private string? _text;
    public string? Text
    {
        get => _text;
        set => SetProperty(ref _text, value);
    }

    #endregion

    #region Constructor / Destructor

    public VertoNfcSendConfigInfoViewModel()
    {
    }

    #endregion
}
