/*
 * Fills one marketplace row for a unit or hero lot. Bind fetches the live Unit from the trade
 * management service by the lot's entity GUID, along with the gui element of its body; a
 * TradableHero also needs a UnitProfile design and that profile's gui element. Any failed lookup
 * hides the row and makes RefreshContent do nothing. RefreshContent then writes the name,
 * portrait, class, level, seven combat stats, buyout price, and either the price trend or the
 * exclusivity countdown. The inspect callback opens a panel chosen by whether the lot is a hero.
 */
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Simulation;
using System;
using UnityEngine;

public class TradableUnitLine : TradableLine
{
	public TradableUnit TradableUnit { get; internal set; }

	public override Tradable Tradable { get { return this.TradableUnit; } }

	public string Class { get; private set; }

	public int Level { get; private set; }

	public AgePrimitiveImage UnitImage;
	public AgePrimitiveLabel NameLabel;
	public AgePrimitiveImage ClassImage;
	public AgePrimitiveLabel LevelLabel;
	public AgePrimitiveLabel LifeAttributeLabel;
	public AgePrimitiveLabel InitiativeAttributeLabel;
	public AgePrimitiveLabel CriticalAttributeLabel;
	public AgePrimitiveLabel AttackAttributeLabel;
	public AgePrimitiveLabel DefenseAttributeLabel;
	public AgePrimitiveLabel MovementAttributeLabel;
	public AgePrimitiveLabel VisionAttributeLabel;
	public AgeTransform ExclusiveGroup;
	public AgePrimitiveLabel ExclusiveTurnsLabel;
	public AgeControlButton InspectButton;
	private GuiElement unitGuiElement;
	private GuiElement heroGuiElement;
	private Unit unit;

	public override void Bind(ITradable tradable, Empire empire, TradablesListPanel parent)
	{
		base.Bind(tradable, empire, parent);

		this.TradableUnit = tradable as TradableUnit;

		// The tradable holds only the unit's GUID, so the Unit is resolved through the game's
		// trade management service.
		var tradeManagementService = Cyrotor.Unity.Framework.Services.GetService<IGameService>().Game.Services.GetService<ITradeManagementService>();
		if (!tradeManagementService.TryRetrieveUnit(this.TradableUnit.GameEntityGUID, out this.unit))
		{
			this.AgeTransform.Visible = false;
			return;
		}

		if (!guiPanelHelper.TryGetGuiElement(this.unit.UnitDesign.UnitBodyDefinitionReference.Name, out this.unitGuiElement))
		{
			this.AgeTransform.Visible = false;
			return;
		}

		var tradableHero = this.TradableUnit as TradableHero;

		if (tradableHero != null)
		{
			var unitProfile = this.unit.UnitDesign as UnitProfile;
			if (unitProfile == null)
			{
				this.AgeTransform.Visible = false;
				return;
			}

			if (!guiPanelHelper.TryGetGuiElement(unitProfile.ProfileGuiElementName, out this.heroGuiElement))
			{
				this.AgeTransform.Visible = false;
				return;
			}
		}
	}

	public override void Unbind()
	{
		this.heroGuiElement = null;
		this.unitGuiElement = null;
		this.unit = null;
		this.TradableUnit = null;

		var ageTooltip = this.AgeTransform.AgeTooltip;
		if (ageTooltip != null)
		{
			ageTooltip.ClientData = null;
		}

		base.Unbind();
	}

	public override void RefreshContent()
	{
		// Because && binds tighter than ||, the last clause skips a refresh only for a hero
		// lacking its profile gui element; a plain unit never needs heroGuiElement.
		if (this.unit == null || this.unitGuiElement == null || this.unit.UnitDesign == null || this.TradableUnit is TradableHero && this.heroGuiElement == null)
		{
			return;
		}

		base.RefreshContent();

		this.LocalizedName = this.FetchName();

		// The shown level is Level plus one, so a unit with Level 0 shows 1. This value feeds both
		// the level label and its tooltip.
		this.Level = this.unit.Level + 1;
		this.Price = this.TradableUnit.GetPriceWithSalesTaxes(TradableTransactionType.Buyout, this.empire);
		this.PriceLevel = this.Price - this.TradableUnit.GetReferencePriceWithSalesTaxes(TradableTransactionType.Buyout, this.empire);

		this.DisplayUnitImage();
		this.DisplayClass();

		this.NameLabel.Text = this.LocalizedName;

		this.DisplayLevel();
		this.DisplayAttributes();
		this.DisplayPrice();
		this.DisplayPriceLevel();

		var ageTooltip = this.AgeTransform.AgeTooltip;
		if (ageTooltip != null)
		{
			ageTooltip.Class = "Unit";
			ageTooltip.ClientData = this.unit;
			ageTooltip.Content = this.unit.UnitDesign.Name;
		}
	}

