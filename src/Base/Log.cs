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

    public static class Base
    {
        public static void d(params object[] args) => Write("D", nameof(Base), args);
        public static void i(params object[] args) => Write("I", nameof(Base), args);
        public static void w(params object[] args) => Write("W", nameof(Base), args);
        public static void e(params object[] args) => Write("E", nameof(Base), args);
    }

    public static class NFC
    {
        public static void d(params object[] args) => Write("D", nameof(NFC), args);
        public static void i(params object[] args) => Write("I", nameof(NFC), args);
        public static void w(params object[] args) => Write("W", nameof(NFC), args);
        public static void e(params object[] args) => Write("E", nameof(NFC), args);
    }

    public static class Communication
    {
        public static void d(params object[] args) => Write("D", nameof(Communication), args);
        public static void i(params object[] args) => Write("I", nameof(Communication), args);
        public static void w(params object[] args) => Write("W", nameof(Communication), args);
        public static void e(params object[] args) => Write("E", nameof(Communication), args);
    }

    public static class TransferData
    {
        public static void d(params object[] args) => Write("D", nameof(TransferData), args);
        public static void i(params object[] args) => Write("I", nameof(TransferData), args);
        public static void w(params object[] args) => Write("W", nameof(TransferData), args);
        public static void e(params object[] args) => Write("E", nameof(TransferData), args);
    }

    public static class Crypto
    {
        public static void d(params object[] args) => Write("D", nameof(Crypto), args);
        public static void i(params object[] args) => Write("I", nameof(Crypto), args);
        public static void w(params object[] args) => Write("W", nameof(Crypto), args);
        public static void e(params object[] args) => Write("E", nameof(Crypto), args);
    }

    public static class CryptoDetails
    {
        public static void d(params object[] args) => Write("D", nameof(CryptoDetails), args);
        public static void i(params object[] args) => Write("I", nameof(CryptoDetails), args);
        public static void w(params object[] args) => Write("W", nameof(CryptoDetails), args);
        public static void e(params object[] args) => Write("E", nameof(CryptoDetails), args);
    }
}
