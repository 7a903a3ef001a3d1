/*
 * Loads a localized HTML document from the app package into Html each time the page appears,
 * stripping anchor tags so no links remain. The file name is the base name plus a language code.
 * German or Chinese is used when the current culture is one of them and that file exists; English
 * is used otherwise. Loading runs on a background task, and failures are only logged.
 */
using System.Text;
using CommunityToolkit.Mvvm.ComponentModel;
using Microsoft.Maui.Storage;
using DraraRen.Base;

namespace DraraRen.ViewModels;

/// <summary>
///     This is the base class for Privacy Policy & Terms of Use
/// </summary>
public class DocumentBaseViewModel : BaseViewModel
{
    public const string DefaultLanguage = "en";

    private string _html;

    public DocumentBaseViewModel(string baseHtmlDoc)
    {
        this.BaseHtmlDocumentName = baseHtmlDoc;
    }

    string BaseHtmlDocumentName { get; }

    public string Html
    {
        get => _html;
        set => SetProperty(ref _html, value);
    }

    public override void ExecuteOnAppearing()
    {
        // Html is assigned from the background task. If loading fails, the exception is logged and
        // Html keeps its previous value.
        Task.Run(async () =>
        {
            try
            {
                var filename = await GetFilename(this.BaseHtmlDocumentName);

                await using (var stream = await FileSystem.OpenAppPackageFileAsync(filename))
                using (var reader = new StreamReader(stream, Encoding.UTF8))
                {
                    var htmlText = reader.ReadToEnd();

                    htmlText = RemoveLinks(htmlText);

                    Html = htmlText;
                }
            }
            catch (Exception ex)
            {
                Log.e(ex);
            }
        });
    }

    private async Task<string> GetFilename(string baseFilename)
    {
        var culture = Thread.CurrentThread.CurrentCulture.TwoLetterISOLanguageName.ToLower();
        // A French culture becomes "en", giving privacypolicy.en.htm, while "de" gives
        // privacypolicy.de.htm.
        if (culture != "de" && culture != "zh")
        {
            culture = DefaultLanguage;
        }

        var filename = this.CreateFilename(this.BaseHtmlDocumentName, culture);
        var exists = await FileSystem.AppPackageFileExistsAsync(filename);

        // Only the localized name is checked for existence. If the English file is also absent,
        // the open step throws and the error is logged.
        if (!exists)
        {
            filename = this.CreateFilename(this.BaseHtmlDocumentName, DefaultLanguage);
        }
        return filename;
    }

    private string CreateFilename(string baseFilename, string culture)
    {
        // For example, "terms_of_use" with "zh" gives "terms_of_use.zh.htm".
        return baseFilename + "." + culture + ".htm";
    }

    private string RemoveLinks(string htmlContent)
    {
        // "<a " and "</a>", so tags such as <abbr>, <address> or <aside> stay.
        while (htmlContent.Contains("<a ", StringComparison.OrdinalIgnoreCase))
        {
            var linkStart = htmlContent.IndexOf("<a ", 0, StringComparison.OrdinalIgnoreCase);
            var linkStartEnd = htmlContent.IndexOf(">", linkStart, StringComparison.OrdinalIgnoreCase);
            // Removes the opening tag from "<a" up to its first ">". For example, <a
            // href="x">Home</a> becomes Home</a>.
            htmlContent = htmlContent.Substring(0, linkStart) + htmlContent.Substring(linkStartEnd + ">".Length);
        }

        while (htmlContent.Contains("</a>", StringComparison.OrdinalIgnoreCase))
        {
            var linkStart = htmlContent.IndexOf("</a>", 0, StringComparison.OrdinalIgnoreCase);
            var linkStartEnd = htmlContent.IndexOf(">", linkStart, StringComparison.OrdinalIgnoreCase);
            // The ">" found here is the last character of "</a>", so exactly four characters are
            // cut each time, turning Home</a> into Home.
            htmlContent = htmlContent.Substring(0, linkStart) + htmlContent.Substring(linkStartEnd + ">".Length);
        }

        return htmlContent;
    }
}
