/*
 * Shows a hero's card and the description text of its profile. OnShow binds the card to the Unit
 * in its first parameter, or hides the panel when there is none; OnHide unbinds the card and
 * clears Hero.
 */
using System.Collections;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;
using UnityEngine;

public class HeroInfoPanel : GuiPanel
{
	public HeroCard HeroCard;

	public AgeControlScrollView HeroDescriptionScrollView;

	public AgePrimitiveLabel HeroDescriptionLabel;

	public Unit Hero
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

	public override void RefreshContent()
	{
		base.RefreshContent();
		this.HeroCard.RefreshContent();
		UnitProfile unitProfile = this.Hero.UnitDesign as UnitProfile;
		// Designs that are not profiles have no description, so the label is emptied and
		// collapsed.
		if (unitProfile == null)
		{
			this.HeroDescriptionLabel.AgeTransform.Height = 0f;
			this.HeroDescriptionLabel.Text = string.Empty;
			return;
		}
		GuiElement guiElement;
		// If no element is found, the label keeps the text set for the previous hero.
		if (base.GuiService.GuiPanelHelper.TryGetGuiElement(unitProfile.ProfileGuiElementName, out guiElement))
		{
			this.HeroDescriptionLabel.AgeTransform.Height = 0f;
			this.HeroDescriptionLabel.Text = guiElement.Description;
			// Scrolls back to the top for the new text.
			this.HeroDescriptionScrollView.ResetUp();
		}
	}

	protected override IEnumerator OnHide(bool instant)
	{
		this.HeroCard.Unbind();
		this.Hero = null;
		yield return base.OnHide(instant);
		yield break;
	}

	protected override IEnumerator OnShow(params object[] parameters)
	{
		yield return base.OnShow(parameters);
		this.Hero = (parameters[0] as Unit);
		if (this.Hero == null)
		{
			base.Hide(false);
		}
		else
		{
			this.HeroCard.Bind(this.Hero, null);
			this.RefreshContent();
		}
		yield break;
	}
}
