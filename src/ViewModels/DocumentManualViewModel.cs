namespace DraraRen.ViewModels;

/// <summary>
///     ViewModel for the manual
/// </summary>
public class DocumentManualViewModel : DocumentFileBaseViewModel
{
    /// <summary>
    /// Manual exists in de and zh, with en for all other languages.
    /// </summary>
    public DocumentManualViewModel() : base("manual", "htm", new[] { "de", "zh" })
    {
    }
}
