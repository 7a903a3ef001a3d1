// Stand-in for the Android members (Mono.Android, AndroidX) that the app calls. The activity
// keeps its intent and records the activities it is asked to start; nothing is shown.
using System;
using System.Collections.Generic;
using Android.OS;

namespace Android.App
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class IntentFilterAttribute : Attribute
    {
        public IntentFilterAttribute(string[] actions) => Actions = actions;
        public string[] Actions { get; }
        public string[] Categories { get; set; }
        public string DataMimeType { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Name { get; set; }
        public string Theme { get; set; }
        public bool MainLauncher { get; set; }
        public bool Exported { get; set; }
        public Android.Content.PM.ConfigChanges ConfigurationChanges { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ApplicationAttribute : Attribute { }

    public class Application : Android.Content.Context
    {
        /// <summary>
        /// Settable here and starting as a new Application; in Mono.Android, Application.Context is
        /// read-only and gives the running app's context.
        /// </summary>
        public static Android.Content.Context Context { get; set; } = new Application();

        public virtual void OnCreate() { }
    }

    public class Activity : Android.Content.Context
    {
        /// <summary>The intents passed to StartActivity, newest last.</summary>
        public List<Android.Content.Intent> StartedActivities { get; } = new();

        public Android.Content.Intent Intent { get; set; } = new Android.Content.Intent(Android.Content.Intent.ActionMain);

        public Android.Views.View CurrentFocus { get; set; }

        public Android.Views.Window Window { get; } = new Android.Views.Window();

        /// <summary>
        /// Records the intent and starts nothing, where Android launches the activity the intent
        /// names.
        /// </summary>
        public override void StartActivity(Android.Content.Intent intent) => StartedActivities.Add(intent);

        // What Android does to the activity in its life cycle.
        public void PerformCreate(Bundle savedInstanceState) => OnCreate(savedInstanceState);
        public void PerformNewIntent(Android.Content.Intent intent) => OnNewIntent(intent);
        public void PerformResume() => OnResume();
        public void PerformPause() => OnPause();
        public void PerformDestroy() => OnDestroy();

        protected virtual void OnCreate(Bundle savedInstanceState) { }

        protected virtual void OnNewIntent(Android.Content.Intent intent) { }

        protected virtual void OnResume() { }

        protected virtual void OnPause() { }

        protected virtual void OnDestroy() { }
    }

    [Flags]
    public enum PendingIntentFlags
    {
        Mutable = 0x02000000,
        UpdateCurrent = 0x08000000
    }

    public sealed class PendingIntent : Java.Lang.Object
    {
        public Android.Content.Intent Intent { get; private init; }

        /// <summary>
        /// Ignores the context, request code and flags and only wraps the intent, where Android
        /// registers a pending intent with the system.
        /// </summary>
        public static PendingIntent GetActivity(Android.Content.Context context, int requestCode, Android.Content.Intent intent, PendingIntentFlags flags)
            => new PendingIntent { Intent = intent };
    }
}

namespace Android.Content
{
    public class Context : Java.Lang.Object
    {
        public const string InputMethodService = "input_method";

        public List<(BroadcastReceiver Receiver, IntentFilter Filter)> Receivers { get; } = new();

        /// <summary>
        /// Gives null for every name in this stub, where Android returns the named system service,
        /// such as an InputMethodManager for input_method.
        /// </summary>
        public virtual Java.Lang.Object GetSystemService(string name) => null;

        public Intent RegisterReceiver(BroadcastReceiver receiver, IntentFilter filter)
        {
            Receivers.Add((receiver, filter));
            return null;
        }

        public void UnregisterReceiver(BroadcastReceiver receiver) => Receivers.RemoveAll(r => r.Receiver == receiver);

        /// <summary>Hands a broadcast to every registered receiver whose filter has its action.</summary>
        public void SendBroadcast(Intent intent)
        {
            // Delivers at once on the calling thread and matches on action alone, ignoring
            // categories and data, where Android delivers broadcasts asynchronously on the main
            // thread.
            foreach (var (receiver, filter) in Receivers.ToArray())
                if (filter.Actions.Contains(intent.Action))
                    receiver.OnReceive(this, intent);
        }

        public virtual void StartActivity(Intent intent) { }
    }

    public class Intent : Java.Lang.Object
    {
        public const string ActionMain = "android.intent.action.MAIN";
        public const string CategoryLauncher = "android.intent.category.LAUNCHER";
        public const string CategoryDefault = "android.intent.category.DEFAULT";

        private readonly Dictionary<string, object> _extras = new();

        public Intent(string action) => Action = action;

        /// <summary>
        /// Ignores both arguments, so Action stays null and no component is set, unlike Android,
        /// which targets the given class.
        /// </summary>
        public Intent(Context packageContext, Java.Lang.Class cls) { }

        public string Action { get; }

        public ActivityFlags Flags { get; private set; }

        public Intent AddFlags(ActivityFlags flags)
        {
            Flags |= flags;
            return this;
        }

        public Intent PutExtra(string name, Java.Lang.Object value)
        {
            _extras[name] = value;
            return this;
        }

        public Intent PutExtra(string name, int value)
        {
            _extras[name] = value;
            return this;
        }

        public Java.Lang.Object GetParcelableExtra(string name) => _extras.GetValueOrDefault(name) as Java.Lang.Object;

        public Java.Lang.Object GetParcelableExtra(string name, Java.Lang.Class clazz)
            => GetParcelableExtra(name) is { } value && clazz.Type.IsInstanceOfType(value) ? value : null;

        public int GetIntExtra(string name, int defaultValue) => _extras.GetValueOrDefault(name) is int value ? value : defaultValue;

        public void RemoveExtra(string name) => _extras.Remove(name);
    }

    public class IntentFilter : Java.Lang.Object
    {
        public IntentFilter(string action) => Actions.Add(action);

        public List<string> Actions { get; } = new();

        public List<string> Categories { get; } = new();

        public void AddCategory(string category) => Categories.Add(category);
    }

    [Flags]
    public enum ActivityFlags
    {
        SingleTop = 0x20000000
    }

    public abstract class BroadcastReceiver : Java.Lang.Object
    {
        public abstract void OnReceive(Context context, Intent intent);
    }
}

namespace Android.Content.PM
{
    [Flags]
    public enum ConfigChanges
    {
        Orientation = 0x80,
        ScreenLayout = 0x100,
        UiMode = 0x200,
        ScreenSize = 0x400,
        SmallestScreenSize = 0x800,
        Density = 0x1000
    }
}

namespace Android.OS
{
    public class Bundle : Java.Lang.Object { }

    public interface IBinder { }

    public enum BuildVersionCodes
    {
        JellyBean = 16,
        S = 31,
        Tiramisu = 33,
        UpsideDownCake = 34
    }

    public static class Build
    {
        public static class VERSION
        {
            /// <summary>
            /// Settable and 34 by default, where Android reports the device's API level and does
            /// not let it be set.
            /// </summary>
            public static BuildVersionCodes SdkInt { get; set; } = BuildVersionCodes.UpsideDownCake;
        }
    }
}

namespace Android.Provider
{
    public static class Settings
    {
        public const string ActionNfcSettings = "android.settings.NFC_SETTINGS";
        public const string ActionWirelessSettings = "android.settings.WIRELESS_SETTINGS";
    }
}

namespace Android.Views
{
    public class View : Java.Lang.Object
    {
        public Android.OS.IBinder WindowToken { get; set; }

        public void ClearFocus() { }

        public class TouchEventArgs : EventArgs
        {
            public MotionEvent Event { get; set; }
        }

        public class LongClickEventArgs : EventArgs { }
    }

    public class Window : Java.Lang.Object
    {
        public View DecorView { get; } = new View();
    }

    public class MotionEvent : Java.Lang.Object
    {
        public MotionEventActions Action { get; set; }
    }

    public enum MotionEventActions
    {
        Down = 0,
        Up = 1
    }
}

namespace Android.Views.InputMethods
{
    public enum HideSoftInputFlags
    {
        None = 0
    }

    public class InputMethodManager : Java.Lang.Object
    {
        public bool HideSoftInputFromWindow(Android.OS.IBinder windowToken, HideSoftInputFlags flags) => true;
    }
}

namespace AndroidX.AppCompat.App
{
    public abstract class AppCompatDelegate
    {
        public const int ModeNightNo = 1;

        public static int DefaultNightMode { get; set; }

        public abstract void SetLocalNightMode(int mode);
    }

    public class AppCompatActivity : Android.App.Activity
    {
        public AppCompatDelegate Delegate { get; } = new NightModeDelegate();

        private sealed class NightModeDelegate : AppCompatDelegate
        {
            public override void SetLocalNightMode(int mode) { }
        }
    }
}
