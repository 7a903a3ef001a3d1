/*
 * Keeps a developer-mode flag in memory and raises DevModeChanged after every SetDevMode call,
 * even when the value is unchanged.
 */
using DraraRen.Base;
using DraraRen.Interfaces;

namespace DraraRen.Services;

public class GeneralSettingsService : IGeneralSettingsService
{
    public event EventHandler DevModeChanged;
    
    private bool _isDevMode;

    public void SetDevMode(bool isDevMode)
    {
        _isDevMode = isDevMode;
        // Handler exceptions are logged and swallowed, so the new flag stays stored even if a
        // subscriber throws.
        try
        { 
            this.DevModeChanged?.Invoke(this, EventArgs.Empty);
        }
        catch (Exception e)
        {
            Log.Base.e(e);
        }
    }

    public bool IsDevModeEnabled()
    {
        return _isDevMode;
    }
}
