using System.Text;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using UnityEngine;

/// <summary>
/// What the negotiation rows show of a diplomatic term: its localized name and icon (from the GUI element of its
/// definition), the provider's stock and net of a traded resource (or the traded boosters' count), and its cost.
/// </summary>
public class GuiDiplomaticTerm
{
	private readonly DiplomaticTerm diplomaticTerm;

	public GuiDiplomaticTerm(DiplomaticTerm diplomaticTerm)
	{
		this.diplomaticTerm = diplomaticTerm;
		IGuiPanelHelper guiPanelHelper = Services.GetService<IGuiService>().GuiPanelHelper;
		this.IconColor = Color.white;
		GuiElement guiElement;
		if (guiPanelHelper.TryGetGuiElement(diplomaticTerm.Definition.Name, out guiElement))
		{
			this.LocalizedName = AgeLocalizer.Instance.LocalizeString(guiElement.Title);
			Texture2D texture;
			if (guiPanelHelper.TryGetTextureFromIcon(guiElement, GuiPanel.IconSize.Small, out texture))
			{
				this.IconTexture = texture;
			}
		}
		else
		{
			this.LocalizedName = diplomaticTerm.Definition.Name;
		}
		DiplomaticTermResourceExchange resourceExchange = diplomaticTerm as DiplomaticTermResourceExchange;
		DiplomaticTermBoosterExchange boosterExchange = diplomaticTerm as DiplomaticTermBoosterExchange;
		if (resourceExchange != null && diplomaticTerm.EmpireWhichProvides != null)
		{
			DepartmentOfTheTreasury departmentOfTheTreasury = diplomaticTerm.EmpireWhichProvides.GetAgency<DepartmentOfTheTreasury>();
			float value;
			if (departmentOfTheTreasury.TryGetResourceStockValue(diplomaticTerm.EmpireWhichProvides.SimulationObject, resourceExchange.ResourceName, out value, true))
			{
				this.StockValue = value;
			}
			if (departmentOfTheTreasury.TryGetNetResourceValue(diplomaticTerm.EmpireWhichProvides.SimulationObject, resourceExchange.ResourceName, out value, true))
			{
				this.NetValue = value;
			}
		}
		else if (boosterExchange != null && boosterExchange.BoosterGUID != null)
		{
			this.StockValue = boosterExchange.BoosterGUID.Length;
		}
	}

	public string LocalizedName { get; private set; }

	public Texture2D IconTexture { get; private set; }

	public Color IconColor { get; private set; }

	public float StockValue { get; private set; }

	public float NetValue { get; private set; }

	/// <summary>
	/// Writes the term's costs for the proposing empire into the label (empty when it costs nothing).
	/// </summary>
	public void DisplayCost(AgePrimitiveLabel label, AgeTooltip tooltip)
	{
		StringBuilder stringBuilder = new StringBuilder();
		IDiplomaticCost[] costs = this.diplomaticTerm.Definition.DiplomaticCosts;
		IGuiService guiService = Services.GetService<IGuiService>();
		for (int index = 0; costs != null && index < costs.Length; index++)
		{
			float value = costs[index].GetValueFor(this.diplomaticTerm.EmpireWhichProposes, this.diplomaticTerm);
			if (value != 0f)
			{
				stringBuilder.Append(GuiFormater.FormatGui(value, false, false, false, 1)).Append(guiService.FormatSymbol(costs[index].ResourceName)).Append(" ");
			}
		}
		label.Text = stringBuilder.ToString().TrimEnd();
		if (tooltip != null)
		{
			tooltip.Content = label.Text;
		}
	}
}
