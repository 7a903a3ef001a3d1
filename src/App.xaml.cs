/*
 * Maps the thread culture to German, Chinese or US English, then shows the shell in the light
 * theme. On start, it reopens the route saved under LastRouteKey, if there is one. From then on,
 * each non-blank navigation location is pushed onto InternalNavigationStack.
 */
using DraraRen.Base;

namespace DraraRen;

public partial class App : Microsoft.Maui.Controls.Application
{
	public const string LastRouteKey = "lastRoute";

	private string LastRoute
	{
		get
		{
			try
			{
				// If reading the preference fails, an empty route is returned, so start-up skips
				// restoring.
				return Microsoft.Maui.Storage.Preferences.Default.Get(LastRouteKey, string.Empty);
			}
			catch (Exception)
			{
			}
			return string.Empty;
		}
	}

	public App() 
	{
		InitializeComponent();
		UpdateCulture();

		MainPage = new AppShell();
		Current.UserAppTheme = Microsoft.Maui.ApplicationModel.AppTheme.Light;
	}

	private void UpdateCulture()
	{
		string name;
		// For example, "de" from de-AT becomes de-de, and "fr" falls back to en-US.
		switch (System.Threading.Thread.CurrentThread.CurrentCulture.TwoLetterISOLanguageName.ToLower())
		{
			case "de":
				name = "de-de";
				break;
			case "zh":
				name = "zh";
				break;
			default:
				name = "en-US";
				break;
		}
		System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo(name);
		System.Threading.Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo(name);
	}

	protected override void OnStart()
	{
		base.OnStart();
		var lastRoute = LastRoute;
		if (!string.IsNullOrEmpty(lastRoute))
		{
			try
			{
				// Saved execute or manualconfig routes reopen at profile instead.
				_ = Shell.Current.GoToAsync(lastRoute.Replace("execute", "profile").Replace("manualconfig", "profile"));
			}
			catch (Exception)
			{
			}
		}

		// Removing before adding keeps a single handler if OnStart runs again.
		Shell.Current.Navigated -= CurrentNavigated;
		Shell.Current.Navigated += CurrentNavigated;
	}

	private void CurrentNavigated(object? sender, ShellNavigatedEventArgs e)
	{
		string? uri = e?.Current?.Location?.OriginalString;
		DraraRen.Base.Log.Base.d($"CurrentNavigated - {uri}");
		if (!string.IsNullOrWhiteSpace(uri))
		{
			InternalNavigationStack.Instance.Push(uri);
		}
	}
}
