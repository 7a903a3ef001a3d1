using System.Text;

namespace DraraRen.Base;

/// <summary>
/// App log by area. Every line goes to the debug output and to a bounded in-memory history,
/// which the About page shows in developer mode.
/// </summary>
public static class Log
{
    private const int MaxHistoryLines = 1000;
    private static readonly Queue<string> _history = new();

    public static void d(params object[] args) => Write("D", "App", args);
    public static void i(params object[] args) => Write("I", "App", args);
    public static void w(params object[] args) => Write("W", "App", args);
    public static void e(params object[] args) => Write("E", "App", args);

    public static string GetLogHistory()
    {
        lock (_history)
        {
            return string.Join(Environment.NewLine, _history);
        }
    }

    private static void Write(string level, string area, object[] args)
    {
        var sb = new StringBuilder($"{DateTime.Now:HH:mm:ss.fff} {level} {area}:");
        foreach (var arg in args ?? [])
        {
            sb.Append(' ').Append(arg is Exception ex ? ex.ToString() : arg);
        }
        string line = sb.ToString();
        System.Diagnostics.Debug.WriteLine(line);
        lock (_history)
        {
            _history.Enqueue(line);
            while (_history.Count > MaxHistoryLines)
                _history.Dequeue();
        }
    }

    /// <summary>
    /// The level methods of one log area, named after the area's class.
    /// </summary>
    public abstract class Area<T>
    {
        public static void d(params object[] args) => Write("D", typeof(T).Name, args);
        public static void i(params object[] args) => Write("I", typeof(T).Name, args);
        public static void w(params object[] args) => Write("W", typeof(T).Name, args);
        public static void e(params object[] args) => Write("E", typeof(T).Name, args);
    }

    public sealed class Base : Area<Base> { }

    public sealed class NFC : Area<NFC> { }

    public sealed class Communication : Area<Communication> { }

    public sealed class TransferData : Area<TransferData> { }

    public sealed class Crypto : Area<Crypto> { }

    public sealed class CryptoDetails : Area<CryptoDetails> { }
}
