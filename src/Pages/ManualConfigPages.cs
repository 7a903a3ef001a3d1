/*
 * Three manual configuration pages, each taking its own view model and handing it unchanged to a
 * base page constructor with no further logic.
 */
using DraraRen.ViewModels;

namespace DraraRen.Pages;

public class ManualConfigFingerprintPage : ManualConfigBasePage
{
	public ManualConfigFingerprintPage(ManualConfigFingerprintViewModel viewModel)
		: base(viewModel)
	{
	}
}


/// <summary>
/// Unlike the fingerprint and pincode pages, this page derives from VertoManualConfigBasePage.
/// </summary>
public class ManualConfigNfcPage : VertoManualConfigBasePage
{
	public ManualConfigNfcPage(ManualConfigNfcViewModel viewModel)
		: base(viewModel)
	{

	}
}

public class ManualConfigPincodePage : ManualConfigBasePage
{
	public ManualConfigPincodePage(ManualConfigPincodeViewModel viewModel)
	 : base(viewModel)
	{

	}
}
