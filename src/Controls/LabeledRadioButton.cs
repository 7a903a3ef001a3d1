namespace DraraRen.Controls;

/// <summary>
/// A radio button whose label is set as Text.
/// </summary>
public class LabeledRadioButton : RadioButton
{
    public static readonly BindableProperty TextProperty = BindableProperty.Create(nameof(Text), typeof(string), typeof(LabeledRadioButton), string.Empty,
        propertyChanged: (bindable, oldValue, newValue) => ((LabeledRadioButton)bindable).Content = newValue);

    public string Text
    {
        get => (string)GetValue(TextProperty);
        set => SetValue(TextProperty, value);
    }
}
