namespace DraraRen.Base;

/// <summary>
/// Base of the pages: its view model is the binding context and follows the page's appearing,
/// navigation and disappearing; the back button goes to the view model first.
/// </summary>
public class ContentBasePage : ContentPage
{
    private readonly BaseViewModel _viewModel;

    public ContentBasePage()
    {
    }

    public ContentBasePage(BaseViewModel viewModel)
    {
        _viewModel = viewModel;
        BindingContext = viewModel;
    }

    protected override void OnAppearing()
    {
        base.OnAppearing();
        _viewModel?.ExecuteOnAppearing();
    }

    protected override void OnNavigatedTo(NavigatedToEventArgs args)
    {
        base.OnNavigatedTo(args);
        _viewModel?.ExecuteOnNavigated();
    }

    protected override void OnDisappearing()
    {
        base.OnDisappearing();
        _viewModel?.ExecuteOnDisappearing();
    }

    protected override bool OnBackButtonPressed()
    {
        if (_viewModel is IBackNavigationSupported backNavigation && backNavigation.GoBack())
            return true;
        return base.OnBackButtonPressed();
    }
}
