using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using DraraRen.Base;
using DraraRen.ViewModels;

namespace DraraRen.Pages;

public partial class ExecuteNfcPage : ContentBasePage
{
    /// <summary>
    /// The view model is handed to the base page, which sets it as the binding
    /// context.
    /// </summary>
    public ExecuteNfcPage(ExecuteNfcViewModel viewModel): base(viewModel)
    {
        // The XAML bindings need that view model to be the binding context.
        InitializeComponent();
    }
}
