/*
 * Passes a ProfilesFingerprintViewModel to the ProfilesBasePage constructor and adds no members of
 * its own.
 */
using DraraRen.ViewModels;

namespace DraraRen.Pages;

public class ProfilesFingerprintPage : ProfilesBasePage
{
	public ProfilesFingerprintPage(ProfilesFingerprintViewModel viewModel) : base(viewModel)
    {
    }
}
