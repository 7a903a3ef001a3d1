/*
 * Passes a ProfilesPincodeViewModel to the ProfilesBasePage constructor and defines nothing else.
 */
using DraraRen.ViewModels;

namespace DraraRen.Pages;

public class ProfilesPincodePage : ProfilesBasePage
{
	public ProfilesPincodePage(ProfilesPincodeViewModel viewModel) : base(viewModel)
    {
    }
}
