/*
 * One technology on a research era disk: its icon, its title and a toggle that hands the
 * technology's name to the selection client (OnSelectTechnologyCB). Refresh tints it by the
 * empire's research state; simple mode hides the title.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using UnityEngine;

/// <summary>
/// Frame of one technology on the research screen, bound to its definition and layout element.
/// </summary>
public class TechnologyFrame : MonoBehaviour
{
	public AgePrimitiveImage TechnologyImage;

	public AgePrimitiveLabel TechnologyTitle;

	public AgeControlToggle SelectionToggle;

	public Color NotResearchedColor;

	public Color InProgressColor;

	public Color ResearchedColor;

	public AgeTransform AgeTransform
	{
		get
		{
			return base.GetComponent<AgeTransform>();
		}
	}

	public TechnologyDefinition TechnologyDefinition { get; private set; }

	/// <summary>
	/// The layout element of the technology (its offset on the disk), or null when it has none.
	/// </summary>
	public TechnologyGuiElement TechnologyGuiElement { get; private set; }

	public void SetupTechnology(Empire empire, TechnologyDefinition technologyDefinition, GameObject client)
	{
		this.TechnologyDefinition = technologyDefinition;
		this.TechnologyGuiElement = null;
		IGuiPanelHelper guiPanelHelper = Services.GetService<IGuiService>().GuiPanelHelper;
		GuiElement guiElement;
		if (guiPanelHelper.TryGetGuiElement(technologyDefinition.Name, out guiElement))
		{
			this.TechnologyGuiElement = guiElement as TechnologyGuiElement;
			Texture2D image;
			if (guiPanelHelper.TryGetTextureFromIcon(guiElement, GuiPanel.IconSize.Small, out image))
			{
				this.TechnologyImage.Image = image;
			}
		}
		this.TechnologyTitle.Text = DepartmentOfScience.GetTechnologyTitle(technologyDefinition);
		this.SelectionToggle.OnSwitchMethod = "OnSelectTechnologyCB";
		this.SelectionToggle.OnSwitchObject = client;
		this.SelectionToggle.OnSwitchData = technologyDefinition.Name;
		if (this.AgeTransform.AgeTooltip != null)
		{
			this.AgeTransform.AgeTooltip.Class = technologyDefinition.TooltipClass;
			this.AgeTransform.AgeTooltip.Content = technologyDefinition.Name;
			this.AgeTransform.AgeTooltip.ClientData = new ConstructibleTooltipData(empire, empire, technologyDefinition);
		}
	}

	/// <summary>
	/// Tints the frame by the research state; only a technology not researched yet can be selected.
	/// </summary>
	public void Refresh(Empire empire, DepartmentOfScience.ConstructibleElement.State state)
	{
		switch (state)
		{
		case DepartmentOfScience.ConstructibleElement.State.Researched:
			this.TechnologyImage.TintColor = this.ResearchedColor;
			break;
		case DepartmentOfScience.ConstructibleElement.State.InProgress:
			this.TechnologyImage.TintColor = this.InProgressColor;
			break;
		default:
			this.TechnologyImage.TintColor = this.NotResearchedColor;
			break;
		}
		this.SelectionToggle.AgeTransform.Enable = (state != DepartmentOfScience.ConstructibleElement.State.Researched);
	}

	/// <summary>
	/// Simple mode shows the icon alone, without the title.
	/// </summary>
	public void SetSimpleMode(bool simple)
	{
		this.TechnologyTitle.AgeTransform.Visible = !simple;
	}
}
