/*
 * Presents a hero unit, live or built from snapshots, to the interface by turning simulation
 * properties and the hero's garrison into texts, icons and turn counts. Gui elements for the
 * profile, the affinity and the three assignment kinds are looked up by name through the panel
 * helper on first use and kept in fields. The assignment texts and icon all go through
 * GetHeroAssignmentGuiElement, which picks one element from what the unit is garrisoned in.
 */
using UnityEngine;
using System;
using Cyrotor;
using Cyrotor.Extensions;
using Cyrotor.Unity.Audio;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Simulation;

public class GuiHero : GuiUnit
{
	public GuiHero(Unit hero) : base(hero)
	{
	}

	public GuiHero(UnitSnapShot heroSnapshot, UnitSnapShot originUnitSnapshot) : base(heroSnapshot, originUnitSnapshot)
	{
	}

	public override StaticString Category
	{
		get { return UnitProfile.ReadOnlyCategory; }
	}

	public override string FormattedUpkeep
	{
		get
		{
			// If an extended gui element is registered for the upkeep property, the result is the
			// localized upkeep title, the formatted value and that element's symbol. Otherwise it
			// is only the formatted number.
			var propertyValue = this.GetPropertyValue(SimulationProperties.HeroUpkeep);
			GuiElement guiElement;
			if (this.guiPanelHelper.TryGetGuiElement(SimulationProperties.HeroUpkeep, out guiElement))
			{
				var extendedGuiElement = guiElement as ExtendedGuiElement;
				if (extendedGuiElement != null)
				{
					return string.Format("{0} {1} {2}", AgeLocalizer.Instance.LocalizeString("%UpkeepTitle"), GuiFormater.FormatGui(propertyValue, false, false, false, 1), extendedGuiElement.SymbolString);
				}
			}
			return GuiFormater.FormatGui(propertyValue, false, false, false, 1);
		}
	}

	public string AffinityTitle
	{
		get { return this.AffinityGuiElement == null ? string.Empty : this.AffinityGuiElement.Title; }
	}

	public string AffinityDescription
	{
		get { return this.AffinityGuiElement == null ? string.Empty : this.AffinityGuiElement.Description; }
	}

	public int TurnsBeforRecovery
	{
		// ComputeTurnsBeforRecovery turns the current injury value and the per-turn recovery into
		// a whole number of turns.
		get { return GuiHero.ComputeTurnsBeforRecovery(this.GetPropertyValue(SimulationProperties.CurrentInjuredValue), this.GetPropertyValue(SimulationProperties.InjuredRecoveryPerTurn)); }
	}

	public bool IsInjured
	{
		// Any positive injury value counts as injured, and zero or less means healthy.
		get { return this.GetPropertyValue(SimulationProperties.CurrentInjuredValue) > 0.0f; }
	}

	public string AssignmentTitle
	{
		get
		{
			// With no unit or no assignment element, the title is empty. A hero outside any
			// garrison gets the element's title as stored. City and Army garrisons get the
			// localized title with $City or $Army replaced by that garrison's localized name.
			if (this.Unit != null)
			{
				GuiElement heroAssignmentGuiElement = this.GetHeroAssignmentGuiElement();
				if (heroAssignmentGuiElement != null)
				{
					if (this.Unit.Garrison == null)
					{
						return heroAssignmentGuiElement.Title;
					}
					if (this.Unit.Garrison is City)
					{
						return AgeLocalizer.Instance.LocalizeString(heroAssignmentGuiElement.Title).Replace("$City", (this.Unit.Garrison as City).LocalizedName);
					}
					if (this.Unit.Garrison is Army)
					{
						return AgeLocalizer.Instance.LocalizeString(heroAssignmentGuiElement.Title).Replace("$Army", (this.Unit.Garrison as Army).LocalizedName);
					}
				}
			}
			return string.Empty;
		}
	}

	public string AssignmentDescription
	{
		get
		{
			var heroAssignmentGuiElement = this.GetHeroAssignmentGuiElement();
			return heroAssignmentGuiElement == null ? string.Empty : heroAssignmentGuiElement.Description;
		}
	}

	public Texture2D AssignmentIconTexture
	{
		get
		{
			var heroAssignmentGuiElement = this.GetHeroAssignmentGuiElement();
			Texture2D texture;
			// Null either when no assignment element applies or when no small icon texture is
			// found for it.
			if (heroAssignmentGuiElement != null && this.guiPanelHelper.TryGetTextureFromIcon(heroAssignmentGuiElement, GuiPanel.IconSize.Small, out texture))
			{
				return texture;
			}
			return null;
		}
	}

	public int LockedTurnsRemaining
	{
		// Zero when there is no unit; otherwise DepartmentOfEducation supplies the remaining lock
		// turns.
		get { return this.Unit == null ? 0 : DepartmentOfEducation.LockedRemainingTurns(this.Unit); }
	}

