using System.Globalization;
using DraraRen.Resources.Strings;

namespace DraraRen.Base;

/// <summary>
/// The text of a key in the current UI culture: German, Chinese, otherwise English. A key the
/// language lacks falls back to English, then to the key itself.
/// </summary>
public static class PrisaRiaResUi
{
    public static string Get(string key)
    {
        var manager = CultureInfo.CurrentUICulture.TwoLetterISOLanguageName switch
        {
            "de" => PrisaRiaResde.ResourceManager,
            "zh" => PrisaRiaReszh.ResourceManager,
            _ => PrisaRiaResen.ResourceManager
        };
        return manager.GetString(key, CultureInfo.InvariantCulture)
            ?? PrisaRiaResen.ResourceManager.GetString(key, CultureInfo.InvariantCulture)
            ?? key;
    }
}
