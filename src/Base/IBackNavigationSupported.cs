namespace DraraRen.Base;

public interface IBackNavigationSupported
{
    /// <summary>
    /// True when the view model handled the back press itself.
    /// </summary>
    bool GoBack();
}
