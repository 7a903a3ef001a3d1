using DraraRen.Pages;

namespace DraraRen.Tests;

[Collection("App")]
public class StartTests(AppFixture app)
{
    [Fact]
    public async Task TheAppStartsOnThePincodeProfiles()
    {
        await app.OpenAsync<Page>("//start/pincode/profile");
        Assert.Equal("//start/pincode/profile", await AppFixture.OnMainAsync(() => app.Phone.CurrentRoute));
        Assert.IsType<ProfilesPincodePage>(await AppFixture.OnMainAsync(() => app.Phone.CurrentPage));
    }

    [Theory]
    [InlineData("//start/pincode/profile", typeof(ProfilesPincodePage))]
    [InlineData("//start/pincode/manualconfig", typeof(ManualConfigPincodePage))]
    [InlineData("//start/pincode/execute", typeof(ExecutePincodePage))]
    [InlineData("//start/fingerprint/profile", typeof(ProfilesFingerprintPage))]
    [InlineData("//start/fingerprint/manualconfig", typeof(ManualConfigFingerprintPage))]
    [InlineData("//start/fingerprint/execute", typeof(ExecuteFingerprintPage))]
    [InlineData("//start/nfc/profile", typeof(ProfilesNfcPage))]
    [InlineData("//start/nfc/manualconfig", typeof(ManualConfigNfcPage))]
    [InlineData("//start/nfc/execute", typeof(ExecuteNfcPage))]
    [InlineData("//description", typeof(ViewDocumentManualPage))]
    [InlineData("//termsofuse", typeof(ViewDocumentTermsOfUsePage))]
    [InlineData("//privacypolicy", typeof(ViewDocumentPrivacyPolicePage))]
    [InlineData("//about", typeof(AboutPage))]
    public async Task EveryRouteOpensItsPageWithItsViewModel(string route, Type pageType)
    {
        var page = await app.OpenAsync<Page>(route);
        Assert.IsType(pageType, page);
        Assert.NotNull(await AppFixture.OnMainAsync(() => page.BindingContext));
    }
}
