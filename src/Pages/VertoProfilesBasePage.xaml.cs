/*
 * Page that hands its view model to ContentBasePage, then builds its XAML-declared controls.
 */
using DraraRen.Base;
using DraraRen.ViewModels;

namespace DraraRen.Pages;

public partial class VertoProfilesBasePage : ContentBasePage {
	public VertoProfilesBasePage(VertoProfilesBaseViewModel viewModel) : base(viewModel) {
		InitializeComponent();
	}
}