	protected override void DisplayPriceLevel()
	{
		// A nonzero EmpireExclusionBits swaps the price trend group for a countdown of the
		// exclusivity turns left.
		if (this.TradableUnit.EmpireExclusionBits != 0)
		{
			this.PriceLevelGroup.Visible = false;
			this.ExclusiveGroup.Visible = true;

			var game = Cyrotor.Unity.Framework.Services.GetService<IGameService>().Game as Game;
			var turnOfPlacement = this.TradableUnit.TurnWhenFirstPlacedOnMarket;
			// Turns left are the empire's exclusivity duration minus the turns since the lot was
			// first placed. With a duration of 10, placed on turn 20 and viewed on turn 25, this
			// gives 10 - 5 = 5. The value goes negative once the period has passed, and RoundToInt
			// rounds a fractional duration to the nearest turn.
			var duration = (float)this.empire.GetPropertyValue(SimulationProperties.DurationOfHeroesExclusivity) - (game.Turn - turnOfPlacement);

			var turns = Mathf.RoundToInt(duration);
			this.ExclusiveTurnsLabel.Text = turns.ToString();

			var ageTooltip = this.ExclusiveGroup.GetComponent<AgeTransform>().AgeTooltip;
			if (ageTooltip != null)
			{
				ageTooltip.Content = AgeLocalizer.Instance.LocalizeString("%MarketplaceTradableHeroExclusiveDescription").Replace("$ExclusiveTurns", turns.ToString());
			}

			// Negative infinity sits below every finite PriceLevel, so exclusive lots compare
			// lowest on price trend.
			this.PriceLevel = -Mathf.Infinity;
		}
		else
		{
			this.PriceLevelGroup.Visible = true;
			this.ExclusiveGroup.Visible = false;
			base.DisplayPriceLevel();
		}
	}

	private string FetchName()
	{
		// Hero designs carry an already localized name, while plain unit designs hold a Title key
		// that still needs localizing.
		if (this.TradableUnit is TradableHero)
		{
			return this.unit.UnitDesign.LocalizedName;
		}

		return AgeLocalizer.Instance.LocalizeString(this.unit.UnitDesign.Title);
	}

	private void DisplayUnitImage()
	{
		Texture2D texture2D;
		// Heroes show their profile portrait; plain units show the icon of their body definition.
		if (this.TradableUnit is TradableHero)
		{
			if (this.guiPanelHelper.TryGetTextureFromIcon(this.heroGuiElement, GuiPanel.IconSize.Small, out texture2D))
			{
				this.UnitImage.Image = texture2D;
			}
		}
		else
		{
			if (this.guiPanelHelper.TryGetTextureFromIcon(this.unitGuiElement, GuiPanel.IconSize.Small, out texture2D))
			{
				this.UnitImage.Image = texture2D;
			}
		}
	}

	private void DisplayClass()
	{
		GuiElement unitclassGuiElement;
		// The class icon and tooltip come from the gui element keyed by the design's SubCategory;
		// without it, Class and the class image stay as they were.
		if (!guiPanelHelper.TryGetGuiElement(this.unit.UnitDesign.SubCategory, out unitclassGuiElement))
		{
			return;
		}

		Texture2D texture2D;
		if (this.guiPanelHelper.TryGetTextureFromIcon(unitclassGuiElement, GuiPanel.IconSize.Small, out texture2D))
		{
			this.ClassImage.Image = texture2D;
		}

		this.Class = this.ClassImage.Image.name;

		var ageTooltip = this.ClassImage.AgeTransform.AgeTooltip;
		if (ageTooltip != null)
		{
			ageTooltip.Content = AgeLocalizer.Instance.LocalizeString(unitclassGuiElement.Description);
		}
	}

	private void DisplayLevel()
	{
		this.LevelLabel.Text = this.Level.ToString();

		var ageTooltip = this.LevelLabel.AgeTransform.AgeTooltip;
		if (ageTooltip != null)
		{
			ageTooltip.Content = AgeLocalizer.Instance.LocalizeString("%MarketplaceTradableUnitLevelDescription").Replace("$UnitLevel", this.Level.ToString());
		}
	}

	private void DisplayAttributes()
	{
		if (this.unit == null)
		{
			return;
		}
		this.LevelLabel.Text = this.Level.ToString();
		// Each stat is read from the unit's simulation properties at refresh time; the defense
		// label shows ArmorAbsorption.
		this.LifeAttributeLabel.Text = GuiFormater.FormatGui(this.unit.GetPropertyValue(SimulationProperties.MaximumHealth), false, false, false, 1);
		this.InitiativeAttributeLabel.Text = GuiFormater.FormatGui(this.unit.GetPropertyValue(SimulationProperties.BattleInitiative), false, false, false, 1);
		this.CriticalAttributeLabel.Text = GuiFormater.FormatGui(this.unit.GetPropertyValue(SimulationProperties.Critical), false, false, false, 1);
		this.AttackAttributeLabel.Text = GuiFormater.FormatGui(this.unit.GetPropertyValue(SimulationProperties.Attack), false, false, false, 1);
		this.DefenseAttributeLabel.Text = GuiFormater.FormatGui(this.unit.GetPropertyValue(SimulationProperties.ArmorAbsorption), false, false, false, 1);
		this.MovementAttributeLabel.Text = GuiFormater.FormatGui(this.unit.GetPropertyValue(SimulationProperties.MaximumMovement), false, false, false, 1);
		this.VisionAttributeLabel.Text = GuiFormater.FormatGui(this.unit.GetPropertyValue(SimulationProperties.VisionRange), false, false, false, 1);
	}

	private void OnInspectCB(GameObject obj)
	{
		if (this.TradableUnit is TradableHero)
		{
			// Both panels receive the unit together with the string "readonly" as their arguments.
			Cyrotor.Unity.Framework.Services.GetService<IGuiService>().Show(typeof(HeroInspectionModalPanel), new object[] { this.unit, "readonly" });
		}
		else
		{
			Cyrotor.Unity.Framework.Services.GetService<IGuiService>().Show(typeof(UnitDesignModalPanel), new object[] { this.unit, "readonly" });
		}
	}
}
