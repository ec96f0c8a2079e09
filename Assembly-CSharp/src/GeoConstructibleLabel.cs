/*
 * Clickable map icon that offers one buildable improvement at a point of interest. Bind stores the
 * point and the improvement in a shared pair object. It also sets the button to activate the
 * client with that pair as data, loads the improvement's small icon, and fills the tooltip with
 * the improvement and the city's empire. Unbind clears the pair, and OnDestroy calls it.
 */
using Cyrotor;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Simulation;
using UnityEngine;

public class GeoConstructibleLabel : MonoBehaviour
{
	public AgeTransform AgeTransform;

	public AgeControlButton SelectionButton;

	public AgePrimitiveImage ConstructibleIcon;

	public AgeTransform Foreground;

	/// <summary>
	/// The button is handed this same instance as its data object. After Unbind the button
	/// therefore still holds the pair, with both fields null.
	/// </summary>
	public GeoConstructibleLabel.PointOfInterestPair PointOfInterestInfo = new GeoConstructibleLabel.PointOfInterestPair();

	public float Height
	{
		get
		{
			return this.AgeTransform.Height;
		}
	}

	public float Width
	{
		get
		{
			return this.AgeTransform.Width;
		}
	}

	public void Bind(PointOfInterest pointOfInterest, PointOfInterestImprovementDefinition improvement, City city, GameObject client, IGuiPanelHelper helper)
	{
		// Rebinding a label that is already bound clears the old pair first.
		if (this.PointOfInterestInfo.PointOfInterest != null)
		{
			this.Unbind();
		}
		this.PointOfInterestInfo.PointOfInterest = pointOfInterest;
		this.PointOfInterestInfo.PointOfInterestImprovementDefinition = improvement;
		this.SelectionButton.OnActivateObject = client;
		this.SelectionButton.OnActivateDataObject = this.PointOfInterestInfo;
		GuiElement guiElement;
		Texture2D texture2D;
		// The icon changes only when both the GUI element and its small texture are found.
		// Otherwise the previous image stays.
		if (helper.TryGetGuiElement(this.PointOfInterestInfo.PointOfInterestImprovementDefinition.Name, out guiElement) && helper.TryGetTextureFromIcon(guiElement, GuiPanel.IconSize.Small, out texture2D))
		{
			this.ConstructibleIcon.Image = texture2D;
		}
		this.AgeTransform.AgeTooltip.Class = improvement.TooltipClass;
		this.AgeTransform.AgeTooltip.Content = improvement.Name;
		// Needs a non-null city, whose empire and the city itself feed the tooltip data.
		this.AgeTransform.AgeTooltip.ClientData = new ConstructibleTooltipData(city.Empire, city, improvement);
	}

	public void Unbind()
	{
		this.PointOfInterestInfo.PointOfInterest = null;
		this.PointOfInterestInfo.PointOfInterestImprovementDefinition = null;
	}

	public void RefreshContent()
	{
	}

	private void OnDestroy()
	{
		this.Unbind();
	}

	public class PointOfInterestPair
	{
		public PointOfInterest PointOfInterest;

		public PointOfInterestImprovementDefinition PointOfInterestImprovementDefinition;
	}
}
