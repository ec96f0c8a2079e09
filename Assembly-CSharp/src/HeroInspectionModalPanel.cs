/*
 * The hero inspection panel: the unit inspection panel for a hero plus his skill tree. The skill
 * tree works on the temporary clone and calls LevelUpSkill, which posts the order that unlocks the
 * next level of that skill on the real hero.
 */
using System.Collections;
using Cyrotor;
using UnityEngine;

/// <summary>
/// Modal panel that shows a hero's equipment, statistics and skills.
/// </summary>
public class HeroInspectionModalPanel : UnitInspectionModalPanel
{
	public Transform SkillTreePanelPrefab;
	public AgeTransform SkillTreeFrame;

	private SkillTreePanel skillTreePanel;
	private Unit hero;

	public void LevelUpSkill(StaticString unitSkillName)
	{
		if (this.hero == null || this.readOnly)
		{
			return;
		}
		int level = this.hero.GetSkillLevel(unitSkillName) + 1;
		base.PlayerController.PostOrder(new OrderUnlockUnitSkillLevel(base.Empire.Index, this.hero.GUID, unitSkillName, level));
	}

	protected override IEnumerator OnLoad()
	{
		yield return base.OnLoad();
		this.skillTreePanel = GuiPanel.Instanciate<SkillTreePanel>(this.SkillTreeFrame, this.SkillTreePanelPrefab, "SkillTreePanel");
		this.skillTreePanel.Load();
	}

	protected override IEnumerator OnShow(params object[] parameters)
	{
		yield return base.OnShow(parameters);
		this.hero = (parameters.Length > 0) ? (parameters[0] as Unit) : null;
		if (this.hero != null && base.IsVisible)
		{
			this.skillTreePanel.Show(new object[] { this.temporaryUnit, this.hero, this });
		}
	}

	protected override IEnumerator OnHide(bool instant = false)
	{
		this.skillTreePanel.Hide(false);
		this.hero = null;
		yield return base.OnHide(instant);
	}

	protected override void OnUnload()
	{
		this.skillTreePanel.Unload();
		UnityEngine.Object.Destroy(this.skillTreePanel);
		base.OnUnload();
	}
}
