/*
 * Checks that the manual, terms of use and privacy policy pages load the right document into their
 * WebView, and that the phone's language picks both these documents and the app's texts.
 * DocumentOf finds the page's single WebView on the main thread and polls until its source yields
 * a URL or an HTML string, which the tests then compare. The language theory sets the phone's
 * language and restarts the app. Its finally block sets en-US and restarts again, so later tests
 * in the App collection see English.
 */
using DraraRen.Pages;
using Host;

namespace DraraRen.Tests;

[Collection("App")]
public class DocumentAndLanguageTests(AppFixture app)
{
    private static async Task<string> DocumentOf(Page page)
    {
        var webView = await AppFixture.OnMainAsync(() => page.GetVisualTreeDescendants().OfType<WebView>().Single());
        string text = null;
        // The source may not be set yet when the page opens, so the wait repeats until the switch
        // finds a URL or HTML source; a source of any other type keeps it waiting.
        await AppFixture.WaitForAsync(() => (text = webView.Source switch
        {
            UrlWebViewSource url => url.Url,
            HtmlWebViewSource html => html.Html,
            _ => null
        }) != null);
        return text;
    }

    [Fact]
    public async Task TheManualIsTheCurrentLanguagesFile()
    {
        var page = await app.OpenAsync<ViewDocumentManualPage>("//description");
        // The manual is given as a file name through a URL source, so the whole string is
        // compared, not searched.
        Assert.Equal("manual.en.htm", await DocumentOf(page));
    }

    [Fact]
    public async Task TheTermsOfUseShowWithoutLinks()
    {
        var page = await app.OpenAsync<ViewDocumentTermsOfUsePage>("//termsofuse");
        string html = await DocumentOf(page);
        Assert.Contains("<h1>Terms of use</h1>", html);
        // No "<a" anywhere in the HTML shows that every link was taken out of the terms before
        // display.
        Assert.DoesNotContain("<a", html);
        Assert.Contains("the terms.", html);
    }

    [Fact]
    public async Task ThePrivacyPolicyShows()
    {
        var page = await app.OpenAsync<ViewDocumentPrivacyPolicePage>("//privacypolicy");
        Assert.Contains("<h1>Privacy policy</h1>", await DocumentOf(page));
    }

    [Theory]
    [InlineData("de-AT", "manual.de.htm", "<h1>Datenschutzerklärung</h1>", "Profile")]
    [InlineData("zh-CN", "manual.zh.htm", "<h1>隐私政策</h1>", "Profiles")]
    public async Task TextsAndDocumentsFollowThePhonesLanguage(string language, string manual, string privacy, string profilesTab)
    {
        try
        {
            Phone.SetLanguage(language);
            await app.RestartAsync();

            Assert.Equal(manual, await DocumentOf(await app.OpenAsync<ViewDocumentManualPage>("//description")));
            Assert.Contains(privacy, await DocumentOf(await app.OpenAsync<ViewDocumentPrivacyPolicePage>("//privacypolicy")));
            await app.OpenAsync<ProfilesPincodePage>("//start/pincode/profile");
            Assert.Equal(profilesTab, await AppFixture.OnMainAsync(() => app.Phone.CurrentTitle));
        }
        finally
        {
            Phone.SetLanguage("en-US");
            await app.RestartAsync();
        }
    }
}
