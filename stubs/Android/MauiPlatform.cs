// Stand-in for the MAUI platform layer that Android supplies on a phone: the main thread and its
// dispatcher, Preferences kept in a data folder, app-package files from src/Resources/Raw,
// AppInfo/VersionTracking, DeviceInfo, and a window handler that lets Shell create its pages from
// the app's container and lets alerts complete. Nothing is drawn; alerts and toasts are written to
// the console and answered.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Internals;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Dispatching;
using Microsoft.Maui.Handlers;
using Microsoft.Maui.Storage;

namespace Microsoft.Maui.StandIn
{
    public static class MauiPlatform
    {
        private static bool _installed;

        /// <summary>Where Preferences are kept: DRARAREN_DATA, else the user's local data folder.</summary>
        public static string DataFolder { get; set; } = Environment.GetEnvironmentVariable("DRARAREN_DATA")
            ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "DraraRen");

        /// <summary>Every alert and toast shown, as "title: message", oldest first.</summary>
        public static List<string> Messages { get; } = new();

        /// <summary>The answer to an alert (title, message): OK/accept unless a caller sets another.</summary>
        public static Func<string, string, bool> AlertAnswer { get; set; } = (title, message) => true;

        public static MainLooper Looper { get; } = new MainLooper();

        public static void Install()
        {
            if (_installed)
                return;
            _installed = true;
            SetInternal(typeof(Preferences), "SetDefault", new FilePreferences());
            SetInternal(typeof(FileSystem), "SetCurrent", new PackageFileSystem());
            SetInternal(typeof(AppInfo), "SetCurrent", new StandInAppInfo());
            SetInternal(typeof(DeviceInfo), "SetCurrent", new StandInDeviceInfo());
            typeof(MainThread).GetMethod("SetCustomImplementation", BindingFlags.Static | BindingFlags.NonPublic)
                .Invoke(null, [(Func<bool>)(() => Looper.IsMainThread), (Action<Action>)Looper.Post]);
            DispatcherProvider.SetCurrent(new LooperDispatcherProvider());
        }

        private static void SetInternal(Type type, string method, object implementation)
            => type.GetMethod(method, BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, [implementation]);

        /// <summary>What MauiAppCompatActivity does on a phone: the app's window, with a handler.</summary>
        public static IWindow CreateWindow(IPlatformApplication platformApplication)
        {
            var context = new MauiContext(new WindowServices(platformApplication.Services));
            var window = platformApplication.Application.CreateWindow(new ActivationState(context));
            var handler = new StandInWindowHandler();
            handler.SetMauiContext(context);
            ((Element)window).Handler = handler;
            if (window is Window { Page: Shell shell })
            {
                // The page's handler is what makes the window take alerts.
                var shellHandler = new StandInViewHandler();
                shellHandler.SetMauiContext(context);
                shell.Handler = shellHandler;
                shell.PropertyChanged += (sender, e) =>
                {
                    if (e.PropertyName == nameof(Shell.CurrentState))
                        CreateCurrentPage(shell);
                };
                CreateCurrentPage(shell);
            }
            window.Created();
            return window;
        }

        /// <summary>
        /// What Shell's renderer does on a phone: creates the page of the current content and shows
        /// it, so that content and page appear, again too when another flyout entry was shown between.
        /// </summary>
        private static void CreateCurrentPage(Shell shell)
        {
            if (shell.CurrentItem?.CurrentItem?.CurrentItem is not ShellContent content)
                return;
            ((IShellContentController)content).GetOrCreateContent();
            typeof(BaseShellItem).GetMethod("SendAppearing", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(content, null);
        }

        public static void Show(string text)
        {
            lock (Messages)
                Messages.Add(text);
            Console.WriteLine(text);
        }

        private static Task<bool> DisplayAlert(Page page, AlertArguments args)
        {
            Show($"{args.Title}: {args.Message}");
            // No dialog is shown: the answer comes from AlertAnswer at once, accept by default.
            return Task.FromResult(AlertAnswer(args.Title, args.Message));
        }

        /// <summary>The app's services, plus the answer to alerts that MAUI looks up by key.</summary>
        private sealed class WindowServices(IServiceProvider services) : IServiceProvider, IKeyedServiceProvider
        {
            public object GetService(Type serviceType) => services.GetService(serviceType);

            public object GetKeyedService(Type serviceType, object serviceKey)
            {
                if (Equals(serviceKey, "Microsoft.Maui.Controls.DisplayAlert"))
                    return (Func<Page, AlertArguments, Task<bool>>)DisplayAlert;
                return (services as IKeyedServiceProvider)?.GetKeyedService(serviceType, serviceKey);
            }

            public object GetRequiredKeyedService(Type serviceType, object serviceKey)
                => GetKeyedService(serviceType, serviceKey) ?? throw new InvalidOperationException($"No service {serviceType}");
        }
    }

