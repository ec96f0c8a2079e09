/*
 * Shows a technology's research cost for an empire, or notes that it is already researched. The
 * context is either single tooltip data whose constructible is a technology, or multiple tooltip
 * data carrying a technology definition. Without both a technology and an empire, the feature is
 * hidden after the base show.
 */
using System.Collections;
using Cyrotor.Unity.Gui;

public class PanelFeatureTechnology : GuiPanelFeature
{
	protected override IEnumerator OnShow(params object[] parameters)
	{
		this.CostValue.Text = string.Empty;
		TechnologyDefinition constructible = null;
		Empire empire = null;
		if (this.context is ConstructibleTooltipData)
		{
			ConstructibleTooltipData constructibleTooltipData = this.context as ConstructibleTooltipData;
			if (constructibleTooltipData.Constructible is TechnologyDefinition)
			{
				constructible = (constructibleTooltipData.Constructible as TechnologyDefinition);
				empire = constructibleTooltipData.Empire;
			}
		}
		else if (this.context is MultipleConstructibleTooltipData)
		{
			MultipleConstructibleTooltipData multipleConstructibleTooltipData = this.context as MultipleConstructibleTooltipData;
			constructible = multipleConstructibleTooltipData.TechnologyDefinition;
			empire = multipleConstructibleTooltipData.Empire;
		}
		if (constructible != null && empire != null)
		{
			// A researched technology shows only the title and hides the cost value.
			if (empire.GetAgency<DepartmentOfScience>().GetTechnologyState(constructible) == DepartmentOfScience.ConstructibleElement.State.Researched)
			{
				this.CostTitle.Text = "%FeatureAlreadyResearchedTitle";
				this.CostValue.AgeTransform.Visible = false;
			}
			else
			{
				this.CostTitle.Text = "%FeatureResearchCostTitle";
				this.CostValue.AgeTransform.Visible = true;
				string costString;
				int turns;
				// Only the cost string is displayed here.
				PanelFeatureCost.ComputeCostAndTurn(base.GuiService, constructible, empire.GetAgency<DepartmentOfTheTreasury>(), empire, out costString, out turns);
				this.CostValue.Text = costString;
				// When the value sits on the same row as the title (equal top margins), it is
				// shifted right past the localized title text. For a title left margin of 5 and a
				// text width of 80, the new left margin is 90.
				if (this.CostValue.AgeTransform.PixelMarginTop == this.CostTitle.AgeTransform.PixelMarginTop)
				{
					this.CostValue.AgeTransform.PixelMarginLeft = 2f * this.CostTitle.AgeTransform.PixelMarginLeft + this.CostTitle.Font.ComputeTextWidth(AgeLocalizer.Instance.LocalizeString(this.CostTitle.Text), this.CostTitle.ForceCaps, false);
				}
			}
		}
		yield return base.OnShow(parameters);
		base.AgeTransform.Visible = (constructible != null && empire != null);
		yield break;
	}

	public AgePrimitiveLabel CostTitle;

	public AgePrimitiveLabel CostValue;
}
