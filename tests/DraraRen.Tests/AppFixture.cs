using DraraRen.Base;
using Host;
using Microsoft.Maui.StandIn;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DraraRen.Tests;

/// <summary>
/// One app per test run, started as the host starts it, with its own data folder.
/// </summary>
public sealed class AppFixture : IAsyncLifetime
{
    public Phone Phone { get; private set; } = new Phone();

    public async Task InitializeAsync()
    {
        MauiPlatform.DataFolder = Path.Combine(Path.GetTempPath(), "DraraRen.Tests", Guid.NewGuid().ToString());
        await Phone.StartAsync();
    }

    public Task DisposeAsync() => Task.CompletedTask;

    /// <summary>Closes the app and starts it again, as after the user left it; the data folder stays.</summary>
    public async Task RestartAsync()
    {
        await Phone.StopAsync();
        Phone = new Phone();
        await Phone.StartAsync();
    }

    /// <summary>Goes to a route and returns the page Shell shows there.</summary>
    public async Task<T> OpenAsync<T>(string route) where T : Page
    {
        // Coming from another page, as a user does, so the page appears afresh.
        if (await OnMainAsync(() => Phone.CurrentRoute) == route)
            await Phone.GoToAsync(route == "//about" ? "//description" : "//about");
        await Phone.GoToAsync(route);
        return await OnMainAsync(() => (T)Phone.CurrentPage);
    }

    public static async Task<T> OnMainAsync<T>(Func<T> read)
    {
        T result = default;
        await Phone.MainThread.Invoke(() => result = read());
        return result;
    }

    public static Task OnMainAsync(Action action) => Phone.MainThread.Invoke(action);

    /// <summary>Waits until the condition, read on the main thread, holds.</summary>
    public static async Task WaitForAsync(Func<bool> condition, int timeoutMs = 20000)
    {
        var end = DateTime.UtcNow.AddMilliseconds(timeoutMs);
        while (!await OnMainAsync(condition))
        {
            if (DateTime.UtcNow > end)
                throw new TimeoutException("Condition not reached");
            await Task.Delay(50);
        }
    }

    public static int MessageCount => MauiPlatform.Messages.Count;

    /// <summary>The alerts and toasts shown since the given count.</summary>
    public static List<string> MessagesSince(int count)
    {
        lock (MauiPlatform.Messages)
            return MauiPlatform.Messages.Skip(count).ToList();
    }

    /// <summary>The elements under root that are shown: they and all their parents up to root are visible.</summary>
    public static IEnumerable<T> Shown<T>(Element root) where T : VisualElement
        => root.GetVisualTreeDescendants().OfType<T>().Where(element =>
        {
            for (Element e = element; e != null && e != root.Parent; e = e.Parent)
                if (e is VisualElement { IsVisible: false })
                    return false;
            return true;
        });

    /// <summary>Presses the shown button with this text, or this image.</summary>
    public static async Task PressAsync(Element root, string textOrImage)
    {
        Button button = null;
        await WaitForAsync(() => (button = Shown<Button>(root).FirstOrDefault(b => b.Text == textOrImage || (b.ImageSource as FileImageSource)?.File == textOrImage)) != null);
        await OnMainAsync(button.SendClicked);
    }

    /// <summary>Types into the entry with this name in the view's XAML.</summary>
    public static Task TypeAsync(Element view, string entryName, string text) => OnMainAsync(() =>
        view.FindByName<InputView>(entryName).Text = text);

    /// <summary>Presses "create" on a profile page and names the new profile in its editor.</summary>
    public static async Task<Controls.EditProfileView> CreateProfileAsync(Page page, string name)
    {
        await PressAsync(page, Text("Profiles_CreateNewCmd"));
        var editor = await OnMainAsync(() => Shown<Controls.EditProfileView>(page).Single());
        await TypeAsync(editor, "ProfileNameEntry", name);
        return editor;
    }

    /// <summary>Checks the shown radio button with this text.</summary>
    public static async Task CheckAsync(Element root, string text)
    {
        RadioButton button = null;
        await WaitForAsync(() => (button = Shown<RadioButton>(root).FirstOrDefault(b => (b as Controls.LabeledRadioButton)?.Text == text || b.Content as string == text)) != null);
        await OnMainAsync(() => button.IsChecked = true);
    }

    /// <summary>Turns developer mode on as a user does: seven quick taps on the About logo.</summary>
    public async Task DevModeOnAsync()
    {
        var page = await OpenAsync<Pages.AboutPage>("//about");
        var logo = await OnMainAsync(() => page.GetVisualTreeDescendants().OfType<Image>().Single());
        for (int i = 0; i < 7; i++)
            await OnMainAsync(() => Tap(logo));
    }

    /// <summary>A tap on a view: its tap gesture's command runs.</summary>
    public static void Tap(View view)
    {
        var tap = view.GestureRecognizers.OfType<TapGestureRecognizer>().First();
        tap.Command.Execute(tap.CommandParameter);
    }

    public static string Text(string key) => PrisaRiaResUi.Get(key);
}

[CollectionDefinition("App")]
public class AppCollection : ICollectionFixture<AppFixture>
{
}
