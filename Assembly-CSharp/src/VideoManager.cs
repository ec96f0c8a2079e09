/*
 * Keeps two advanced video settings in the application registry, a post-processing quality level
 * and a depth-of-field switch, and applies them to the camera's SSAO and depth-of-field effects.
 * BindServices binds the base services first, then registers this object as the advanced settings
 * service, loads both values and applies them. Each setter saves and reapplies only on a real
 * change, and a change of the global quality level also reapplies. The applied level is the user's
 * choice capped by a level derived from the graphics quality index. Depth of field is also turned
 * off on low graphics levels.
 */
using System;
using System.Collections;
using Cyrotor.Diagnostics;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Video;
using Cyrotor.Unity.View;

[Cyrotor.Diagnostics.Tag("Video"), Cyrotor.Diagnostics.Tag("Audio")]
[Serializable]
public class VideoManager : Cyrotor.Unity.Video.VideoManager, IService, IVideoSettingsService, IAdvancedVideoSettingsService
{
    #region Fields

    /// <summary>
    /// Holds the user's choice, not the applied level. The graphics cap is applied only in
    /// ApplyAdvancedVideoSettingPostProcessQuality.
    /// </summary>
    private PostProcessingQualityLevel postProcessingQualityLevel;

    private bool activateDepthOfField;
    #endregion

    #region Constructors and Destructors

    public VideoManager()
    {
    }

    #endregion

    #region Properties

    /// <summary>
    /// Read and written as the enum member name.
    /// </summary>
    public string PostProcessingQualityLevel
    {
        get
        {
            return postProcessingQualityLevel.ToString();
        }

        set
        {
            // in case there is a problem converting the value, rollback to the saved default value.
            PostProcessingQualityLevel ppql = postProcessingQualityLevel;
            try
            {
                // Enum.Parse throws on a null or unknown name, so such a value leaves the field,
                // registry and effects unchanged.
                ppql = (PostProcessingQualityLevel)System.Enum.Parse(typeof(PostProcessingQualityLevel), value);
                if (postProcessingQualityLevel != ppql)
                {
                    postProcessingQualityLevel = ppql;
                    // The registry receives the string exactly as given.
                    Cyrotor.Unity.Framework.Application.Registry.SetValue(Registers.PostProcessingQualityLevel, value);
                    this.ApplyAdvancedVideoSettingPostProcessQuality();
                }
            }
            catch
            {
            }
        }
    }

    public bool ActivateDepthOfField
    {
        get
        {
            return activateDepthOfField;
        }

        set
        {
            // An equal value causes no registry write and no reapply.
            if (value != activateDepthOfField)
            {
                activateDepthOfField = value;
                Cyrotor.Unity.Framework.Application.Registry.SetValue<bool>(Registers.ActivateDepthOfField, value);
                this.ApplyAdvancedVideoSettingPostProcessQuality();
            }
        }
    }
    #endregion

    #region Methods

    /// <summary>
    /// The base binding runs to completion before this object is registered as
    /// IVideoSettingsService.
    /// </summary>
    protected override IEnumerator BindVideoSettingsService()
    {
        yield return base.BindVideoSettingsService();

        Cyrotor.Unity.Framework.Services.AddService<IVideoSettingsService>(this);

        yield return null;
    }

    protected virtual IEnumerator BindAdvancedVideoSettingsService()
    {
        Cyrotor.Unity.Framework.Services.AddService<IAdvancedVideoSettingsService>(this);

        // Subscribed before the first apply, so later global quality changes reapply the effects.
        this.QualityChange += this.OnGlobalQualityLevelChange;
        // High is the default when the registry has no value, and also the fallback when the
        // stored name fails to parse.
        var postProcessingQualityLevel = Cyrotor.Unity.Framework.Application.Registry.GetValue<string>(Registers.PostProcessingQualityLevel, global::PostProcessingQualityLevel.High.ToString());
        
        try
        {
            this.postProcessingQualityLevel = (PostProcessingQualityLevel)System.Enum.Parse(typeof(PostProcessingQualityLevel), postProcessingQualityLevel);
        }
        catch
        {
            this.postProcessingQualityLevel = global::PostProcessingQualityLevel.High;
        }

        // Depth of field defaults to on.
        this.activateDepthOfField = Cyrotor.Unity.Framework.Application.Registry.GetValue<bool>(Registers.ActivateDepthOfField, true);

        this.ApplyAdvancedVideoSettingPostProcessQuality();

        yield return null;
    }

    private void OnGlobalQualityLevelChange(object sender, VideoQualityLevelChangeEventArgs args)
    {
        this.ApplyAdvancedVideoSettingPostProcessQuality();
    }

