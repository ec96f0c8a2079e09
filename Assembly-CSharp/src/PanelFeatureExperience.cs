/*
 * Shows a unit's level and an experience gauge filled by the share of experience toward the next
 * level. The level value is placed just right of the level title, using the title's rendered
 * width.
 */
using System.Collections;
using Cyrotor;
using Cyrotor.Unity.Gui;

public class PanelFeatureExperience : GuiPanelFeature
{
	public AgePrimitiveLabel LevelTitle;

	public AgePrimitiveLabel LevelValue;

	public AgeTransform ExperienceGauge;

	public override StaticString InternalName
	{
		get
		{
			return "Experience";
		}
		protected set
		{
		}
	}

	protected override IEnumerator OnShow(params object[] parameters)
	{
		// This default is used when the context has no attributes, so such a context shows a gauge
		// one third full.
		float experienceRatio = 0.33f;
		if (this.context is IAttributeFeatureProvider)
		{
            IAttributeFeatureProvider attributeFeatureProvider = this.context as IAttributeFeatureProvider;
			float experience = attributeFeatureProvider.GetAttributeValue(SimulationProperties.UnitExperience);
			float nextLevelExperience = attributeFeatureProvider.GetAttributeValue(SimulationProperties.UnitNextLevelExperience);
			// For example, 50 experience out of 200 gives 0.25, and the gauge's PercentRight
			// becomes 25.
			experienceRatio = experience / nextLevelExperience;
		}
		if (this.context is IUnitRankController)
		{
            int level = (this.context as IUnitRankController).Level;
			// Level is zero-based, so level 2 shows "3 (" plus the localized "%UnitLevelName3"
			// plus ")".
			this.LevelValue.Text = (level + 1).ToString() + " (" + AgeLocalizer.Instance.LocalizeString("%UnitLevelName" + (level + 1)) + ")";
		}
		else
		{
			this.LevelValue.Text = string.Empty;
		}
		this.LevelValue.AgeTransform.PixelMarginLeft = 2f * this.LevelTitle.AgeTransform.PixelMarginLeft + this.LevelTitle.Font.ComputeTextWidth(AgeLocalizer.Instance.LocalizeString(this.LevelTitle.Text), this.LevelTitle.ForceCaps, false);
		// A ratio of exactly zero hides the gauge through its alpha instead of drawing an empty
		// bar.
		if (experienceRatio != 0f)
		{
			this.ExperienceGauge.Alpha = 1f;
			this.ExperienceGauge.PercentRight = experienceRatio * 100f;
		}
		else
		{
			this.ExperienceGauge.Alpha = 0f;
		}
		yield return base.OnShow(parameters);
		yield break;
	}
}
