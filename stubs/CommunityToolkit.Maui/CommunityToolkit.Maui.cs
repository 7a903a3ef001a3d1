// Stand-in for the members of CommunityToolkit.Maui that the app calls (the package is not served
// here). A toast is written to the console through the platform stand-in.
using System;
using System.Threading;
using System.Threading.Tasks;
using CommunityToolkit.Maui.Core;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Hosting;

namespace CommunityToolkit.Maui
{
    public class Options { }

    public static class AppBuilderExtensions
    {
        /// <summary>
        /// The options callback never runs and no services are registered here, unlike the library,
        /// which does both.
        /// </summary>
        public static MauiAppBuilder UseMauiCommunityToolkit(this MauiAppBuilder builder, Action<Options> options = default) => builder;
    }
}

namespace CommunityToolkit.Maui.Core
{
    public enum ToastDuration
    {
        Short,
        Long
    }

    public interface IToast
    {
        Task Show(CancellationToken token = default);
    }
}

namespace CommunityToolkit.Maui.Alerts
{
    public class Toast : IToast
    {
        private string _text;

        /// <summary>
        /// The duration and font size are dropped here, unlike the library's toast, which uses them
        /// when shown.
        /// </summary>
        public static IToast Make(string message, ToastDuration duration = ToastDuration.Short, double fontSize = 14)
            => new Toast { _text = message };

        public Task Show(CancellationToken token = default)
        {
            Microsoft.Maui.StandIn.MauiPlatform.Show("Toast: " + _text);
            return Task.CompletedTask;
        }
    }
}

namespace CommunityToolkit.Maui.Core.Extensions
{
    public static class ColorConversionExtensions
    {
        public static Color WithRed(this Color color, double red) => new((float)red, color.Green, color.Blue, color.Alpha);

        public static Color WithGreen(this Color color, double green) => new(color.Red, (float)green, color.Blue, color.Alpha);

        public static Color WithBlue(this Color color, double blue) => new(color.Red, color.Green, (float)blue, color.Alpha);
    }
}
