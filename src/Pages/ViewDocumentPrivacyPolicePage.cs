/*
 * Document page that only accepts a DocumentPrivacyPolicyViewModel.
 */
using DraraRen.ViewModels;

namespace DraraRen.Pages;

public class ViewDocumentPrivacyPolicePage : ViewDocumentPage
{
    public ViewDocumentPrivacyPolicePage(DocumentPrivacyPolicyViewModel viewModel) : base(viewModel) { }
}
