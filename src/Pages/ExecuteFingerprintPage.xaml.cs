using DraraRen.Base;
using DraraRen.ViewModels;

namespace DraraRen.Pages;

public partial class ExecuteFingerprintPage : ContentBasePage
{
	/// <summary>
	/// The view model is injected and handed to the base page, which makes it the
	/// binding context.
	/// </summary>
	public ExecuteFingerprintPage(ExecuteFingerprintViewModel viewModel) : base(viewModel)
	{
		InitializeComponent();
	}
}
