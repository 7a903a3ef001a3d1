namespace DraraRen.Base;

/// <summary>
/// The routes the user has visited. The newest one is kept in Preferences under App.LastRouteKey,
/// so the next start can reopen it.
/// </summary>
public class InternalNavigationStack
{
    private readonly List<string> _routes = new();

    public static InternalNavigationStack Instance { get; } = new InternalNavigationStack();

    public void Push(string uri)
    {
        lock (_routes)
        {
            _routes.Add(uri);
        }
        try
        {
            Preferences.Default.Set(App.LastRouteKey, uri);
        }
        catch (Exception ex)
        {
            Log.Base.e(ex);
        }
    }

    /// <summary>
    /// A top-level page was reached: only the current route stays.
    /// </summary>
    public void Rebase()
    {
        lock (_routes)
        {
            if (_routes.Count > 1)
                _routes.RemoveRange(0, _routes.Count - 1);
        }
    }
}
