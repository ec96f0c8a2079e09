/*
 * Holds one GUI option, a high-definition UI toggle marked Latent and constrained.
 */
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Options;

public interface IGuiSettingsService : IService
{
    [OptionTypeToggle("HighDefinitionUI", Latent = true)]
    [OptionTypeConstrained]
    bool HighDefinitionUI { get; set; }
}
