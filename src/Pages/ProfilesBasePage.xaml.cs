using CommunityToolkit.Mvvm.Messaging;
using DraraRen.Base;
using DraraRen.ViewModels;

namespace DraraRen.Pages
{
	public partial class ProfilesBasePage : ContentBasePage
	{
		/// <summary>
		/// View model is passed to the base page, which makes it the binding context for the
		/// state-switched grids.
		/// </summary>
		public ProfilesBasePage(ProfilesBaseViewModel viewModel) : base(viewModel)
		{
			InitializeComponent();
		}
	}
}
