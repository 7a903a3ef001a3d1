/*
 * Page that passes its view model to the base page, builds its XAML layout, then registers with
 * HideKeyboardHandler.
 */
using DraraRen.SyriRo.Custom;
using DraraRen.ViewModels;

namespace DraraRen.Pages;

public partial class ExecutePincodePage : Base.ContentBasePage
{
    public ExecutePincodePage(ExecutePincodeViewModel viewModel) : base(viewModel)
    {
        InitializeComponent();
        // Called after InitializeComponent, so the handler gets the page with its XAML controls
        // already built.
        HideKeyboardHandler.EnableHideKeyboard(this);
    }
}
