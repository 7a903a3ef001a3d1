namespace DraraRen.ViewModels;

/// <summary>
///     ViewModel for the Terms of Use
/// </summary>
public class DocumentTermsOfUseViewModel : DocumentBaseViewModel
{
    /// <summary>
    /// Loads terms_of_use.&lt;lang&gt;.htm with links removed.
    /// </summary>
    public DocumentTermsOfUseViewModel() : base("terms_of_use")
    {
    }
}
