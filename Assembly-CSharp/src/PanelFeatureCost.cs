using System.Collections;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Gui;

/// <summary>
/// Tooltip feature that shows what a constructible costs the empire (GuiFormater.FormatCost) and, unless
/// DisplayTurnCost is off, how many turns the empire's income needs to pay it.
/// </summary>
public class PanelFeatureCost : GuiPanelFeature
{
	public AgePrimitiveLabel CostTitle;

	public AgePrimitiveLabel CostValue;

	public bool DisplayTurnCost = true;

	public override StaticString InternalName
	{
		get
		{
			return "Cost";
		}
		protected set
		{
		}
	}

	/// <summary>
	/// The constructible's costs with the empire's bonuses as text, and the turns the empire's net income
	/// needs to gather what its stock lacks (0 when the stock pays it, int.MaxValue when nothing comes in).
	/// </summary>
	public static void ComputeCostAndTurn(Cyrotor.Unity.Gui.IGuiService guiService, ConstructibleElement constructible, DepartmentOfTheTreasury departmentOfTheTreasury, Cyrotor.Unity.Game.Empire empire, out string costString, out int turns)
	{
		turns = 0;
		List<ConstructionCost> costs = new List<ConstructionCost>();
		IConstructionCost[] constructibleCosts = (constructible == null) ? null : constructible.Costs;
		for (int index = 0; constructibleCosts != null && index < constructibleCosts.Length; index++)
		{
			float value = (empire == null) ? constructibleCosts[index].GetValue() : DepartmentOfTheTreasury.GetProductionCostWithBonus(empire.SimulationObject, constructible, constructibleCosts[index]);
			costs.Add(new ConstructionCost(constructibleCosts[index].ResourceName, value, constructibleCosts[index].Instant));
			float stock;
			float net;
			if (empire == null || departmentOfTheTreasury == null || !departmentOfTheTreasury.TryGetResourceStockValue(empire.SimulationObject, constructibleCosts[index].ResourceName, out stock, true))
			{
				continue;
			}
			float missing = value - stock;
			if (missing <= 0f || constructibleCosts[index].Instant)
			{
				continue;
			}
			if (!departmentOfTheTreasury.TryGetNetResourceValue(empire.SimulationObject, constructibleCosts[index].ResourceName, out net, true) || net <= 0f)
			{
				turns = int.MaxValue;
				continue;
			}
			turns = System.Math.Max(turns, (int)System.Math.Ceiling((double)(missing / net)));
		}
		costString = GuiFormater.FormatCost(empire, costs.ToArray(), false, 0);
		if (costString.Length == 0)
		{
			costString = "-";
		}
	}

	protected override IEnumerator OnShow(params object[] parameters)
	{
		ConstructibleElement constructible = null;
		Empire empire = null;
		if (this.context is ICostFeatureProvider)
		{
			constructible = (this.context as ICostFeatureProvider).Constructible;
			empire = (this.context as ICostFeatureProvider).Empire;
		}
		else if (this.context is Unit)
		{
			Unit unit = this.context as Unit;
			constructible = unit.UnitDesign;
			empire = (unit.Garrison == null) ? null : unit.Garrison.Empire;
		}
		if (constructible != null)
		{
			string costString;
			int turns;
			PanelFeatureCost.ComputeCostAndTurn(base.GuiService, constructible, (empire == null) ? null : empire.GetAgency<DepartmentOfTheTreasury>(), empire, out costString, out turns);
			if (this.DisplayTurnCost && turns > 0)
			{
				costString = costString + " (" + ((turns == int.MaxValue) ? "\u221e" : turns.ToString()) + ")";
			}
			this.CostValue.Text = costString;
			// When the value shares a row with the title, it follows the localized title text.
			if (this.CostValue.AgeTransform.PixelMarginTop == this.CostTitle.AgeTransform.PixelMarginTop)
			{
				this.CostValue.AgeTransform.PixelMarginLeft = 2f * this.CostTitle.AgeTransform.PixelMarginLeft + this.CostTitle.Font.ComputeTextWidth(AgeLocalizer.Instance.LocalizeString(this.CostTitle.Text), this.CostTitle.ForceCaps, false);
			}
		}
		yield return base.OnShow(parameters);
		base.AgeTransform.Visible = (constructible != null);
		yield break;
	}
}
