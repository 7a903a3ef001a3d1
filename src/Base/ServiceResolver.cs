namespace DraraRen.Base;

/// <summary>
/// Resolves services from the running app's container, for classes the container does not create.
/// </summary>
public static class ServiceResolver
{
    public static T GetService<T>() => IPlatformApplication.Current.Services.GetService<T>();
}
