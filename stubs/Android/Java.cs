// Stand-in for the Java interop members of Mono.Android (Java.Lang, Android.Runtime) that the app
// calls. Plain .NET objects; nothing crosses into a JVM.
namespace Java.Lang
{
    public class Object : global::System.IDisposable, global::Android.Runtime.IJavaObject
    {
        public Class Class => Class.FromType(GetType());

        public virtual void Dispose() { }
    }

    public sealed class Class
    {
        public global::System.Type Type { get; private init; }

        public static Class FromType(global::System.Type type) => new Class { Type = type };
    }
}

namespace Android.Runtime
{
    public interface IJavaObject { }

    public enum JniHandleOwnership
    {
        DoNotTransfer = 0,
        TransferLocalRef = 1,
        TransferGlobalRef = 2
    }

    public static class Extensions
    {
        public static TResult JavaCast<TResult>(this IJavaObject instance) where TResult : class, IJavaObject
            => instance as TResult;
    }
}

namespace _Microsoft.Android.Resource.Designer
{
    /// <summary>Stand-in for the resource ids that the Android build generates.</summary>
    public class ResourceConstant { }
}
