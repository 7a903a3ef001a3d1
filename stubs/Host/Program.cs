// The host example: starts the app as Android would and prints where the Shell is.
using Host;

var phone = new Phone();
await phone.StartAsync();
await Phone.MainThread.Invoke(() =>
    Console.WriteLine($"Route: {phone.CurrentRoute}\nPage: {phone.CurrentPage?.GetType().Name}\nTitle: {phone.CurrentTitle}"));
await phone.StopAsync();
