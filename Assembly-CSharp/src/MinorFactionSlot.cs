/*
 * Drives one minor-faction slot card, which shows either an active group for an assimilated
 * faction or an empty group. SetupFactionSlot fills the name, the portrait, the unit body unlocked
 * by the faction's affinity, and a scrollable effect list built by the simulation parser through
 * GuiEffectMapper. Both setup methods wire the visible button to the client's
 * OnSelectMinorFactionSlotCB, with the slot index as text. Awake initializes the mapper first, and
 * Cleanup, also run on destroy, unhooks the buttons and hides the effects.
 */
using System;
using System.Collections.Generic;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Gui.SimulationEffect;
using Cyrotor.Unity.Localization;
using UnityEngine;

public class MinorFactionSlot : MonoBehaviour
{
	public AgePrimitiveImage FactionPortrait;
	public AgePrimitiveLabel FactionName;
	public AgePrimitiveImage UnlockPortrait;
	public AgePrimitiveLabel UnlockName;
	public AgePrimitiveLabel UnlockClass;
	public AgeControlButton ActiveSlotGroup;
	public AgeControlButton EmptySlotGroup;
	public AgeControlScrollView EffectsScrollview;
	public AgeTransform EffectsTransform;
	public GuiEffectMapper GuiEffectMapper;

	/// <summary>
	/// Reused buffer that the parser fills for the current faction; it is cleared on every setup
	/// and cleanup, so effects never pile up across factions.
	/// </summary>
	private List<EffectDescription> effectDescriptions = new List<EffectDescription>();

	/// <summary>
	/// Null while the slot is empty, otherwise the faction passed to SetupFactionSlot.
	/// </summary>
	public Faction AssimilatedFaction
	{
		get;
		private set;
	}

	public void Cleanup()
	{
		if (this.EmptySlotGroup != null)
		{
			this.EmptySlotGroup.OnActivateObject = null;
		}

		if (this.ActiveSlotGroup != null)
		{
			this.ActiveSlotGroup.OnActivateObject = null;
		}

		this.effectDescriptions.Clear();
		this.GuiEffectMapper.UnloadEffects();
	}

	public void SetupFactionSlot(Faction faction, int slot, GameObject client, Empire empire)
	{
		this.AssimilatedFaction = faction;

		IGuiService guiService = Services.GetService<IGuiService>();
		IGuiPanelHelper guiPanelHelper = guiService.GuiPanelHelper;
		IDatabase<UnitBodyDefinition> database = Databases.GetDatabase<UnitBodyDefinition>(false);
		UnitBodyDefinition[] unitBodyDefinitions = database.GetValues();

		// Only one of the two button groups is visible at a time, and either may be unassigned,
		// hence the null checks.
		if (this.ActiveSlotGroup != null)
		{
			this.ActiveSlotGroup.AgeTransform.Visible = true;
		}

		if (this.EmptySlotGroup != null)
		{
			this.EmptySlotGroup.AgeTransform.Visible = false;
		}

		GuiElement guiElement;
		if (guiPanelHelper.TryGetGuiElement(faction.Name, out guiElement))
		{
			this.FactionName.Text = guiElement.Title;

			Texture2D icon;
			if (guiPanelHelper.TryGetTextureFromIcon(guiElement, GuiPanel.IconSize.Large, out icon))
			{
				this.FactionPortrait.Image = icon;
			}
			else
			{
				this.FactionPortrait.Image = null;
			}

			UnitBodyDefinition unitBodyDefinition = null;
			if (unitBodyDefinitions != null)
			{
				// Picks the first body definition whose affinity name equals the faction's
				// affinity name; definitions without an affinity are skipped.
				unitBodyDefinition = Array.Find(unitBodyDefinitions, (UnitBodyDefinition definition) => definition.Affinity != null && definition.Affinity.Name == faction.Affinity.Name);
			}

			if (unitBodyDefinition != null && guiPanelHelper.TryGetGuiElement(unitBodyDefinition.Name, out guiElement))
			{
				this.UnlockName.Text = guiElement.Title;

				if (guiPanelHelper.TryGetTextureFromIcon(guiElement, GuiPanel.IconSize.Large, out icon))
				{
					this.UnlockPortrait.Image = icon;
				}
				else
				{
					this.UnlockPortrait.Image = null;
				}

				if (guiPanelHelper.TryGetGuiElement(unitBodyDefinition.SubCategory, out guiElement))
				{
					this.UnlockClass.Text = guiElement.Title;
				}

				// The tooltip is keyed by the body name and carries the whole definition as client
				// data.
				var tooltip = this.UnlockPortrait.AgeTransform.AgeTooltip;
				if (tooltip != null)
				{
					tooltip.Class = unitBodyDefinition.TooltipClass;
					tooltip.Content = unitBodyDefinition.Name;
					tooltip.ClientData = unitBodyDefinition;
				}
			}
			else
			{
				// With no matching body or GUI element, a dash is shown and the class and portrait
				// are cleared.
				this.UnlockName.Text = "-";
				this.UnlockClass.Text = string.Empty;
				this.UnlockPortrait.Image = null;
			}
		}
		else
		{
			this.FactionName.Text = faction.Name;
			this.FactionPortrait.Image = null;
		}

		this.effectDescriptions.Clear();
		// Only factions implementing IDescriptorEffectProvider get effects; for others, the
		// effects left from a previous faction are hidden.
		if (faction is IDescriptorEffectProvider)
		{
			guiService.GuiSimulationParser.ParseSimulationDescriptor(faction as IDescriptorEffectProvider, this.effectDescriptions, null);
			this.GuiEffectMapper.LoadEffects(this.effectDescriptions);
			// The container height is the laid-out list height plus its top margin, so 120 plus 8
			// gives 128; the view is then scrolled back to the top.
			this.EffectsTransform.Height = this.GuiEffectMapper.EffectsList.Height + this.GuiEffectMapper.EffectsList.PixelMarginTop;
			this.EffectsScrollview.ResetUp();
		}
		else
		{
			this.GuiEffectMapper.UnloadEffects();
		}

		if (this.ActiveSlotGroup != null)
		{
			this.ActiveSlotGroup.OnActivateMethod = "OnSelectMinorFactionSlotCB";
			this.ActiveSlotGroup.OnActivateObject = client;
			// The slot index travels as text, so slot 3 is sent as "3".
			this.ActiveSlotGroup.OnActivateData = slot.ToString();
		}
	}

	public void SetupEmptySlot(int slot, GameObject client)
	{
		this.AssimilatedFaction = null;

		if (this.ActiveSlotGroup != null)
		{
			this.ActiveSlotGroup.AgeTransform.Visible = false;
		}

		if (this.EmptySlotGroup != null)
		{
			this.EmptySlotGroup.AgeTransform.Visible = true;
			this.EmptySlotGroup.OnActivateMethod = "OnSelectMinorFactionSlotCB";
			this.EmptySlotGroup.OnActivateObject = client;
			this.EmptySlotGroup.OnActivateData = slot.ToString();
		}
	}

	/// <summary>
	/// Runs before any setup call, so the mapper has its service and row delegate before
	/// LoadEffects uses them.
	/// </summary>
	protected virtual void Awake()
	{
		IGuiService guiService = Services.GetService<IGuiService>();
		this.GuiEffectMapper.Initialize(guiService);
	}

	protected virtual void OnDestroy()
	{
		this.Cleanup();
	}
}
