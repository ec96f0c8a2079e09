/*
 * Displays one skill in the tree: its icon and tint, a level-up button, and a ring of arcs, one
 * per level, lit up to the hero clone's current level. SkillTreePanel calls Bind and then
 * RefreshContent. RefreshContent sets the icon, UpdateClickableState sets the button and the
 * alpha, and UpdateUnlockedState builds the rank ring and the level label. Unbind, which also runs
 * on destroy, clears the references and the tooltip data.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.View;
using System.Collections.Generic;
using UnityEngine;

public class UnitSkillItem : MonoBehaviour
{
	/// <summary>
	/// Angular width, in degrees, given to each rank arc.
	/// </summary>
	public const float RankSpread = 45f;

	/// <summary>
	/// Degrees trimmed from each end of an arc, leaving gaps between neighbouring arcs.
	/// </summary>
	public const float RankJitter = 4f;

	public AgePrimitiveImage SkillImage;

	public AgePrimitiveImage SelectedCircularFrame;

	public AgeTransform SkillRankContainer;

	public Transform SkillRankPrefab;

	public AgePrimitiveLabel SkillLevelLabel;

	public AgeTransform SkillLevelUpButton;

	public AgeTransform ButtonCircularFrame;

	public Color UnlockedRankColor;

	public Color LockedRankColor;

	private Unit heroClone;

	private Unit hero;

	private SkillTreePanel parent;

	/// <summary>
	/// Running start angle that RefreshRank advances by one arc per rank.
	/// </summary>
	private float startAngle;

	/// <summary>
	/// Shared by every instance; it is cleared and rebuilt on each UpdateUnlockedState call.
	/// </summary>
	private static List<bool> visibilityFlags = new List<bool>();

	public UnitSkill Skill
	{
		get;
		private set;
	}

	public void Bind(UnitSkill skill, Unit heroClone, Unit hero, SkillTreePanel parent)
	{
		this.parent = parent;
		this.hero = hero;
		this.heroClone = heroClone;
		this.Skill = skill;
		AgeTooltip tooltip = base.GetComponent<AgeTransform>().AgeTooltip;
		if (tooltip != null)
		{
			tooltip.Content = this.Skill.Name;
			// The tooltip uses the real hero, not the clone, as its simulation context.
			tooltip.ClientData = new UnitSkillTooltipData(this.Skill, this.hero);
		}
	}

	public void RefreshContent(bool heroHasPointsLeft)
	{
		IGuiService guiService = Services.GetService<IGuiService>();
		IGuiPanelHelper guiPanelHelper = guiService.GuiPanelHelper;
		GuiElement guiElement;
		if (guiService.GuiPanelHelper.TryGetGuiElement(this.Skill.Name, out guiElement))
		{
			Texture2D texture;
			if (guiPanelHelper.TryGetTextureFromIcon(guiElement, GuiPanel.IconSize.Small, out texture))
			{
				this.SkillImage.Image = texture;
			}
			UnitSkillGuiElement unitSkillGuiElement = guiElement as UnitSkillGuiElement;
			if (unitSkillGuiElement != null)
			{
				// Sets the colour from the GUI element. UpdateClickableState then replaces only
				// the alpha, so it must run after this.
				this.SkillImage.TintColor = unitSkillGuiElement.Color;
			}
		}
		bool unlockable = DepartmentOfEducation.IsUnitSkillUnlockable(this.heroClone, this.Skill.Name);
		this.UpdateClickableState(heroHasPointsLeft, unlockable);
		this.UpdateUnlockedState();
	}


	public void Unbind()
	{
		this.Skill = null;
		this.heroClone = null;
		this.hero = null;
		this.parent = null;
		AgeTooltip tooltip = base.GetComponent<AgeTransform>().AgeTooltip;
		if (tooltip != null)
		{
			tooltip.ClientData = null;
		}
	}

	private void OnDestroy()
	{
		this.Unbind();
	}

	private void OnSkillLevelUpButton(GameObject control)
	{
		this.parent.LevelUpSkill(this);
	}

	private void UpdateClickableState(bool heroHasPointsLeft, bool isUnlockable)
    {
		if (isUnlockable)
		{
			// The top level index is Length − 1, so for 3 levels the button is disabled once the
			// clone reaches level 2.
			if (!heroHasPointsLeft || this.heroClone.GetSkillLevel(this.Skill.Name) >= this.Skill.UnitSkillLevels.Length - 1)
			{
				this.SkillLevelUpButton.Enable = false;
				this.ButtonCircularFrame.Enable = false;
				this.SkillImage.TintColor = new Color(this.SkillImage.TintColor.r, this.SkillImage.TintColor.g, this.SkillImage.TintColor.b, 0.75f);
				this.SelectedCircularFrame.TintColor = new Color(this.SelectedCircularFrame.TintColor.r, this.SelectedCircularFrame.TintColor.g, this.SelectedCircularFrame.TintColor.b, 0.75f);
			}
			else
			{
				this.SkillLevelUpButton.Enable = true;
				this.ButtonCircularFrame.Enable = true;
				this.SkillImage.TintColor = new Color(this.SkillImage.TintColor.r, this.SkillImage.TintColor.g, this.SkillImage.TintColor.b, 1f);
				this.SelectedCircularFrame.TintColor = new Color(this.SelectedCircularFrame.TintColor.r, this.SelectedCircularFrame.TintColor.g, this.SelectedCircularFrame.TintColor.b, 1f);
			}
		}
		else
		{
			this.SkillLevelUpButton.Enable = false;
			this.ButtonCircularFrame.Enable = false;
			// A skill that cannot be unlocked is dimmed to 0.25 alpha; the selection frame is left
			// unchanged.
			Color tintColor = this.SkillImage.TintColor;
			this.SkillImage.TintColor = new Color(tintColor.r, tintColor.g, tintColor.b, 0.25f);
		}
	}


	private void UpdateUnlockedState()
	{
		if (!this.heroClone.IsSkillUnlocked(this.Skill.Name))
		{
			this.SkillRankContainer.Visible = false;
			this.SelectedCircularFrame.AgeTransform.Visible = false;
			return;
		}
		// The ring is centred on zero, e.g. 3 levels start at −67.5 degrees and produce arcs of
		// −63.5..−26.5, −18.5..18.5 and 26.5..63.5.
		this.startAngle = (float)(-(float)this.Skill.UnitSkillLevels.Length) * 45f * 0.5f;
		this.SkillRankContainer.ReserveChildren(this.Skill.UnitSkillLevels.Length, this.SkillRankPrefab, "Item");
		UnitSkillItem.visibilityFlags.Clear();
		for (int i = 0; i < this.Skill.UnitSkillLevels.Length; i++)
		{
			// Ranks up to and including the current level are lit, e.g. level 1 lights the first
			// two ranks.
			UnitSkillItem.visibilityFlags.Add(i <= this.heroClone.GetSkillLevel(this.Skill.Name));
		}
		this.SkillRankContainer.RefreshChildrenIList<bool>(UnitSkillItem.visibilityFlags, new AgeTransform.RefreshTableItem<bool>(this.RefreshRank), true);
		// Shows the level counted from one, e.g. level index 1 of 3 levels reads "2/3".
		this.SkillLevelLabel.Text = string.Concat(new object[]
		{
			this.heroClone.GetSkillLevel(this.Skill.Name) + 1,
			"/",
			this.Skill.UnitSkillLevels.Length
		});
		this.SkillRankContainer.Visible = true;
		this.SelectedCircularFrame.AgeTransform.Visible = true;
		// The frame turns orange when the clone's level differs from the hero's, and keeps the
		// alpha set earlier.
		if (this.heroClone.GetSkillLevel(this.Skill.Name) != this.hero.GetSkillLevel(this.Skill.Name))
		{
			this.SelectedCircularFrame.TintColor = new Color(0.83f, 0.58f, 0.25f, this.SelectedCircularFrame.TintColor.a);
			return;
		}
		this.SelectedCircularFrame.TintColor = new Color(1f, 1f, 1f, this.SelectedCircularFrame.TintColor.a);
	}

	private void RefreshRank(AgeTransform tableitem, bool unlocked, int index)
	{
		AgePrimitiveArc arc = tableitem.GetComponent<AgePrimitiveArc>();
		arc.MinAngle = this.startAngle + 4f;
		arc.MaxAngle = this.startAngle + 45f - 4f;
		if (unlocked)
		{
			tableitem.AgePrimitive.TintColor = UnlockedRankColor;
		}
		else
        {
			tableitem.AgePrimitive.TintColor = LockedRankColor;
		}

		// Depends on ranks being refreshed in index order after startAngle was reset.
		this.startAngle += 45f;
	}
}
