/*
 * Constructs a ContentView and loads its XAML-defined layout through InitializeComponent.
 */
using DraraRen.Base;

namespace DraraRen.Controls;

public partial class NfcSendConfigView : ContentView
{
	public NfcSendConfigView()
	{
		InitializeComponent();
	}
}
