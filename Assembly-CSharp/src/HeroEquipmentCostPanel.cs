/*
 * Lists the resource costs of refitting a hero to a new design and records whether the empire can
 * pay them all. OnShow takes the hero, design and empire, then builds the cost line through
 * RefreshContent, after which callers can read CanAffordEquipment.
 */
using System.Collections;
using System.Text;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using UnityEngine;

public class HeroEquipmentCostPanel : GuiPanel
{
	public const string Separator = " ";

	public AgePrimitiveLabel CostTitle;

	public AgePrimitiveLabel CostValue;

	public Unit Hero
	{
		get;
		set;
	}

	public UnitDesign NewDesign
	{
		get;
		set;
	}

	public Empire Empire
	{
		get;
		set;
	}

	public bool CanAffordEquipment
	{
		get;
		private set;
	}

	public override void RefreshContent()
	{
		StringBuilder stringBuilder = new StringBuilder();
		DepartmentOfTheTreasury agency = this.Empire.GetAgency<DepartmentOfTheTreasury>();
		DepartmentOfDefense agency2 = this.Empire.GetAgency<DepartmentOfDefense>();
		// Starts true and turns false on the first cost above its stock; an empty cost list leaves
		// it true with blank text.
		this.CanAffordEquipment = true;
		ConstructionCost[] retrofitCosts = agency2.GetRetrofitCosts(this.Hero, this.NewDesign);
		for (int i = 0; i < retrofitCosts.Length; i++)
		{
			float stockValue = 0f;
			// Costs whose resource stock cannot be read are left out of the text and do not affect
			// CanAffordEquipment.
			if (agency.TryGetResourceStockValue(this.Empire.SimulationObject, retrofitCosts[i].ResourceName, out stockValue, true))
			{
				if (retrofitCosts[i].Value > stockValue)
				{
					// The tag goes before the amount of an unaffordable cost; later costs are
					// still listed.
					stringBuilder.Append("#FF0000#");
					if (this.CanAffordEquipment)
					{
						this.CanAffordEquipment = false;
					}
				}
				stringBuilder.Append(GuiFormater.FormatGui(retrofitCosts[i].Value, false, false, false, 1));
				stringBuilder.Append(base.GuiService.FormatSymbol(retrofitCosts[i].ResourceName));
				stringBuilder.Append(" ");
			}
		}
		this.CostValue.Text = stringBuilder.ToString();
	}

	protected override IEnumerator OnShow(params object[] parameters)
	{
		yield return base.OnShow(parameters);
		this.CostValue.Text = string.Empty;
		// RefreshContent uses all three, so they must arrive in this order as Unit, UnitDesign and
		// Empire.
		this.Hero = (parameters[0] as Unit);
		this.NewDesign = (parameters[1] as UnitDesign);
		this.Empire = (parameters[2] as Empire);
		this.RefreshContent();
		yield break;
	}
}