    /// <summary>
    /// Recomputes both effects from the current settings. With no camera service it returns, and
    /// the stored values wait for the next call.
    /// </summary>
    private void ApplyAdvancedVideoSettingPostProcessQuality()
    {
        Cyrotor.Unity.View.ICameraService cameraService = Cyrotor.Unity.Framework.Services.GetService<Cyrotor.Unity.View.ICameraService>();
        if (cameraService == null)
        {
            return;
        }        

        // Additionnal settings for SSAO 
        SSAOEffect ssaoEffect = cameraService.Camera.GetComponent<SSAOEffect>();

        bool canUseDepthOfField = true;

        // PostEffect Demending on graphic levels
        int graphicsQualityLevel = this.QualityLevelIndex;
        PostProcessingQualityLevel myPostprocessingQuality = this.postProcessingQualityLevel;

        // An index outside 0–5 keeps the user's level as the cap and allows depth of field.
        switch (graphicsQualityLevel)
        {
            case 0:
                myPostprocessingQuality = global::PostProcessingQualityLevel.Disabled;
                canUseDepthOfField = false;
                break;
            case 1:
                myPostprocessingQuality = global::PostProcessingQualityLevel.Disabled;
                canUseDepthOfField = false;
                break;
            case 2:
                myPostprocessingQuality = global::PostProcessingQualityLevel.Low;
                canUseDepthOfField = false;
                break;
            case 3:
                myPostprocessingQuality = global::PostProcessingQualityLevel.Medium;
                canUseDepthOfField = true;
                break;
            case 4:
                myPostprocessingQuality = global::PostProcessingQualityLevel.Medium;
                canUseDepthOfField = true;
                break;
            case 5:
                myPostprocessingQuality = global::PostProcessingQualityLevel.High;
                canUseDepthOfField = true;
                break;
        }




        // Keeps whichever of the user's level and the cap has the smaller underlying enum value.
        var limitedPostPorcessingQuality = (PostProcessingQualityLevel)Math.Min((int)this.postProcessingQualityLevel, (int)myPostprocessingQuality);
        // SSAO 
        if (ssaoEffect != null)
        {
            if (limitedPostPorcessingQuality == global::PostProcessingQualityLevel.High)
            {
                ssaoEffect.m_SampleCount = SSAOEffect.SSAOSamples.High;
                ssaoEffect.enabled = true;
            }
            else if (limitedPostPorcessingQuality == global::PostProcessingQualityLevel.Medium)
            {
                ssaoEffect.m_SampleCount = SSAOEffect.SSAOSamples.Medium;
                ssaoEffect.enabled = true;
            }
            else if (limitedPostPorcessingQuality == global::PostProcessingQualityLevel.Low)
            {
                ssaoEffect.m_SampleCount = SSAOEffect.SSAOSamples.Low;
                ssaoEffect.enabled = true;
            }
            else if (limitedPostPorcessingQuality == global::PostProcessingQualityLevel.Disabled)
            {
                // Disabled turns SSAO off but still sets the low sample count.
                ssaoEffect.m_SampleCount = SSAOEffect.SSAOSamples.Low;
                ssaoEffect.enabled = false;
            }
        }

        // Depth of field
        DepthOfFieldScatter dofScatter = cameraService.Camera.GetComponent<DepthOfFieldScatter>();
        if (dofScatter != null)
        {
            if (limitedPostPorcessingQuality == global::PostProcessingQualityLevel.High)
            {
                dofScatter.blurQuality = DepthOfFieldScatter.BlurQuality.High;
                // Depth of field needs both a graphics index that allows it and the user's switch.
                dofScatter.enabled = canUseDepthOfField && activateDepthOfField;
            }
            else if (limitedPostPorcessingQuality == global::PostProcessingQualityLevel.Medium)
            {
                dofScatter.blurQuality = DepthOfFieldScatter.BlurQuality.Medium;
                dofScatter.enabled = canUseDepthOfField && activateDepthOfField;
            }
            else if (limitedPostPorcessingQuality == global::PostProcessingQualityLevel.Low)
            {
                dofScatter.blurQuality = DepthOfFieldScatter.BlurQuality.Low;
                dofScatter.enabled = canUseDepthOfField && activateDepthOfField;
            }
            else if (limitedPostPorcessingQuality == global::PostProcessingQualityLevel.Disabled)
            {
                dofScatter.blurQuality = DepthOfFieldScatter.BlurQuality.Low;
                dofScatter.enabled = false;
            }
        }
    }
    
    #endregion

    /// <summary>
    /// Registry key paths for the two stored settings.
    /// </summary>
    public static class Registers
    {
        #region Static Fields

        public static Cyrotor.StaticString PostProcessingQualityLevel = "Settings/Video/Advanced/PostProcessingQualityLevel";

        public static Cyrotor.StaticString ActivateDepthOfField = "Settings/Video/Advanced/ActivateDepthOfField";
        #endregion
    }

	/// <summary>
	/// The base services are bound first, then the advanced settings service, which loads and
	/// applies the saved values.
	/// </summary>
	public override IEnumerator BindServices ()
	{
		yield return base.BindServices();
		yield return BindAdvancedVideoSettingsService ();
	}
}
