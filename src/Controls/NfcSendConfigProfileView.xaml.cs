/*
 * Builds a ContentView whose child elements come from its paired XAML markup.
 */
using System.Runtime.CompilerServices;
using DraraRen.Base;

namespace DraraRen.Controls;

public partial class NfcSendConfigProfileView : ContentView
{
    public NfcSendConfigProfileView()
    {
        InitializeComponent();
    }
}
