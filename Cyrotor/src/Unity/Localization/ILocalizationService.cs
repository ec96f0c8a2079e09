using Cyrotor.Unity.Framework;

namespace Cyrotor.Unity.Localization
{
    /// <summary>
    /// Turns a "%Key" into its text in the player's language.
    /// </summary>
    public interface ILocalizationService : IService
    {
        /// <summary>
        /// The text of a "%Key"; a key without a text gives the fallback, or the key itself when there is none; a
        /// text that does not start with '%' is returned as is.
        /// </summary>
        string Localize(string key, string fallback = null);
    }
}
