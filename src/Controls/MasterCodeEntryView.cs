/*
 * A hidden numeric Entry inside a view. The entry binds back to this view's own Text and
 * Placeholder, so a page binds the view like any other control, and what the user types flows out
 * through Text.
 */
namespace DraraRen.Controls;

/// <summary>
/// A hidden numeric entry for a master code, with the same properties as Id8EntryView.
/// </summary>
public class MasterCodeEntryView : ContentView
{
    /// <summary>
    /// TwoWay by default, so a page that binds Text without naming a mode still gets the typed
    /// value.
    /// </summary>
    public static readonly BindableProperty TextProperty = BindableProperty.Create(nameof(Text), typeof(string), typeof(MasterCodeEntryView), string.Empty, defaultBindingMode: BindingMode.TwoWay);

    public static readonly BindableProperty PlaceholderProperty = BindableProperty.Create(nameof(Placeholder), typeof(string), typeof(MasterCodeEntryView), string.Empty);

    public static readonly BindableProperty ShowAdditionalBottomMarginForIOSProperty = BindableProperty.Create(nameof(ShowAdditionalBottomMarginForIOS), typeof(bool), typeof(MasterCodeEntryView), false);

    public MasterCodeEntryView()
    {
        // MaxLength stops input at 10 characters.
        var entry = new Entry { IsPassword = true, Keyboard = Keyboard.Numeric, MaxLength = 10 };
        // The source is this view, not the BindingContext, so the entry follows the view's
        // properties whatever context the page sets.
        entry.SetBinding(Entry.TextProperty, new Binding(nameof(Text), BindingMode.TwoWay, source: this));
        // OneWay only: the placeholder is shown and never written back.
        entry.SetBinding(Entry.PlaceholderProperty, new Binding(nameof(Placeholder), source: this));
        Content = entry;
    }

    public string Text
    {
        get => (string)GetValue(TextProperty);
        set => SetValue(TextProperty, value);
    }

    public string Placeholder
    {
        get => (string)GetValue(PlaceholderProperty);
        set => SetValue(PlaceholderProperty, value);
    }

    public bool ShowAdditionalBottomMarginForIOS
    {
        get => (bool)GetValue(ShowAdditionalBottomMarginForIOSProperty);
        set => SetValue(ShowAdditionalBottomMarginForIOSProperty, value);
    }
}
