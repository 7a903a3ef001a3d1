// Stand-in for MAUI's Android-only members (MauiApplication, MauiAppCompatActivity, Platform,
// ActivityState). They start the app as MAUI does on a phone, on the platform layer of
// MauiPlatform.cs; MAUI's net10.0 assembly has an empty Platform class, which this one replaces (CS0436).
using System;
using Android.OS;
using Android.Runtime;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.StandIn;

namespace Microsoft.Maui
{
    public abstract class MauiApplication : Android.App.Application, IPlatformApplication
    {
        protected MauiApplication(IntPtr handle, JniHandleOwnership ownership) { }

        protected abstract MauiApp CreateMauiApp();

        public IServiceProvider Services { get; private set; }

        public IApplication Application { get; private set; }

        public override void OnCreate()
        {
            MauiPlatform.Install();
            IPlatformApplication.Current = this;
            Services = CreateMauiApp().Services;
            Application = Services.GetRequiredService<IApplication>();
            base.OnCreate();
        }
    }

    public class MauiAppCompatActivity : AndroidX.AppCompat.App.AppCompatActivity
    {
        private IWindow _window;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            ApplicationModel.Platform.SetState(this, ActivityState.Created);
            _window = MauiPlatform.CreateWindow(IPlatformApplication.Current);
        }

        protected override void OnResume()
        {
            base.OnResume();
            ApplicationModel.Platform.SetState(this, ActivityState.Resumed);
            // Resumed is raised on every resume, the first included, where MAUI on Android raises
            // it from OnRestart, after a stop.
            _window?.Activated();
            _window?.Resumed();
        }

        protected override void OnPause()
        {
            base.OnPause();
            ApplicationModel.Platform.SetState(this, ActivityState.Paused);
            // Pausing raises both Deactivated and Stopped here, where MAUI on Android raises
            // Stopped only from OnStop, which this activity does not have.
            _window?.Deactivated();
            _window?.Stopped();
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            ApplicationModel.Platform.SetState(this, ActivityState.Destroyed);
            _window?.Destroying();
        }
    }
}

namespace Microsoft.Maui.ApplicationModel
{
    public static class Platform
    {
        public static Android.App.Activity CurrentActivity { get; private set; }

        public static event EventHandler<ActivityStateChangedEventArgs> ActivityStateChanged;

        internal static void SetState(Android.App.Activity activity, ActivityState state)
        {
            CurrentActivity = activity;
            ActivityStateChanged?.Invoke(null, new ActivityStateChangedEventArgs(activity, state));
        }
    }

    public class ActivityStateChangedEventArgs : EventArgs
    {
        public ActivityStateChangedEventArgs(Android.App.Activity activity, ActivityState state)
        {
            Activity = activity;
            State = state;
        }

        public ActivityState State { get; }

        public Android.App.Activity Activity { get; }
    }

    public enum ActivityState
    {
        Created,
        Resumed,
        Paused,
        Destroyed,
        SaveInstanceState,
        Started,
        Stopped
    }
}
