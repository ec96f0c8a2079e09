/*
 * Floating map label for one army that shows faction colour, faction logo, standard unit count and
 * an encounter marker. Bind attaches the label to an army, subscribes to its unit collection and
 * sets up the tooltip. RefreshContent then fills in the visuals, and changes to the unit
 * collection trigger a scale pulse. Unbind and OnDestroy detach the handler, so a pooled or
 * destroyed label does not keep reacting to an army it no longer shows.
 */
using System.ComponentModel;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;
using UnityEngine;

public class ArmyLabel : MonoBehaviour
{
	public AgeTransform AgeTransform;

	public AgePrimitiveImage FactionBackground;

	public AgePrimitiveLabel UnitsNumber;

	public AgePrimitiveImage FactionSymbol;

	public AgeControlButton SelectionButton;

	public AgeTransform StatusGroup;

	public AgePrimitiveImage EncounterIcon;

	private IGuiPanelHelper panelHelper;

	private IPlayerControllerRepositoryService playerControllerRepository;

	public Army Army { get; private set; }

	public float Height
	{
		get
		{
			return this.AgeTransform.Height;
		}
	}

	public float Width
	{
		get
		{
			return this.AgeTransform.Width;
		}
	}

	public void Bind(Army army, IGuiPanelHelper helper, IGuiService guiService)
	{
		// Rebinding the same army does nothing. A new army resets running modifiers and drops the
		// old subscription before the new one is attached.
		if (this.Army != army)
		{
			this.AgeTransform.ResetAllModifiers(true, false);
			this.Unbind();
			this.Army = army;
			this.Army.StandardUnitCollectionChange += this.Army_StandardUnitCollectionChange;
			this.panelHelper = helper;
			IGameService service = Services.GetService<IGameService>();
			this.playerControllerRepository = service.Game.Services.GetService<IPlayerControllerRepositoryService>();
			this.AgeTransform.AgeTooltip.Class = "Army";
			GameWorldScreen guiPanel = guiService.GetGuiPanel<GameWorldScreen>();
			if (guiPanel != null)
			{
				this.AgeTransform.AgeTooltip.Anchor = guiPanel.GetTooltipAnchor();
				this.AgeTransform.AgeTooltip.AnchorMode = guiPanel.GetTooltipAnchorMode();
			}
		}
	}

	public void Unbind()
	{
		if (this.playerControllerRepository != null)
		{
			this.playerControllerRepository = null;
		}
		if (this.Army != null)
		{
			this.Army.StandardUnitCollectionChange -= this.Army_StandardUnitCollectionChange;
			this.Army = null;
		}
		// ClientData is cleared so the tooltip no longer refers to the army that was just
		// released.
		this.AgeTransform.AgeTooltip.ClientData = null;
	}

	public void RefreshContent()
	{
		// A label with no army, or with an army whose GUID is no longer valid, keeps its previous
		// visuals.
		if (this.Army == null || !this.Army.GUID.IsValid)
		{
			return;
		}
		this.AgeTransform.AgeTooltip.Content = this.Army.LocalizedName;
		this.AgeTransform.AgeTooltip.ClientData = this.Army;
		this.SelectionButton.AgeTransform.Enable = true;
		if (this.Army.Empire != null)
		{
			this.FactionBackground.TintColor = this.Army.Empire.Color;
			this.FactionSymbol.TintColor = this.Army.Empire.Color;
			this.UnitsNumber.Text = this.Army.StandardUnits.Count.ToString();
			// Major empires get a large logo looked up by their faction affinity name, and the
			// image is kept unchanged if that lookup fails. Every other empire uses a shared
			// minor-faction logo.
			if (this.Army.Empire is MajorEmpire)
			{
				GuiElement guiElement;
				Texture2D image;
				if (this.panelHelper.TryGetGuiElement(this.Army.Empire.Faction.Affinity.Name, out guiElement) && this.panelHelper.TryGetTextureFromIcon(guiElement, GuiPanel.IconSize.LogoLarge, out image))
				{
					this.FactionSymbol.Image = image;
				}
			}
			else
			{
				this.FactionSymbol.Image = AgeManager.Instance.FindDynamicTexture("MinorFactionLogoSmall", false);
			}
			this.StatusGroup.Visible = this.Army.IsInEncounter;
		}
	}

	private void Army_StandardUnitCollectionChange(object sender, CollectionChangeEventArgs e)
	{
		AgeModifierScale modifierScale = this.AgeTransform.GetComponent<AgeModifierScale>();
		// Adding units animates the label to 1.4 times its size. Any other change animates it to
		// 0.7 times. Both go through the label's AgeModifierScale component, which must be
		// present.
		if (e.Action == CollectionChangeAction.Add)
		{
			modifierScale.EndScale = 1.4f;
		}
		else
		{
			modifierScale.EndScale = 0.7f;
		}
		this.AgeTransform.StartAllModifiers(true, false);
	}

	private void OnDestroy()
	{
		this.Unbind();
	}

	/// <summary>
	/// Selects the bound army and centres the view on it, if a view service exists.
	/// </summary>
	private void OnSelectArmyCB()
	{
		IViewService service = Services.GetService<IViewService>();
		if (service != null)
		{
			service.SelectAndCenter(this.Army, true);
		}
	}
}
