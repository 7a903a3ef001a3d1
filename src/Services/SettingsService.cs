/*
 * Wraps the platform Preferences store and runs each access on a worker thread. Objects are stored
 * as indented JSON and strings as they are. Any failure is rethrown as a TaException with a
 * localized message.
 */
using System.Text.Json;
using DraraRen.Base;
using DraraRen.Interfaces;

namespace DraraRen.Services;

public class SettingsService : ISettingsService
{
    public async Task SetDataAsync<T>(string key, T value)
    {
        try
        {
            await Task.Run(() =>
            {
                var json = JsonSerializer.Serialize(value, typeof(T), GetSerializerOptions());
                Preferences.Default.Set(key, json);
            });
        }
        catch (Exception e)
        {
            Log.Base.e(e.StackTrace);
            throw new TaException(string.Format(PrisaRiaResUi.Get("ErrorWhileSavingSettings")), e);
        }
    }

    public async Task<T> GetDataAsync<T>(string key)
    {
        try
        {
            var result = await Task.Run(() =>
            {
                var jsonString = Preferences.Default.Get(key, string.Empty);
                // A missing or empty entry yields default(T), e.g. null for a list, which
                // ProfileService replaces with an empty list.
                if (string.IsNullOrEmpty(jsonString))
                    return default(T);

                return JsonSerializer.Deserialize<T>(jsonString, GetSerializerOptions());
            });

            return result;
        }
        catch (Exception e)
        {
            // Unlike the setters, load failures are wrapped without logging the stack trace first.
            throw new TaException(string.Format(PrisaRiaResUi.Get("ErrorWhileLoadingSettings")), e);
        }
    }

    public async Task DeleteDataAsync(string key)
    {
        try
        {
            await Task.Run(() => Preferences.Default.Remove(key));
        }
        catch (Exception e)
        {
            Log.Base.e(e.StackTrace);
            throw new TaException(string.Format(PrisaRiaResUi.Get("ErrorWhileSavingSettings")), e);
        }
    }

    public async Task SetStringAsync(string key, string value)
    {
        try
        {
            await Task.Run(() => Preferences.Default.Set(key, value));
        }
        catch (Exception e)
        {
            Log.Base.e(e.StackTrace);
            throw new TaException(string.Format(PrisaRiaResUi.Get("ErrorWhileSavingSettings")), e);
        }
    }

    public async Task<string> GetStringAsync(string key)
    {
        try
        {
            // A missing key returns an empty string, not null.
            var result = await Task.Run(() => Preferences.Default.Get(key, string.Empty));
            return result;
        }
        catch (Exception e)
        {
            throw new TaException(string.Format(PrisaRiaResUi.Get("ErrorWhileLoadingSettings")), e);
        }
    }

    private JsonSerializerOptions GetSerializerOptions()
    {
        // A new options object is created on each serialize or deserialize call.
        return new JsonSerializerOptions()
        {
            WriteIndented = true
        };
    }
}
