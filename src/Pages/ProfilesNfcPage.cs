/*
 * Derives from VertoProfilesBasePage rather than ProfilesBasePage and hands it a
 * ProfilesNfcViewModel.
 */
using DraraRen.ViewModels;

namespace DraraRen.Pages;

public class ProfilesNfcPage : VertoProfilesBasePage
{
	public ProfilesNfcPage(ProfilesNfcViewModel viewModel) : base(viewModel)
    {
    }
}
