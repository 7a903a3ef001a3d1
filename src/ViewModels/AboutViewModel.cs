/*
 * Supplies the About page with the app name, version, build date, info text and log history, and
 * switches on developer mode after rapid tapping. Each tap through ActivateDevModeCommand is
 * timestamped into a list. Seven taps within three seconds store the mode through the general
 * settings service, set IsDevMode and show an alert.
 */
using System.Windows.Input;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Maui.Controls;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Storage;
using DraraRen.Base;
using DraraRen.Interfaces;

namespace DraraRen.ViewModels;

public class AboutViewModel : BaseViewModel
{
    /// <summary>
    /// The number of consecutive taps that must fall inside the time window.
    /// </summary>
    private const int RequiredTapCountForDevMode = 7;
    private const int RequiredTapMaxTimeInSec = 3; // seconds

    private string _version;
    public string Version
    {
        get => _version;
        set => SetProperty(ref _version, value);
    }

    private string _buildDate;
    public string BuildDate
    {
        get => _buildDate;
        set => SetProperty(ref _buildDate, value);
    }

    private string _appName;
    public string AppName
    {
        get => _appName;
        set => SetProperty(ref _appName, value);
    }

    private string _infoText;
    public string InfoText
    {
        get => _infoText;
        set => SetProperty(ref _infoText, value);
    }

    private bool _isDevMode;
    public bool IsDevMode
    {
        get => _isDevMode;
        set => SetProperty(ref _isDevMode, value);
    }

    private string _logText;
    public string LogText
    {
        get => _logText;
        set => SetProperty(ref _logText, value);
    }

    /// <summary>
    /// The getter builds a new RelayCommand on every read, though each one calls the same method.
    /// </summary>
    public ICommand ActivateDevModeCommand => new RelayCommand(this.ActivateDevMode);

    private readonly IGeneralSettingsService _generalSettingsService;
    /// <summary>
    /// The lock is static, so it is shared by every instance, while each instance keeps its own
    /// timestamp list.
    /// </summary>
    private static readonly object _sync = new object();
    private System.Collections.Generic.List<DateTime> _dateList = new System.Collections.Generic.List<DateTime>();

    public AboutViewModel(IGeneralSettingsService generalSettingsService)
    {
        _generalSettingsService = generalSettingsService;
        InitData();
    }

    public override void ExecuteOnAppearing()
    {
        base.ExecuteOnAppearing();
        // The log text is reloaded every time the page appears, not only when the view model is
        // constructed.
        this.LogText = Log.GetLogHistory();
    }

    private void InitData()
    {
        this.AppName = "ConfigApp";
        this.Version = $"Version: {VersionTracking.CurrentVersion}";

        // The build date is read on a background task. BuildDate stays unset until the read
        // completes and is then assigned from that task.
        Task.Run(async () =>
        {
            this.BuildDate = $"Build: {await ResReader.LoadMauiAssetAsync("BuildDate.txt")}";
        });

        this.InfoText = PrisaRiaResUi.Get("About_Text");
        // The initial value comes from the settings service rather than from earlier taps.
        this.IsDevMode = _generalSettingsService.IsDevModeEnabled();
    }

    private void ActivateDevMode()
    {
        var doActivate = false;
        lock (_sync)
        {
            _dateList.Add(DateTime.UtcNow);

            // Only the seven most recent taps are kept, so the window slides forward with each new
            // tap.
            while (_dateList.Count > RequiredTapCountForDevMode)
            {
                _dateList.RemoveAt(0);
            }

            if (_dateList.Count == RequiredTapCountForDevMode)
            {
                var firstDate = _dateList[0];
                var diff = DateTime.UtcNow - firstDate;
                // Taps at 0.0, 0.4 … 2.4 s give a gap of 2.4 s, which is under 3 s, so the mode
                // activates. If the seventh tap lands at 3.2 s, the eighth tap drops the first
                // timestamp and measures from the second one.
                if (diff < TimeSpan.FromSeconds(RequiredTapMaxTimeInSec))
                {
                    doActivate = true;
                    // Counting starts again, so further taps do not activate it once more.
                    _dateList.Clear();
                }
            }
        }

        // The settings call and the alert run outside the lock, using the flag captured inside it.
        if (doActivate)
        {
            _generalSettingsService.SetDevMode(true);
            this.IsDevMode = true;

            // The alert task is not awaited, so the method returns while the alert is still
            // showing.
            Application.Current.MainPage.DisplayAlert(PrisaRiaResUi.Get("DevMode_Title"), PrisaRiaResUi.Get("DevMode_ActivatedInfo"), PrisaRiaResUi.Get("OK"));
        }
    }
}