	public UnitProfile UnitProfile
	{
		// Null when the unit design is not a UnitProfile.
		get { return UnitDesign as UnitProfile; }
	}

	public const string HeroAssignmentNoneName = "HeroAssignmentNone";

	public const string HeroAssignmentCityName = "HeroAssignmentCity";

	public const string HeroAssignmentArmyName = "HeroAssignmentArmy";

	public StaticString[] HealthLevelNames = new StaticString[]
	{
		new StaticString("HeroHealthFine"),
		new StaticString("HeroHealthWounded"),
		new StaticString("HeroHealthCritical")
	};

	protected override string InternalName
	{
		get { return "Hero"; }
	}

	protected GuiElement ProfileGuiElement
	{
		get
		{
			// Kept after the first successful lookup. A failed lookup leaves the field null, so
			// the search repeats on every read until the element exists.
			if (this.profileGuiElement == null && !this.guiPanelHelper.TryGetGuiElement(this.UnitProfile.ProfileGuiElementName, out this.profileGuiElement))
			{
			}
			return this.profileGuiElement;
		}
	}

	protected GuiElement AffinityGuiElement
	{
		get
		{
			if (this.Unit != null)
			{
				if (this.affinityGuiElement == null)
				{
					// The element name is "Hero" followed by the unit's Affinity descriptor name,
					// and the result is cached for this view.
					StaticString name = new StaticString("Hero" + (string)this.Unit.GetDescriptorNameFromType("Affinity"));
					if (!this.guiPanelHelper.TryGetGuiElement(name, out this.affinityGuiElement))
					{
					}
				}
				return this.affinityGuiElement;
			}
			return null;
		}
	}

	protected GuiElement HeroAssignmentNoneGuiElement
	{
		get
		{
			if (this.heroAssignmentNoneGuiElement == null && !this.guiPanelHelper.TryGetGuiElement(GuiHero.HeroAssignmentNoneName, out this.heroAssignmentNoneGuiElement))
			{
			}
			return this.heroAssignmentNoneGuiElement;
		}
	}

	protected GuiElement HeroAssignmentCityGuiElement
	{
		get
		{
			if (this.heroAssignmentCityGuiElement == null && !this.guiPanelHelper.TryGetGuiElement(GuiHero.HeroAssignmentCityName, out this.heroAssignmentCityGuiElement))
			{
			}
			return this.heroAssignmentCityGuiElement;
		}
	}

	protected GuiElement HeroAssignmentArmyGuiElement
	{
		get
		{
			if (this.heroAssignmentArmyGuiElement == null && !this.guiPanelHelper.TryGetGuiElement(GuiHero.HeroAssignmentArmyName, out this.heroAssignmentArmyGuiElement))
			{
			}
			return this.heroAssignmentArmyGuiElement;
		}
	}

	public static int ComputeTurnsBeforRecovery(float currentInjuredValue, float injuredRecoveryPerTurn)
	{
		// Rounds the ratio up to the next whole turn. An injury of 7 healing 2 per turn gives
		// 3.5 and so 4 turns, while 5 healing 2 gives 2.5 and so 3
		// turns.
		return Mathf.CeilToInt(currentInjuredValue / injuredRecoveryPerTurn);
	}

	public override bool TryGetTextureFromIcon(StaticString size, out Texture2D texture)
	{
		// The icon is taken from the hero's profile gui element.
		return this.guiPanelHelper.TryGetTextureFromIcon(this.ProfileGuiElement, size, out texture);
	}

	protected GuiElement GetHeroAssignmentGuiElement()
	{
		// No garrison maps to the none element, a City to the city element and an Army to the army
		// element. Null comes back when there is no unit, when the garrison is of another type, or
		// when the matching element is not registered.
		if (this.Unit != null)
		{
			if (this.Unit.Garrison == null)
			{
				if (this.HeroAssignmentNoneGuiElement != null)
				{
					return this.HeroAssignmentNoneGuiElement;
				}
			}
			else if (this.Unit.Garrison is City)
			{
				if (this.HeroAssignmentCityGuiElement != null)
				{
					return this.HeroAssignmentCityGuiElement;
				}
			}
			else if (this.Unit.Garrison is Army && this.HeroAssignmentArmyGuiElement != null)
			{
				return this.HeroAssignmentArmyGuiElement;
			}
		}
		return null;
	}

	protected GuiElement affinityGuiElement;

	protected GuiElement heroAssignmentNoneGuiElement;

	protected GuiElement heroAssignmentCityGuiElement;

	protected GuiElement heroAssignmentArmyGuiElement;

	private GuiElement profileGuiElement;
}
