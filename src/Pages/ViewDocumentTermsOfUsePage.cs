/*
 * Document page that only accepts a DocumentTermsOfUseViewModel.
 */
using DraraRen.ViewModels;

namespace DraraRen.Pages;

public class ViewDocumentTermsOfUsePage : ViewDocumentPage
{
    public ViewDocumentTermsOfUsePage(DocumentTermsOfUseViewModel viewModel) : base(viewModel) { }
}
