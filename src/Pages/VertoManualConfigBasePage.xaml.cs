/*
 * Page that passes the view model it receives to the base page, then loads its XAML-defined
 * layout.
 */
using DraraRen.ViewModels;

namespace DraraRen.Pages;

public partial class VertoManualConfigBasePage : Base.ContentBasePage
{
	public VertoManualConfigBasePage(VertoManualConfigBaseViewModel viewModel) : base(viewModel)
    {
        InitializeComponent();
    }
}
