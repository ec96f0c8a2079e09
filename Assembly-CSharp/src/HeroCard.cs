/*
 * Shows one hero: Bind stores the hero and points the inspection button at OnInspectHeroCB on this
 * GameObject, RefreshContent must follow to fill portrait and name, and the button opens the hero
 * inspection panel for the hero's unit.
 */
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using UnityEngine;

/// <summary>
/// Card of a hero: its portrait and name, and a button that opens the hero's inspection.
/// </summary>
public class HeroCard : MonoBehaviour
{
	public AgePrimitiveImage HeroPortrait;

	public AgePrimitiveLabel HeroName;

	public AgeControlButton HeroInspectionButton;

	public GuiHero GuiHero { get; private set; }

	public AgeTransform AgeTransform
	{
		get
		{
			return base.GetComponent<AgeTransform>();
		}
	}

	/// <summary>
	/// Each call wraps the unit in a new GuiHero.
	/// </summary>
	public void Bind(Unit hero, GameObject client)
	{
		this.Bind(new GuiHero(hero), client);
	}

	public void Bind(GuiHero guiHero, GameObject client)
	{
		this.GuiHero = guiHero;
		if (this.HeroInspectionButton != null)
		{
			this.HeroInspectionButton.OnActivateObject = base.gameObject;
			this.HeroInspectionButton.OnActivateMethod = "OnInspectHeroCB";
		}
	}

	public void RefreshContent()
	{
		if (this.GuiHero == null)
		{
			return;
		}
		if (this.HeroPortrait != null)
		{
			this.HeroPortrait.Image = this.GuiHero.GetPortraitTexture(GuiPanel.IconSize.Large);
		}
		if (this.HeroName != null)
		{
			this.HeroName.Text = this.GuiHero.Title;
		}
	}

	public void Unbind()
	{
		// Only the portrait is cleared; the name label keeps its old text until the next bind and
		// refresh.
		this.GuiHero = null;
		if (this.HeroPortrait != null)
		{
			this.HeroPortrait.Image = null;
		}
	}

	private void OnInspectHeroCB(GameObject obj)
	{
		if (this.GuiHero != null && this.GuiHero.Unit != null)
		{
			// The unit goes first in the parameters, where the inspection panel reads its hero.
			Services.GetService<IGuiService>().Show(typeof(HeroInspectionModalPanel), new object[] { this.GuiHero.Unit });
		}
	}
}
