namespace DraraRen.Base;

/// <summary>
/// {base:Localize Key}: the text of a resource key, see PrisaRiaResUi.
/// </summary>
[ContentProperty(nameof(Key))]
[AcceptEmptyServiceProvider]
public class LocalizeExtension : IMarkupExtension<string>
{
    public string Key { get; set; }

    public string ProvideValue(IServiceProvider serviceProvider) => PrisaRiaResUi.Get(Key);

    object IMarkupExtension.ProvideValue(IServiceProvider serviceProvider) => ProvideValue(serviceProvider);
}
