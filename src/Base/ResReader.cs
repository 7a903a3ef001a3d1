/*
 * Opens a file bundled in the app package by name and returns its whole text as one string.
 */
namespace DraraRen.Base;

public static class ResReader
{
    public static async Task<string> LoadMauiAssetAsync(string fileName)
    {
        using var stream = await FileSystem.OpenAppPackageFileAsync(fileName);
        using var reader = new StreamReader(stream);
        return await reader.ReadToEndAsync();
    }
}
