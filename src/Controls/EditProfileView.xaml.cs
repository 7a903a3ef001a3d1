/*
 * A content view that exposes three bindable properties, two bool flags that start false and a
 * string that starts empty, for XAML bindings to set. Each CLR property wraps GetValue and
 * SetValue on its static BindableProperty, so bindings and code share one stored value.
 */
using System.Diagnostics.CodeAnalysis;
using CommunityToolkit.Mvvm.Messaging;

namespace DraraRen.Controls;

/// <summary>
/// EditProfileView
/// </summary>
/// <seealso cref="Microsoft.Maui.Controls.ContentView" />
[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class EditProfileView : ContentView
{
    /// <summary>
    /// The show profile name property
    /// </summary>
    public static readonly BindableProperty ShowProfileNameProperty = BindableProperty.Create(nameof(ShowProfileName), typeof(bool), typeof(EditProfileView), false, defaultBindingMode: BindingMode.TwoWay);

    /// <summary>
    /// The TwoWay default means a bound source also receives any value set on this control, with no
    /// Mode given in XAML.
    /// </summary>
    public static readonly BindableProperty ShowUndefinedOptionsProperty = BindableProperty.Create(nameof(ShowUndefinedOptions), typeof(bool), typeof(EditProfileView), false, defaultBindingMode: BindingMode.TwoWay);

    /// <summary>
    /// The default is string.Empty, so the getter returns empty, not null, until a value is set.
    /// </summary>
    public static readonly BindableProperty UnchangedInfoProperty = BindableProperty.Create(nameof(UnchangedInfo), typeof(string), typeof(EditProfileView), string.Empty, defaultBindingMode: BindingMode.TwoWay);

    public EditProfileView()
    {
        // Loads the compiled XAML layout, so its child elements exist only after this call.
        InitializeComponent();
    }

    public bool ShowProfileName
    {
        get => (bool)GetValue(ShowProfileNameProperty);
        set => SetValue(ShowProfileNameProperty, value);
    }

    public bool ShowUndefinedOptions
    {
        get => (bool)GetValue(ShowUndefinedOptionsProperty);
        set => SetValue(ShowUndefinedOptionsProperty, value);
    }

    public string UnchangedInfo
    {
        get => (string)GetValue(UnchangedInfoProperty);
        set => SetValue(UnchangedInfoProperty, value);
    }
}
