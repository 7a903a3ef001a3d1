/*
 * Asynchronous key-value settings, with a typed variant and a plain string variant, and deletion
 * by key.
 */
namespace DraraRen.Interfaces;

public interface ISettingsService
{
    Task SetDataAsync<T>(string key, T value);

    Task<T> GetDataAsync<T>(string key);

    Task DeleteDataAsync(string key);

    Task SetStringAsync(string key, string value);

    Task<string> GetStringAsync(string key);
}
