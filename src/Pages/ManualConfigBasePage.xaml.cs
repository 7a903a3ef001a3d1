/*
 * Page whose constructor passes its view model to the base page, then loads its XAML-defined
 * controls.
 */
using DraraRen.Base;
using DraraRen.ViewModels;

namespace DraraRen.Pages;

public partial class ManualConfigBasePage : ContentBasePage
{
    public ManualConfigBasePage(ManualConfigBaseViewModel viewModel) : base(viewModel)
    {
        InitializeComponent();
    }
}
