// Stand-in for the package Maui.FixesAndWorkarounds (not served here): its fixes are for platform
// renderers, which do not run here, so configuring them changes nothing.
using Microsoft.Maui.Hosting;

namespace Maui.FixesAndWorkarounds;

public static class HostExtensions
{
    public static MauiAppBuilder ConfigureMauiWorkarounds(this MauiAppBuilder builder) => builder;
}
