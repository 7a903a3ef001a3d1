using System.Runtime.CompilerServices;
using System.Xml.Serialization;
using Microsoft.Maui.Dispatching;
using DraraRen.Base;
using DraraRen.ViewModels;

namespace DraraRen.Pages;

public partial class AboutPage : ContentBasePage
{
    /// <summary>
    /// The view model is handed to the base page, which sets it as the binding context
    /// for the XAML bindings.
    /// </summary>
    public AboutPage(AboutViewModel viewModel) : base(viewModel)
    {
        InitializeComponent();
    }
}
