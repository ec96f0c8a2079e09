/*
 * Shows how many standard units a garrison context holds, or empty text for any other context. The
 * count is placed right of the title by the title's localized width plus twice its left margin.
 */
using System.Collections;
using Cyrotor;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Simulation;

public class PanelFeatureGarrison : GuiPanelFeature
{
	public AgePrimitiveLabel UnitCountTitle;

	public AgePrimitiveLabel UnitCountValue;

	public override StaticString InternalName
	{
		get
		{
			return "Title";
		}
		protected set
		{
		}
	}

	protected override IEnumerator OnShow(params object[] parameters)
	{
		if (this.context is IGarrison)
		{
			int count = (this.context as IGarrison).StandardUnits.Count;
			this.UnitCountValue.Text = count.ToString();
		}
		else
		{
			this.UnitCountValue.Text = string.Empty;
		}
		this.UnitCountValue.AgeTransform.PixelMarginLeft = 2f * this.UnitCountTitle.AgeTransform.PixelMarginLeft + this.UnitCountTitle.Font.ComputeTextWidth(AgeLocalizer.Instance.LocalizeString(this.UnitCountTitle.Text), this.UnitCountTitle.ForceCaps, false);
		yield return base.OnShow(parameters);
		yield break;
	}
}
