/*
 * Code-behind for a ContentView whose constructor builds the layout declared in its XAML.
 */
namespace DraraRen.Controls
{
	public partial class VertoNfcSendConfigProfileView : ContentView
	{
		public VertoNfcSendConfigProfileView()
		{
			// The XAML-declared child elements are created by this call.
			InitializeComponent();
		}
	}
}
