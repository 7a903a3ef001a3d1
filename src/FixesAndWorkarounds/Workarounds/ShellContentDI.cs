/*
 * When Shell navigates away from this content, clears the page ShellContent holds in its
 * non-public ContentCache property, then stops listening until the content appears again.
 */
using System.Reflection;

namespace DraraRen.FixesAndWorkarounds.Workarounds;

public class ShellContentDI : ShellContent
{
    Shell Shell => Parent?.Parent?.Parent as Shell;
    ShellContent CurrentShellContent => Shell?.CurrentItem?.CurrentItem?.CurrentItem;

    protected override void OnAppearing()
    {
        base.OnAppearing();
        // Removing the handler before adding it keeps repeated appearances from subscribing it
        // twice.
        Shell.Navigated -= OnShellNavigated;
        Shell.Navigated += OnShellNavigated;
    }

    void OnShellNavigated(object sender, ShellNavigatedEventArgs e)
    {
        if (this != CurrentShellContent)
        {
            var cachedContentProperty = typeof(ShellContent).GetProperty("ContentCache", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.FlattenHierarchy);
            cachedContentProperty.SetValue(this, null);

            Shell.Navigated -= OnShellNavigated;
        }
    }
}
