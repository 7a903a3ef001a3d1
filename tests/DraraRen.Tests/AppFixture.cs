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
    public Phone Phone { get; } = new Phone();

    public async Task InitializeAsync()
    {
        MauiPlatform.DataFolder = Path.Combine(Path.GetTempPath(), "DraraRen.Tests", Guid.NewGuid().ToString());
        await Phone.StartAsync();
    }

    public Task DisposeAsync() => Task.CompletedTask;

    /// <summary>Goes to a route and returns the page Shell shows there.</summary>
    public async Task<T> OpenAsync<T>(string route) where T : Page
    {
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
