namespace DraraRen.Controls;

/// <summary>
/// The Title and Text of a send's info (NfcSendConfigInfoViewModel, VertoNfcSendConfigInfoViewModel).
/// </summary>
public class NfcSendInfoView : ContentView
{
    public NfcSendInfoView()
    {
        var title = new Label { FontAttributes = FontAttributes.Bold };
        title.SetBinding(Label.TextProperty, "Title");
        var text = new Label();
        text.SetBinding(Label.TextProperty, "Text");
        Content = new VerticalStackLayout { Padding = 20, Spacing = 10, Children = { title, text } };
    }
}
