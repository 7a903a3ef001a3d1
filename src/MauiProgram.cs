using CommunityToolkit.Maui;
using Maui.FixesAndWorkarounds;
using DraraRen.Interfaces;
using DraraRen.Pages;
using DraraRen.Platforms;
using DraraRen.Services;
using DraraRen.ViewModels;

namespace DraraRen
{
    public static class MauiProgram
    {
        public static MauiApp CreateMauiApp()
        {
            // Builds the service container; pages and view models are resolved from it, so a type
            // missing here cannot be injected.
            var builder = MauiApp.CreateBuilder();
            builder
                .UseMauiCommunityToolkit()
                .UseMauiApp<App>()
                .ConfigureMauiWorkarounds()
                .ConfigureMauiHandlers(handlers =>
                {
                    // Every CollectionView in the app is rendered by the custom handler instead of
                    // the default one.
#if ANDROID
                    handlers.AddHandler<CollectionView, CustomCollectionViewHandler>();
#endif
                })
                .ConfigureEssentials(essentials =>
                {
                    // Version tracking must be enabled here before VersionTracking.CurrentVersion
                    // is read on the About page.
                    essentials.UseVersionTracking();
                })
                .ConfigureFonts(fonts =>
                {
                    // The alias, not the file name, is what XAML and styles refer to; renaming it
                    // breaks every FontFamily that uses it.
                    fonts.AddFont("interstate_regular.otf", "InterstateRegular");
                    fonts.AddFont("interstate_bold.otf", "InterstateBold");
                });

            // Platform implementation of NfcService, needed to access the Interface.
            builder.Services.AddSingleton<INfcVService, NfcVService>();

            // Interface ISettingsService is used in all platforms from the same implementation SettingsService.
            builder.Services.AddSingleton<ISettingsService, SettingsService>();
            // Services are singletons, so profile and NFC state is shared by every view model for
            // the app's lifetime.
            builder.Services.AddSingleton<IProfileService, ProfileService>();
            builder.Services.AddSingleton<ISt25dvProcessorService, St25dvProcessorService>();
            builder.Services.AddSingleton<INfcTaLockService, NfcTaLockService>();
            builder.Services.AddSingleton<INfcVertoLockService, NfcVertoLockService>();
            builder.Services.AddSingleton<IGeneralSettingsService, GeneralSettingsService>();

            // ViewModels
            builder.Services.AddSingleton<AboutViewModel>();

            // Transient: each resolution gets a fresh instance, unlike the Verto variant below,
            // which keeps its state between visits.
            builder.Services.AddTransient<NfcSendConfigViewModel>();
            builder.Services.AddSingleton<VertoNfcSendConfigViewModel>();

            // profiles
            builder.Services.AddSingleton<ProfilesFingerprintViewModel>();
            // Singleton view models keep their edited values while the user moves between pages.
            builder.Services.AddSingleton<ProfilesPincodeViewModel>();
            builder.Services.AddSingleton<ProfilesNfcViewModel>();

            // manual config from ProfilesPage
            builder.Services.AddSingleton<ManualConfigFingerprintViewModel>();
            builder.Services.AddSingleton<ManualConfigPincodeViewModel>();
            builder.Services.AddSingleton<ManualConfigNfcViewModel>();

            // Execute Config
            builder.Services.AddSingleton<ExecuteFingerprintViewModel>();
            builder.Services.AddSingleton<ExecutePincodeViewModel>();
            builder.Services.AddSingleton<ExecuteNfcViewModel>();

            // Documents
            builder.Services.AddSingleton<DocumentManualViewModel>();
            builder.Services.AddSingleton<DocumentPrivacyPolicyViewModel>();
            builder.Services.AddSingleton<DocumentTermsOfUseViewModel>();


            // Pages
            builder.Services.AddSingleton<AboutPage>();
            builder.Services.AddSingleton<ProfilesFingerprintPage>();
            builder.Services.AddSingleton<ProfilesPincodePage>();
            builder.Services.AddSingleton<ProfilesNfcPage>();

            builder.Services.AddSingleton<ManualConfigFingerprintPage>();
            builder.Services.AddSingleton<ManualConfigPincodePage>();
            builder.Services.AddSingleton<ManualConfigNfcPage>();

            builder.Services.AddSingleton<ExecuteFingerprintPage>();
            builder.Services.AddSingleton<ExecutePincodePage>();
            builder.Services.AddSingleton<ExecuteNfcPage>();

            builder.Services.AddSingleton<ViewDocumentManualPage>();
            builder.Services.AddSingleton<ViewDocumentPrivacyPolicePage>();
            builder.Services.AddSingleton<ViewDocumentTermsOfUsePage>();
            // Nothing registered after Build is visible to the app.
            return builder.Build();
        }
    }
}
