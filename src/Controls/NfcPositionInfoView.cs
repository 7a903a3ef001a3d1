using DraraRen.ViewModels;

namespace DraraRen.Controls;

/// <summary>
/// Shows where to hold the phone to the lock, cycling the images of NfcPositionInfoViewModel while
/// the view is loaded.
/// </summary>
public class NfcPositionInfoView : ContentView
{
    public static readonly BindableProperty ShowOnlyFingerprintProperty = BindableProperty.Create(nameof(ShowOnlyFingerprint), typeof(bool), typeof(NfcPositionInfoView), false,
        propertyChanged: (bindable, oldValue, newValue) => ((NfcPositionInfoView)bindable)._viewModel.ShowOnlyFingerprint = (bool)newValue);

    private readonly NfcPositionInfoViewModel _viewModel = new();

    public NfcPositionInfoView()
    {
        var image = new Image { HeightRequest = 200, BindingContext = _viewModel };
        image.SetBinding(Image.SourceProperty, nameof(NfcPositionInfoViewModel.ImageName));
        Content = image;
        Loaded += (s, e) => _viewModel.Start();
        Unloaded += (s, e) => _viewModel.Stop();
    }

    public bool ShowOnlyFingerprint
    {
        get => (bool)GetValue(ShowOnlyFingerprintProperty);
        set => SetValue(ShowOnlyFingerprintProperty, value);
    }
}
