/*
 * Service with two advanced video options, each tagged with an option attribute giving its key and
 * priority: post-processing quality as a drop-list string (priority 13, Latent false) and depth of
 * field as a toggle (priority 20, Latent true).
 */
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Options;
using Cyrotor.Xml;
using Cyrotor.Xml.Serialization;

public interface IAdvancedVideoSettingsService : IService
{
    [OptionTypePostProcessingQualityLevelDropList("PostProcessingQualityLevel", Priority = 13, Latent = false)]
    string PostProcessingQualityLevel
    {
        get;
        set;
    }

    [OptionTypeToggle("ActivateDepthOfField", Priority = 20, Latent = true)]
    bool ActivateDepthOfField
    {
        get;
        set;
    }
}