    public sealed class StandInWindowHandler() : ElementHandler<IWindow, object>(new PropertyMapper<IWindow, StandInWindowHandler>())
    {
        protected override object CreatePlatformElement() => new object();
    }

    public sealed class StandInViewHandler() : ViewHandler<IView, object>(new PropertyMapper<IView, StandInViewHandler>())
    {
        protected override object CreatePlatformView() => new object();
    }

    /// <summary>The app's main thread: runs posted work in order, with a synchronization context.</summary>
    public sealed class MainLooper : SynchronizationContext
    {
        private readonly BlockingCollection<Action> _queue = new();
        private readonly Thread _thread;

        public MainLooper()
        {
            _thread = new Thread(Loop) { IsBackground = true, Name = "main" };
            _thread.Start();
        }

        public bool IsMainThread => Thread.CurrentThread == _thread;

        public void Post(Action action) => _queue.Add(action);

        public override void Post(SendOrPostCallback d, object state) => Post(() => d(state));

        public override void Send(SendOrPostCallback d, object state) => Invoke(() => d(state)).Wait();

        /// <summary>Runs the work on the main thread and waits for it, async work included.</summary>
        public Task Invoke(Func<Task> work)
        {
            var done = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
            Post(async () =>
            {
                try
                {
                    await work();
                    done.SetResult();
                }
                catch (Exception e)
                {
                    done.SetException(e);
                }
            });
            return done.Task;
        }

        public Task Invoke(Action work) => Invoke(() => { work(); return Task.CompletedTask; });

        private void Loop()
        {
            SetSynchronizationContext(this);
            foreach (var action in _queue.GetConsumingEnumerable())
            {
                try
                {
                    action();
                }
                catch (Exception e)
                {
                    // An exception here is only written to the console and the loop goes on,
                    // whereas on Android an unhandled exception on the main thread ends the app.
                    Console.WriteLine($"Unhandled on main thread: {e}");
                }
            }
        }
    }

    internal sealed class LooperDispatcherProvider : IDispatcherProvider
    {
        private readonly IDispatcher _dispatcher = new LooperDispatcher();

        public IDispatcher GetForCurrentThread() => _dispatcher;
    }

    internal sealed class LooperDispatcher : IDispatcher
    {
        public bool IsDispatchRequired => !MauiPlatform.Looper.IsMainThread;

        public bool Dispatch(Action action)
        {
            MauiPlatform.Looper.Post(action);
            return true;
        }

        public bool DispatchDelayed(TimeSpan delay, Action action)
        {
            Task.Delay(delay).ContinueWith(_ => Dispatch(action));
            return true;
        }

        public IDispatcherTimer CreateTimer() => new LooperTimer();
    }

    internal sealed class LooperTimer : IDispatcherTimer
    {
        private Timer _timer;

        public TimeSpan Interval { get; set; }

        public bool IsRepeating { get; set; } = true;

        public bool IsRunning => _timer != null;

        public event EventHandler Tick;

        public void Start()
        {
            Stop();
            _timer = new Timer(_ => MauiPlatform.Looper.Post(OnTick), null, Interval, IsRepeating ? Interval : Timeout.InfiniteTimeSpan);
        }

        public void Stop()
        {
            _timer?.Dispose();
            _timer = null;
        }

        private void OnTick()
        {
            if (!IsRunning)
                return;
            if (!IsRepeating)
                Stop();
            Tick?.Invoke(this, EventArgs.Empty);
        }
    }

