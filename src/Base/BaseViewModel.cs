using System.ComponentModel;
using CommunityToolkit.Mvvm.ComponentModel;

namespace DraraRen.Base;

/// <summary>
/// Base of the view models: property change notification, a modified flag, and the page life
/// cycle that ContentBasePage forwards.
/// </summary>
public class BaseViewModel : ObservableObject
{
    private bool _isModified;

    /// <summary>
    /// True while the page of this view model is shown.
    /// </summary>
    public bool IsActive { get; private set; }

    /// <summary>
    /// Set by any property change since the last ResetIsModified.
    /// </summary>
    public bool IsModified => _isModified;

    public void NotifyPropertyChanged(string propertyName) => OnPropertyChanged(propertyName);

    public void ResetIsModified() => _isModified = false;

    protected override void OnPropertyChanged(PropertyChangedEventArgs e)
    {
        _isModified = true;
        base.OnPropertyChanged(e);
    }

    public virtual void ExecuteOnAppearing()
    {
        IsActive = true;
    }

    public virtual void ExecuteOnNavigated()
    {
    }

    public virtual void ExecuteOnDisappearing()
    {
        IsActive = false;
    }
}
