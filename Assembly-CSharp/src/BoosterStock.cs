using UnityEngine;

/// <summary>
/// One row of the boosters table of the battle screen: a stack of the same booster in the bound empire's vault,
/// with its icon, its count and its name as tooltip.
/// </summary>
public class BoosterStock : MonoBehaviour
{
	public AgeTransform AgeTransform;
	public AgePrimitiveImage Image;
	public AgePrimitiveLabel QuantityLabel;

	private Empire empire;
	private GuiStackedBooster guiStackedBooster;

	public void Bind(Empire empire)
	{
		this.empire = empire;
	}

	public void SetContent(GuiStackedBooster guiStackedBooster)
	{
		this.guiStackedBooster = guiStackedBooster;
		this.Image.Image = guiStackedBooster.IconTexture;
		this.Image.TintColor = guiStackedBooster.IconColor;
	}

	public void UnsetContent()
	{
		this.guiStackedBooster = null;
		this.empire = null;
		this.Image.Image = null;
		if (this.AgeTransform.AgeTooltip != null)
		{
			this.AgeTransform.AgeTooltip.Content = string.Empty;
			this.AgeTransform.AgeTooltip.ClientData = null;
		}
	}

	public void RefreshContent()
	{
		// Nothing to show before an empire and a stack are set.
		if (this.empire == null || this.guiStackedBooster == null)
		{
			return;
		}
		this.QuantityLabel.Text = this.guiStackedBooster.Quantity.ToString();
		if (this.AgeTransform.AgeTooltip != null)
		{
			this.AgeTransform.AgeTooltip.Content = this.guiStackedBooster.LocalizedName;
			this.AgeTransform.AgeTooltip.ClientData = this.guiStackedBooster;
		}
	}
}