    /// <summary>Preferences as one JSON file in the data folder.</summary>
    internal sealed class FilePreferences : IPreferences
    {
        private readonly object _lock = new();

        private string FilePath => Path.Combine(MauiPlatform.DataFolder, "preferences.json");

        public bool ContainsKey(string key, string sharedName = null) => Load().ContainsKey(key);

        /// <summary>
        /// sharedName is ignored by every member, so all named stores share the one file, where on
        /// Android each name selects its own preferences.
        /// </summary>
        public void Remove(string key, string sharedName = null) => Change(values => values.Remove(key));

        public void Clear(string sharedName = null) => Change(values => values.Clear());

        /// <summary>
        /// Every value is kept as invariant-culture text and turned back with ChangeType on Get,
        /// where Android keeps typed values.
        /// </summary>
        public void Set<T>(string key, T value, string sharedName = null) => Change(values => values[key] = Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture));

        public T Get<T>(string key, T defaultValue, string sharedName = null)
            => Load().TryGetValue(key, out var value) ? (T)Convert.ChangeType(value, typeof(T), System.Globalization.CultureInfo.InvariantCulture) : defaultValue;

        private Dictionary<string, string> Load()
        {
            lock (_lock)
            {
                return File.Exists(FilePath)
                    ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(FilePath))
                    : new Dictionary<string, string>();
            }
        }

        private void Change(Action<Dictionary<string, string>> change)
        {
            lock (_lock)
            {
                var values = Load();
                change(values);
                Directory.CreateDirectory(MauiPlatform.DataFolder);
                File.WriteAllText(FilePath, JsonSerializer.Serialize(values));
            }
        }
    }

    /// <summary>App-package files: src/Resources/Raw, copied beside the app as Raw/.</summary>
    internal sealed class PackageFileSystem : IFileSystem
    {
        private static string PackagePath(string filename) => Path.Combine(AppContext.BaseDirectory, "Raw", filename);

        public string CacheDirectory => Path.Combine(MauiPlatform.DataFolder, "cache");

        public string AppDataDirectory => MauiPlatform.DataFolder;

        /// <summary>
        /// Reads from a Raw folder beside the app, not from the package's assets as on Android.
        /// </summary>
        public Task<Stream> OpenAppPackageFileAsync(string filename) => Task.FromResult<Stream>(File.OpenRead(PackagePath(filename)));

        public Task<bool> AppPackageFileExistsAsync(string filename) => Task.FromResult(File.Exists(PackagePath(filename)));
    }

    internal sealed class StandInAppInfo : IAppInfo
    {
        private static readonly AssemblyName App = Assembly.GetExecutingAssembly().GetName();

        public string PackageName => App.Name;
        public string Name => App.Name;
        /// <summary>
        /// Version text comes from the version of the assembly holding this code, not from the
        /// package's version name and code as on Android.
        /// </summary>
        public string VersionString => Version.ToString(2);
        public Version Version => App.Version;
        public string BuildString => Version.ToString();
        /// <summary>
        /// Does nothing, where Android opens the app's settings page.
        /// </summary>
        public void ShowSettingsUI() { }
        /// <summary>
        /// Always Light here, where Android follows the system theme.
        /// </summary>
        public AppTheme RequestedTheme => AppTheme.Light;
        public AppPackagingModel PackagingModel => AppPackagingModel.Packaged;
        public LayoutDirection RequestedLayoutDirection => LayoutDirection.LeftToRight;
    }

    internal sealed class StandInDeviceInfo : IDeviceInfo
    {
        /// <summary>
        /// Fixed values: every query reports a virtual Android 14 phone, whatever the host.
        /// </summary>
        public string Model => "Stand-in";
        public string Manufacturer => "Stand-in";
        public string Name => "Stand-in";
        public string VersionString => "14";
        public Version Version => new(14, 0);
        public DevicePlatform Platform => DevicePlatform.Android;
        public DeviceIdiom Idiom => DeviceIdiom.Phone;
        public DeviceType DeviceType => DeviceType.Virtual;
    }
}
