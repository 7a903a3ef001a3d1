using Android.Views;
using Microsoft.Maui.Handlers;
using System;
using System.Data.SqlTypes;
using System.Windows.Input;

namespace DraraRen.Controls;

/// <summary>
/// Tells a short tap from a long press. A release within 500 ms is a short click, and holding for
/// 800 ms is a long click. A release between the two raises neither.
/// </summary>
internal class ExtendedGestureContentView : Microsoft.Maui.Controls.ContentView
{
    private Microsoft.Maui.Dispatching.IDispatcherTimer? _longClickTimer;

    public event EventHandler LongClick;
    public event EventHandler ShortClick;

    public static readonly BindableProperty ShortClickCommandProperty = BindableProperty.Create(nameof(ShortClickCommand), typeof(ICommand), typeof(ExtendedGestureContentView), default(ICommand), defaultBindingMode: BindingMode.OneWay);
    public ICommand ShortClickCommand
    {
        get => (ICommand)GetValue(ShortClickCommandProperty);
        set => SetValue(ShortClickCommandProperty, value);
    }

    public static readonly BindableProperty ShortClickCommandParameterProperty = BindableProperty.Create(nameof(ShortClickCommandParameter), typeof(object), typeof(ExtendedGestureContentView), default, defaultBindingMode: BindingMode.OneWay);
    public object ShortClickCommandParameter
    {
        get => GetValue(ShortClickCommandParameterProperty);
        set => SetValue(ShortClickCommandParameterProperty, value);
    }

    public static readonly BindableProperty LongClickCommandProperty = BindableProperty.Create(nameof(LongClickCommand), typeof(ICommand), typeof(ExtendedGestureContentView), default(ICommand), defaultBindingMode: BindingMode.OneWay);
    public ICommand LongClickCommand
    {
        get => (ICommand)GetValue(LongClickCommandProperty);
        set => SetValue(LongClickCommandProperty, value);
    }

    public static readonly BindableProperty LongClickCommandParameterProperty = BindableProperty.Create(nameof(LongClickCommandParameter), typeof(object), typeof(ExtendedGestureContentView), default, defaultBindingMode: BindingMode.OneWay);
    public object LongClickCommandParameter
    {
        get => GetValue(LongClickCommandParameterProperty);
        set => SetValue(LongClickCommandParameterProperty, value);
    }

#if ANDROID
    private static bool _touchMapped;
#endif

    public ExtendedGestureContentView()
    {
        // The handler mapper is shared by every ContentView, so one mapping is added for all
        // instances, once, and it holds no instance.
#if ANDROID
        if (_touchMapped)
        {
            return;
        }
        _touchMapped = true;
        ContentViewHandler.Mapper.AppendToMapping("MyCustomization", (handler, view) =>
        {
            handler.PlatformView.Touch += (sender, e) =>
            {
                // The mapping runs for all ContentView handlers, so only touches on these views
                // are handled.
                if (view is ExtendedGestureContentView gestureView)
                {
                    gestureView.PlatformView_Touch(sender, e);
                }
            };
        });
#endif
    }

    DateTime? _startTime { get; set; }

    private void PlatformView_Touch(object? sender, Android.Views.View.TouchEventArgs e)
    {
        if (e.Event.Action == MotionEventActions.Down)
        {
            // StopTimer clears _startTime, so the start time must be set after it, not before.
            StopTimer();
            StartTimer();
            _startTime = DateTime.UtcNow;
        }

        else if (e.Event.Action == MotionEventActions.Up)
        {
            // Measured before StopTimer, which nulls _startTime. With no recorded Down, diff is
            // null and the comparison below is false, so no short click fires.
            var diff = _startTime == null ? null : (DateTime.UtcNow - _startTime);
            StopTimer();

            // Example: a release at 300 ms gives a short click. A release at 900 ms does not,
            // because the long click already fired at 800 ms.
            if (diff < TimeSpan.FromMilliseconds(500))
                OnShortClick();
        }
    }

    private void StartTimer()
    {
        var timer = Application.Current.Dispatcher.CreateTimer();
        timer.IsRepeating = false;
        timer.Interval = TimeSpan.FromMilliseconds(800);
        timer.Tick += (s, e) =>
        {
            // A null start means the press was released or restarted before the tick, so no long
            // click is raised.
            if (_startTime != null)
                MainThread.InvokeOnMainThreadAsync(OnLongClick);
        };
        timer.Start();
        _longClickTimer = timer;
    }

    private void StopTimer()
    {
        this._startTime = null;
        var timer = _longClickTimer;

        if (timer != null)
        {
            timer.Stop();
            _longClickTimer = null;
        }
    }

    private void PlatformView_LongClick(object? sender, Android.Views.View.LongClickEventArgs e)
    {
        OnLongClick();
    }

    protected virtual void OnShortClick()
    {
        // Event subscribers run first. The command runs only if it is set and CanExecute returns
        // true.
        ShortClick?.Invoke(this, EventArgs.Empty);

        var cmd = ShortClickCommand;

        if (cmd?.CanExecute(ShortClickCommandParameter) == true)
        {
            cmd.Execute(ShortClickCommandParameter);
        }
    }

    protected virtual void OnLongClick()
    {
        Console.WriteLine("LongClick");
        LongClick?.Invoke(this, EventArgs.Empty);


        var cmd = LongClickCommand;

        if (cmd?.CanExecute(LongClickCommandParameter) == true)
        {
            cmd.Execute(LongClickCommandParameter);
        }
    }
}
