/*
 * Sets File to a language-specific document name each time the page appears, without opening the
 * file or checking that it exists. The current culture's two-letter code is used when it appears
 * in the language list given by the subclass; otherwise English is used. For example, "manual"
 * with extension "htm" under a German culture gives "manual.de.htm".
 */
using CommunityToolkit.Mvvm.ComponentModel;
using Microsoft.Maui.Storage;
using DraraRen.Base;

namespace DraraRen.ViewModels;

/// <summary>
///     This is the base class for document files such as the manual
/// </summary>
public class DocumentFileBaseViewModel : BaseViewModel
{
    public const string DefaultLanguage = "en";

    private string _file;
    private readonly string[] _languages;

    public DocumentFileBaseViewModel(string baseDocumentName, string fileExtension, string[] languages)
    {
        _languages = languages;
        this.BaseDocumentName = baseDocumentName;
        this.FileExtension = fileExtension;
    }

    string BaseDocumentName { get; }

    string FileExtension { get; }


    public string File
    {
        get => _file;
        set => SetProperty(ref _file, value);
    }

    public override void ExecuteOnAppearing()
    {
        try
        {
            var filename = this.GetFilename(this.BaseDocumentName);

            this.File = filename;
        }
        catch (Exception ex)
        {
            Log.e(ex);
        }
    }

    private string GetFilename(string baseFilename)
    {
        var culture = Thread.CurrentThread.CurrentCulture.TwoLetterISOLanguageName.ToLower();
        // The code is lowercased before this case-sensitive lookup, so entries in the list must be
        // lowercase to match.
        if (!_languages.Contains(culture))
        {
            culture = DefaultLanguage;
        }

        var filename = this.CreateFilename(this.BaseDocumentName, culture);
        return filename;
    }

    private string CreateFilename(string baseFilename, string culture)
    {
        return $"{baseFilename}.{culture}.{this.FileExtension}";
    }
}
