/*
 * Checks the About page in the shared running app. Its labels must show the app name, a version
 * starting with 1.0 and the localized about text. Tapping the logo turns developer mode on only
 * when seven taps come quickly, and then an activation message and the log appear, with the log
 * recording later navigation.
 */
using DraraRen.Pages;
using DraraRen.ViewModels;

namespace DraraRen.Tests;

/// <summary>
/// Uses the one app of AppFixture, shared with the other classes in this collection, one test at a
/// time.
/// </summary>
[Collection("App")]
public class AboutTests(AppFixture app)
{
    [Fact]
    public async Task AboutShowsNameVersionAndText()
    {
        var page = await app.OpenAsync<AboutPage>("//about");
        var labels = await AppFixture.OnMainAsync(() => page.GetVisualTreeDescendants().OfType<Label>().Select(l => l.Text).ToList());
        Assert.Contains("ConfigApp", labels);
        Assert.Contains(labels, text => text != null && text.StartsWith("Version: 1.0"));
        Assert.Contains(AppFixture.Text("About_Text"), labels);
    }

    [Fact]
    public async Task SevenQuickTapsOnTheLogoTurnDeveloperModeOnAndShowTheLog()
    {
        await app.RestartAsync();
        var page = await app.OpenAsync<AboutPage>("//about");
        var logo = await AppFixture.OnMainAsync(() => page.GetVisualTreeDescendants().OfType<Image>().Single());
        // Only messages after this count are searched below.
        int before = AppFixture.MessageCount;

        // Seven taps with 600 ms between each, which is too slow to count as quick taps.
        for (int i = 0; i < 6; i++)
        {
            await AppFixture.OnMainAsync(() => AppFixture.Tap(logo));
            await Task.Delay(600);
        }
        await AppFixture.OnMainAsync(() => AppFixture.Tap(logo));
        Assert.False(await AppFixture.OnMainAsync(() => ((AboutViewModel)page.BindingContext).IsDevMode));

        for (int i = 0; i < 7; i++)
            await AppFixture.OnMainAsync(() => AppFixture.Tap(logo));

        Assert.True(await AppFixture.OnMainAsync(() => ((AboutViewModel)page.BindingContext).IsDevMode));
        await AppFixture.WaitForAsync(() => AppFixture.MessagesSince(before).Contains($"{AppFixture.Text("DevMode_Title")}: {AppFixture.Text("DevMode_ActivatedInfo")}"));
        var log = await AppFixture.OnMainAsync(() => page.GetVisualTreeDescendants().OfType<Editor>().Single());
        Assert.True(await AppFixture.OnMainAsync(() => log.IsVisible));
        // Leaving the page and coming back makes it appear afresh, and that navigation should show
        // up in the log as CurrentNavigated.
        await app.OpenAsync<Page>("//start/pincode/profile");
        await app.OpenAsync<AboutPage>("//about");
        Assert.Contains("CurrentNavigated", await AppFixture.OnMainAsync(() => log.Text));
    }
}
