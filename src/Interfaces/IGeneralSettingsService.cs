/*
 * Holds the developer-mode switch, with an event for anyone following its changes.
 */
namespace DraraRen.Interfaces;

public interface IGeneralSettingsService
{
    event EventHandler DevModeChanged;

    void SetDevMode(bool isDevMode);

    bool IsDevModeEnabled();
}
