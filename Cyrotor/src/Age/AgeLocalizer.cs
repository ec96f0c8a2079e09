using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Localization;

/// <summary>
/// The GUI toolkit's localizer: it reads the texts through the localization service.
/// </summary>
public class AgeLocalizer
{
    private static readonly AgeLocalizer instance = new AgeLocalizer();

    public static AgeLocalizer Instance
    {
        get { return AgeLocalizer.instance; }
    }

    /// <summary>
    /// The text of a "%Key"; the key itself when it has none or before the localization service is there.
    /// </summary>
    public string LocalizeString(string key)
    {
        ILocalizationService service = Services.GetService<ILocalizationService>();
        return service != null ? service.Localize(key) : key;
    }

    public void LocalizeString(string key, ref string value)
    {
        value = this.LocalizeString(key);
    }
}
