namespace DraraRen.Controls;

/// <summary>
/// An entry whose text is hidden.
/// </summary>
public class PasswordEntryView : Entry
{
    public PasswordEntryView()
    {
        IsPassword = true;
    }
}
