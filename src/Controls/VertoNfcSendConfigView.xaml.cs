/*
 * Code-behind for a XAML content view; its constructor builds the declared markup.
 */
namespace DraraRen.Controls;

public partial class VertoNfcSendConfigView : ContentView
{
	public VertoNfcSendConfigView()
	{
		InitializeComponent();
	}
}
