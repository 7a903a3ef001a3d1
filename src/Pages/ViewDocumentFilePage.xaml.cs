/*
 * Document page whose XAML layout is loaded by InitializeComponent, taking any BaseViewModel.
 */
using DraraRen.Base;

namespace DraraRen.Pages;

public partial class ViewDocumentFilePage : ContentBasePage
{
    public ViewDocumentFilePage(BaseViewModel documentViewModel) : base(documentViewModel)
    {
        InitializeComponent();
    }
}
