namespace DraraRen.ViewModels;

/// <summary>
///     ViewModel for the Privacy Policy
/// </summary>
public class DocumentPrivacyPolicyViewModel : DocumentBaseViewModel
{
    /// <summary>
    /// Loads privacypolicy.&lt;lang&gt;.htm with links removed.
    /// </summary>
    public DocumentPrivacyPolicyViewModel() : base("privacypolicy")
    {
    }
}
