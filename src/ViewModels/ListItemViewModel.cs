namespace DraraRen.ViewModels;

/// <summary>
/// One entry of a picker: the text shown and the value behind it.
/// </summary>
public class ListItemViewModel<T>
{
    public ListItemViewModel(string text, T value)
    {
        Text = text;
        Value = value;
    }

    public string Text { get; }

    public T Value { get; }

    public override string ToString() => Text;
}
