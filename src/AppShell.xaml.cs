/*
 * Shell that rebuilds its title bar after each navigation as a centered white label holding the
 * "Title" text from PrisaRiaResUi. Both navigation hooks call the base handler first and log
 * exceptions instead of letting them propagate.
 */
using DraraRen.Base;
using DraraRen.Pages;
using DraraRen.ViewModels;

namespace DraraRen
{
    public partial class AppShell : Shell
    {
        public AppShell()
        {
            InitializeComponent();
        }

        protected override void OnNavigating(ShellNavigatingEventArgs args)
        {
            base.OnNavigating(args);

            // A failure while reading the static flag is only logged, and navigation goes on.
            try
            {
                bool isWorking = NfcSendConfigViewModel.IsWorking;
            }
            catch (Exception ex)
            {
                Base.Log.Base.e(ex);
            };
        }

        protected override void OnNavigated(ShellNavigatedEventArgs args)
        {
            base.OnNavigated(args);
            try
            {
                var titleStack = new Label
                {
                    Text = PrisaRiaResUi.Get("Title"),
                    VerticalOptions = LayoutOptions.Center,
                    FontSize = 18
                };

                // If the color name fails to parse, the label keeps its default text color.
                if (Color.TryParse("white", out var color))
                    titleStack.TextColor = color;

                // Replaces the title view declared in XAML after every navigation, so the title
                // shows the current PrisaRiaResUi text.
                Shell.SetTitleView(this, titleStack);
            }
            catch (Exception ex)
            {
                // Logging here leaves the previous title view in place when the refresh fails.
                Base.Log.Base.e($"Title: Error while refreshing", ex);
            }
        }
    }
}
