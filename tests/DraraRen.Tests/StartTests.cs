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
}
