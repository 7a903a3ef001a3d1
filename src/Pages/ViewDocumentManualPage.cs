/*
 * Document file page that only accepts a DocumentManualViewModel.
 */
using DraraRen.ViewModels;

namespace DraraRen.Pages;

public class ViewDocumentManualPage : ViewDocumentFilePage
{
    public ViewDocumentManualPage(DocumentManualViewModel viewModel) : base(viewModel) { }
}
