/*
 * Shows a hero's available skills in three angular sectors, with lines joining each skill to its
 * prerequisites. OnShow takes a hero clone, the hero and the owning inspection panel, computes the
 * polar layout and calls RefreshContent. RefreshContent keeps only skills that have GUI data,
 * computes the skill points left and binds one UnitSkillItem per skill through RefreshSkill.
 * Prerequisite lines are drawn once per show, after the items have been placed. Level-up clicks
 * pass from an item through LevelUpSkill to the owning panel, and OnHide unbinds and destroys
 * everything.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Audio;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Localization;
using UnityEngine;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.View;
using System.Linq;

public class SkillTreePanel : GuiPlayerControllerPanel
{
	/// <summary>
	/// Loaded in OnLoadGame and released again in OnUnloadGame.
	/// </summary>
	public const string SkillTreeBackgroundImage = "Gui/DynamicBitmaps/Notifications/NotificationBackground";

	public AgeTransform SkillsContainer;

	public AgeTransform PrerequisitesContainer;

	public Transform UnitSkillPrefab;

	public Transform UnitSkillPrerequisitePrefab;

	public AgePrimitiveLabel SkillPointLeftLabel;

	public AgePrimitiveSector BackgroundSector;

	public AgePrimitiveLineRadial LeftMostLine;

	public AgePrimitiveLineRadial RightMostLine;

	private HeroInspectionModalPanel parent;

	private Unit hero;

	private List<UnitSkill> skills;

	/// <summary>
	/// Maximum skill points minus points spent; items offer level-up only while this is above zero.
	/// </summary>
	private float skillPointsLeft;

	/// <summary>
	/// Set on each show and cleared after drawing, so later refreshes while shown do not add
	/// duplicate lines.
	/// </summary>
	private bool dependenciesDirty;

	private IGuiPanelHelper guiPanelHelper;

	/// <summary>
	/// The angular span, in radians, between the two radial boundary lines; it is split into three
	/// equal sectors.
	/// </summary>
	private float hemicycleAngle;

	/// <summary>
	/// Half the container height; a skill's GUI radius is multiplied by this.
	/// </summary>
	private float unitRadius;

	/// <summary>
	/// Maps a sector index stored as a float (0, 1 or 2) to the {x, y} origin of that sector.
	/// </summary>
	private Dictionary<float, float[]> polarOrigins;

	private AgeTransform.RefreshTableItem<UnitSkill> refreshSkillDelegate;

	public Unit HeroClone
	{
		get;
		private set;
	}

	public new AgeTransform AgeTransform
	{
		get
		{
			return base.GetComponent<AgeTransform>();
		}
	}

	public override void Bind(Empire empire)
	{
		base.Bind(empire);
	}

	public override void Unbind()
	{
		base.Unbind();
	}

	public override void RefreshContent()
	{
		base.RefreshContent();
		// Existing items are unbound before rebinding, which clears their references and tooltip
		// data.
		for (int i = 0; i < this.SkillsContainer.GetChildren().Count; i++)
		{
			this.SkillsContainer.GetChildren()[i].GetComponent<UnitSkillItem>().Unbind();
		}
		this.skills = new List<UnitSkill>(DepartmentOfEducation.GetAvailableUnitSkills(this.HeroClone));
		GuiElement guiElement;
		// Skills without a GUI element are dropped, because PlaceSkillItem reads sector, angle and
		// radius from that element.
		this.skills.RemoveAll((UnitSkill skill) => !this.guiPanelHelper.TryGetGuiElement(skill.Name, out guiElement));
		// For example, with a maximum of 5 and 3 spent, 2 points are left.
		this.skillPointsLeft = (float)this.HeroClone.GetPropertyValue(SimulationProperties.MaximumSkillPoints) - this.HeroClone.GetPropertyValue(SimulationProperties.SkillPointsSpent);
		this.SkillPointLeftLabel.Text = AgeLocalizer.Instance.LocalizeString("%HeroSkillPointsLeftTitle") + " " + GuiFormater.FormatGui(this.skillPointsLeft, false, false, false, 1);
		this.SkillsContainer.ReserveChildren(this.skills.Count, this.UnitSkillPrefab, "Item");
		// Calls refreshSkillDelegate for each skill. The delegate is created in OnLoadGame, so
		// that must have run before this.
		this.SkillsContainer.RefreshChildrenIList<UnitSkill>(this.skills, this.refreshSkillDelegate, true);
		// Lines are drawn after placement because DrawDependency reads the positions of the placed
		// items.
		if (this.dependenciesDirty)
		{
			this.DrawDependencies();
		}
	}

	public void LevelUpSkill(UnitSkillItem skillItem)
	{
		this.parent.LevelUpSkill(skillItem.Skill.Name);
	}

	protected override IEnumerator OnLoad()
	{
		yield return base.OnLoad();
		this.guiPanelHelper = Services.GetService<IGuiService>().GuiPanelHelper;
		yield break;
	}

	protected override IEnumerator OnLoadGame()
	{
		yield return base.OnLoadGame();
		if (this.BackgroundSector != null)
		{
			this.BackgroundSector.Image = AgeManager.Instance.FindDynamicTexture("Gui/DynamicBitmaps/Notifications/NotificationBackground", false);
		}
		this.refreshSkillDelegate = new AgeTransform.RefreshTableItem<UnitSkill>(this.RefreshSkill);
		yield break;
	}

	protected override IEnumerator OnHide(bool instant)
	{
		for (int i = 0; i < this.SkillsContainer.GetChildren().Count; i++)
		{
			this.SkillsContainer.GetChildren()[i].GetComponent<UnitSkillItem>().Unbind();
		}
		this.SkillsContainer.DestroyAllChildren();
		this.PrerequisitesContainer.DestroyAllChildren();
		if (this.skills != null)
		{
			this.skills.Clear();
			this.skills = null;
		}
		if (this.HeroClone != null)
		{
			this.HeroClone = null;
		}
		this.hero = null;
		this.parent = null;
		yield return base.OnHide(instant);
		yield break;
	}

	protected override IEnumerator OnShow(params object[] parameters)
	{
		yield return base.OnShow(parameters);
		// Expected parameter order: hero clone, then hero, then the owning inspection panel.
		this.parent = (parameters[2] as HeroInspectionModalPanel);
		this.hero = (parameters[1] as Unit);
		this.HeroClone = (parameters[0] as Unit);
		if (this.HeroClone == null)
		{
			this.Hide(false);
		}
		else
		{
			this.skills = new List<UnitSkill>();
			this.dependenciesDirty = true;
			// The polar constants must exist before RefreshContent places any item.
			this.InitializePolarConstants();
			this.RefreshContent();
		}
		yield break;
	}

	protected override void OnUnloadGame(IGame game)
	{
		AgeManager.Instance.ReleaseDynamicTexture("Gui/DynamicBitmaps/Notifications/NotificationBackground");
		this.refreshSkillDelegate = null;
		base.OnUnloadGame(game);
	}

	private void DrawDependencies()
	{
		if (!this.dependenciesDirty)
		{
			return;
		}
		List<UnitSkillItem> unitSkillItems = this.SkillsContainer.GetChildren().ConvertAll<UnitSkillItem>((AgeTransform item) => item.GetComponent<UnitSkillItem>());
		for (int index = 0; index < unitSkillItems.Count; index++)
		{
			UnitSkillItem dependentSkillItem = unitSkillItems[index];
			// Each inner array is one group of alternatives. Every named prerequisite gets a line,
			// whichever group it belongs to.
			List<StaticString[]> prerequisites = unitSkillItems[index].Skill.UnitSkillPrerequisites;
			for (int prerequisiteAndIndex = 0; prerequisiteAndIndex < prerequisites.Count; prerequisiteAndIndex++)
			{
				for (int prerequisiteOrIndex = 0; prerequisiteOrIndex < prerequisites[prerequisiteAndIndex].Length; prerequisiteOrIndex++)
				{
					UnitSkillItem prerequisiteSkillItem = unitSkillItems.Find((UnitSkillItem item) => item.Skill.Name == prerequisites[prerequisiteAndIndex][prerequisiteOrIndex]);
					// A prerequisite that has no item in the tree is skipped.
					if (prerequisiteSkillItem != null)
					{
						this.DrawDependency(prerequisiteSkillItem, dependentSkillItem);
					}
				}
			}
		}
		this.dependenciesDirty = false;
	}

	private void DrawDependency(UnitSkillItem prerequisiteSkillItem, UnitSkillItem dependentSkillItem)
	{
		AgeTransform prerequisiteTransform = prerequisiteSkillItem.GetComponent<AgeTransform>();
		AgeTransform dependentTransform = dependentSkillItem.GetComponent<AgeTransform>();
		float startX = prerequisiteTransform.X + prerequisiteTransform.Width / 2f;
		float startY = prerequisiteTransform.Y + prerequisiteTransform.Height / 2f;
		float offsetX = dependentTransform.X + dependentTransform.Width / 2f - startX;
		float offsetY = dependentTransform.Y + dependentTransform.Height / 2f - startY;
		// Width and Height hold the signed offset from the prerequisite's centre to the
		// dependent's centre, not a size.
		AgeTransform ageTransform = this.PrerequisitesContainer.InstanciateChild(this.UnitSkillPrerequisitePrefab, "PrerequisiteLine");
		ageTransform.X = startX;
		ageTransform.Y = startY;
		ageTransform.Width = offsetX;
		ageTransform.Height = offsetY;
	}

	private void PlaceSkillItem(AgeTransform skillItem, UnitSkill skill)
	{
		GuiElement guiElement;
		this.guiPanelHelper.TryGetGuiElement(skill.Name, out guiElement);
		UnitSkillGuiElement unitSkillGuiElement = guiElement as UnitSkillGuiElement;
		// The sector index plus the fractional Angle gives the position across the span, e.g. a
		// span of π, sector 1 and Angle 0.5 give 1.5·π/3 − π/2 = 0.
		float angle = ((float)unitSkillGuiElement.Sector + unitSkillGuiElement.Angle) * (this.hemicycleAngle / 3f) - this.hemicycleAngle / 2f;
		float radius = (float)unitSkillGuiElement.Radius * this.unitRadius;
		// Angle zero points toward negative Y, and positive angles move toward positive X.
		skillItem.X = Mathf.Sin(angle) * radius;
		skillItem.Y = -(Mathf.Cos(angle) * radius);
		// Offsets are taken from the sector origin, so Sector must be 0, 1 or 2 for the lookup to
		// find a key.
		skillItem.X += this.polarOrigins[(float)unitSkillGuiElement.Sector][0];
		skillItem.Y += this.polarOrigins[(float)unitSkillGuiElement.Sector][1];
		// Shifting by half the size centres the item on the computed point.
		skillItem.X -= skillItem.Width / 2f;
		skillItem.Y -= skillItem.Height / 2f;
	}

	private void InitializePolarConstants()
	{
		// Converts the degree difference to radians, e.g. lines at −90 and 90 degrees give π.
		this.hemicycleAngle = (this.RightMostLine.Angle - this.LeftMostLine.Angle) * 0.017453292f;
		this.unitRadius = this.SkillsContainer.Height / 2f;
		this.polarOrigins = new Dictionary<float, float[]>();
		float centerX = (float)(this.SkillsContainer.Width * 0.5f);
		float centerY = (float)(this.SkillsContainer.Height * 0.5f);
		for (int i = 0; i <= 2; i++)
		{
			float sectorAngle = (i + 0.5f) * (this.hemicycleAngle / 3f) - this.hemicycleAngle / 2f;
			// For the middle sector the angle is 0, so its origin is 1.5·unitRadius, or 0.75 of
			// the container height, above the centre.
			float originRadius = (float)1.5 * this.unitRadius;
			this.polarOrigins[(float)i] = new float[2];
			this.polarOrigins[(float)i][0] = Mathf.Sin(sectorAngle) * originRadius + centerX;
			this.polarOrigins[(float)i][1] = -(Mathf.Cos(sectorAngle) * originRadius) + centerY;
		}
	}

	private void RefreshSkill(AgeTransform skillItem, UnitSkill skill, int index)
	{
		this.PlaceSkillItem(skillItem, skill);
		skillItem.GetComponent<UnitSkillItem>().Bind(skill, this.HeroClone, this.hero, this);
		// Level-up is offered only while skill points remain.
		skillItem.GetComponent<UnitSkillItem>().RefreshContent(this.skillPointsLeft > 0f);
	}
}
