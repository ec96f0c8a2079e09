/*
 * Lets the player inspect or edit a unit's equipment on a throwaway copy instead of the real unit
 * or design. OnLoad builds four child panels and cross-links dragging between the forge and
 * equipment panels; OnLoadGame reserves a GUID for the copies; Bind hangs a temporary garrison
 * under the empire. OnShow turns its first parameter, a body definition, a design or a unit, into
 * EditableUnitDesign plus temporaryUnit inside that garrison, then shows the children bound to
 * them. Item changes rewrite slot names on EditableUnitDesign and reapply equipment; reset
 * rebuilds the copy, and hide or unload dispose it.
 */
using Cyrotor;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Simulation;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class UnitInspectionModalPanel : GuiPlayerControllerModalPanel
{
	public AgeTransform UnitEquipmentFrame;

	public AgeTransform ApplyButton;

	public AgeTransform ResetButton;

	public AgeTransform AutoButton;

	public AgeTransform DockingPanel;

	public Transform EquipmentResourcesPanelPrefab;

	public Transform ForgePanelPrefab;

	public Transform UnitEquipmentPanelPrefab;

	public Transform UnitStatsPanelPrefab;

	protected EquipmentResourcesPanel equipmentResourcesPanel;

	protected ForgePanel forgePanel;

	protected UnitEquipmentPanel unitEquipmentPanel;

	protected UnitStatsPanel unitStatsPanel;

	/// <summary>
	/// Parent of the temporary unit, created once in Bind with three tags and children-only
	/// modifier forwarding; it is attached to the empire while bound and disposed only in OnUnload.
	/// </summary>
	protected SimulationObjectWrapper temporaryGarrison;

	protected Unit temporaryUnit;

	/// <summary>
	/// Set in OnShow from an optional second parameter equal to "readonly"; it disables the forge
	/// panel and is passed on to the equipment panel.
	/// </summary>
	protected bool readOnly;

	/// <summary>
	/// Generated in OnLoadGame for each loaded game and given to every temporary unit made in
	/// CreateProxies.
	/// </summary>
	private GameEntityGUID temporaryGuid;

	private DepartmentOfDefense departmentOfDefense;

	/// <summary>
	/// These three fields hold parameter 0 cast to each type, so only the matching one is non-null;
	/// CreateProxies and OnResetCB read them, and OnHide clears them.
	/// </summary>
	private UnitBodyDefinition unitBodyDefinition;

	private UnitDesign unitDesignPatern;

	private Unit unit;

	private IDatabase<ItemDefinition> itemDefinitionDatabase;

	public bool CreateMode
	{
		get;
		set;
	}

	public UnitDesign EditableUnitDesign
	{
		get;
		private set;
	}

	/// <summary>
	/// Cleared on reset and set after each applied item change; OnShow does not reset it.
	/// </summary>
	public bool DesignAltered
	{
		get;
		set;
	}

	public override void Bind(Empire empire)
	{
		base.Bind(empire);
		// The defense agency comes from the player controller's empire, not from the argument;
		// OnShow hides the panel while it is still null.
		this.departmentOfDefense = base.PlayerController.Empire.GetAgency<DepartmentOfDefense>();
		// The garrison outlives Unbind and is reused on later binds; only its attachment to the
		// empire changes.
		if (this.temporaryGarrison == null)
		{
			this.temporaryGarrison = new SimulationObjectWrapper(base.GetType().Name + ".Garrison");
			this.temporaryGarrison.SimulationObject.Tags.AddTag("ClassArmy");
			this.temporaryGarrison.SimulationObject.Tags.AddTag("ClassCity");
			this.temporaryGarrison.SimulationObject.Tags.AddTag("Garrison");
			this.temporaryGarrison.SimulationObject.ModifierForward = Cyrotor.Path.ModifierForwardType.ChildrenOnly;
		}
		base.Empire.AddChild(this.temporaryGarrison);
	}

	public override void Unbind()
	{
		this.departmentOfDefense = null;
		if (base.Empire != null && this.temporaryGarrison != null)
		{
			base.Empire.RemoveChild(this.temporaryGarrison);
		}
		base.Unbind();
	}

	public override void RefreshContent()
	{
		base.RefreshContent();
		this.equipmentResourcesPanel.RefreshContent();
		this.forgePanel.RefreshContent();
		// The equipment panel is refreshed only while visible.
		if (this.unitEquipmentPanel.IsVisible)
		{
			this.unitEquipmentPanel.RefreshContent();
		}
		this.unitStatsPanel.RefreshContent();
	}

	/// <summary>
	/// Checks whether an item fits when dropped into the design slot named mainSlotName. The item
	/// needs an entry whose SlotType is mainSlotType, the first design slot with that name must
	/// have that same type, and each slot type after index 0 in the entry's SlotTypes must exist
	/// somewhere in the design. For example, an entry with SlotTypes [A, B] passes only if the
	/// named slot is of type A and some slot of type B exists, whether empty or not.
	/// </summary>
	public static bool ValidateItemAtSlot(UnitDesign unitDesign, ItemDefinition item, StaticString mainSlotName, StaticString mainSlotType)
	{
		StaticString[] slotTypes = null;
		string slotItemName = item.Name + DepartmentOfDefense.ItemSeparators[0];
		for (int i = 0; i < item.Slots.Length; i++)
		{
			if (item.Slots[i].SlotType == mainSlotType)
			{
				slotTypes = item.Slots[i].SlotTypes;
				slotItemName += i;
				break;
			}
		}
		if (slotTypes == null)
		{
			return false;
		}
		bool found = false;
		for (int j = 0; j < unitDesign.UnitEquipmentSet.Slots.Length; j++)
		{
			if (unitDesign.UnitEquipmentSet.Slots[j].Name == mainSlotName)
			{
				if (unitDesign.UnitEquipmentSet.Slots[j].SlotType == mainSlotType)
				{
					found = true;
				}
				break;
			}
		}
		// Fails when no slot has that name or its type differs.
		if (!found)
		{
			return false;
		}
		if (slotTypes.Length > 1)
		{
			for (int k = 1; k < slotTypes.Length; k++)
			{
				found = false;
				for (int l = 0; l < unitDesign.UnitEquipmentSet.Slots.Length; l++)
				{
					if (unitDesign.UnitEquipmentSet.Slots[l].SlotType == slotTypes[k])
					{
						found = true;
						break;
					}
				}
				if (!found)
				{
					return false;
				}
			}
		}
		return true;
	}

	protected virtual void BeforeItemChanged(ItemDefinition newItem, int itemSlot)
	{
	}

	protected void OnConfirmCancelRequest(object sender, MessagePanelResultEventArgs e)
	{
		// The panel hides only when the answer is Yes.
		if (e.Result == MessagePanelResult.Yes)
		{
			base.Hide(false);
		}
	}

	protected override IEnumerator OnHide(bool instant = false)
	{
		// Children are unbound before hiding; the proxies and their sources are dropped so the
		// next OnShow builds from its own parameters.
		this.unitEquipmentPanel.Unbind();
		this.equipmentResourcesPanel.Unbind();
		this.forgePanel.Unbind();

		this.equipmentResourcesPanel.Hide(false);
		this.forgePanel.Hide(false);
		this.unitEquipmentPanel.Hide(false);
		this.unitStatsPanel.Hide(false);
		this.DestroyProxies();
		this.unitBodyDefinition = null;
		this.unitDesignPatern = null;
		this.unit = null;
		yield return base.OnHide(instant);
		yield break;
	}

	protected override IEnumerator OnLoad()
	{
		yield return base.OnLoad();
		this.equipmentResourcesPanel = GuiPanel.Instanciate<EquipmentResourcesPanel>(this.DockingPanel, this.EquipmentResourcesPanelPrefab, "3EquipmentResourcesPanel");
		this.forgePanel = GuiPanel.Instanciate<ForgePanel>(this.DockingPanel, this.ForgePanelPrefab, "4ForgePanel");
		this.unitEquipmentPanel = GuiPanel.Instanciate<UnitEquipmentPanel>(this.UnitEquipmentFrame, this.UnitEquipmentPanelPrefab, "UnitEquipmentPanel");
		this.unitStatsPanel = GuiPanel.Instanciate<UnitStatsPanel>(this.DockingPanel, this.UnitStatsPanelPrefab, "6UnitStatsPanel");
		this.equipmentResourcesPanel.Load();
		this.forgePanel.Load();
		this.unitStatsPanel.Load();
		this.unitEquipmentPanel.ViewPortLayer = "UnitViewportModal";
		this.unitEquipmentPanel.Load();
		// Each panel's drag receiver is the other one, so items can be dragged from the forge to
		// the equipment panel and back.
		this.forgePanel.DragReceiver = this.unitEquipmentPanel.gameObject;
		this.unitEquipmentPanel.DragReceiver = this.forgePanel.gameObject;
		this.unitEquipmentPanel.ItemChange += this.UnitEquipmentPanel_ItemChange;
		this.itemDefinitionDatabase = Databases.GetDatabase<ItemDefinition>(false);
		yield break;
	}

	protected override IEnumerator OnLoadGame()
	{
		yield return base.OnLoadGame();
		IGameService gameService = Services.GetService<IGameService>();
		IGameEntityRepositoryService gameEntityRepositoryService = gameService.Game.Services.GetService<IGameEntityRepositoryService>();
		// A fresh GUID for each loaded game; OnUnloadGame disposes the copies that used it.
		this.temporaryGuid = gameEntityRepositoryService.GenerateGUID();
		yield break;
	}

	protected override IEnumerator OnShow(params object[] parameters)
	{
		yield return base.OnShow(parameters);
		// Without a player controller or a prior Bind nothing can be built, so the panel hides
		// itself.
		if (base.PlayerController == null || this.departmentOfDefense == null)
		{
			base.Hide(false);
		}
		else
		{
			// Parameter 0 is cast to all three source types; CreateProxies gives a body definition
			// priority, then a design, then a unit.
			this.unitBodyDefinition = (parameters[0] as UnitBodyDefinition);
			this.unitDesignPatern = (parameters[0] as UnitDesign);
			this.unit = (parameters[0] as Unit);
			this.readOnly = false;
			if (parameters.Length > 1)
			{
				string option = parameters[1] as string;
				if (option != null && option == "readonly")
				{
					this.readOnly = true;
				}
			}
			// Proxies must exist before the children are bound, since each is handed
			// EditableUnitDesign or temporaryUnit.
			this.CreateProxies();
			this.equipmentResourcesPanel.Bind(base.Empire);
			this.equipmentResourcesPanel.Show(new object[0]);
			this.forgePanel.Bind(base.Empire);
			this.forgePanel.Show(new object[]
			{
				this.EditableUnitDesign
			});
			this.forgePanel.AgeTransform.Enable = (!this.readOnly);
			this.unitEquipmentPanel.Bind(this.EditableUnitDesign, this.temporaryUnit);
			this.unitEquipmentPanel.Show(new object[]
			{
				(!this.readOnly) ? string.Empty : "readonly"
			});
			this.unitStatsPanel.Show(new object[]
			{
				this.EditableUnitDesign,
				this.temporaryUnit,
				base.PlayerController.Empire
			});
			yield break;
		}
		yield break;
	}

	protected override void OnUnload()
	{
		// The temporary unit leaves the garrison before the garrison is disposed, and the event is
		// detached before the equipment panel is unloaded and destroyed.
		this.DestroyProxies();
		if (this.temporaryGarrison != null)
		{
			this.temporaryGarrison.Dispose();
			this.temporaryGarrison = null;
		}
		this.unitEquipmentPanel.ItemChange -= this.UnitEquipmentPanel_ItemChange;
		this.equipmentResourcesPanel.Unload();
		this.forgePanel.Unload();
		this.unitEquipmentPanel.Unload();
		this.unitStatsPanel.Unload();
		UnityEngine.Object.Destroy(this.equipmentResourcesPanel);
		UnityEngine.Object.Destroy(this.forgePanel);
		UnityEngine.Object.Destroy(this.unitStatsPanel);
		UnityEngine.Object.Destroy(this.unitEquipmentPanel);
		base.OnUnload();
	}

	protected override void OnUnloadGame(IGame game)
	{
		// The temporary unit belongs to the ending game, so it is disposed with it.
		this.DestroyProxies();
		base.OnUnloadGame(game);
	}

	/// <summary>
	/// Throws away all edits by rebuilding the copy from the source fields OnShow stored. The
	/// equipment panel is rebound to the new objects; the forge and resource panels keep their
	/// empire binding and are only reshown or refreshed.
	/// </summary>
	protected virtual void OnResetCB(GameObject obj)
	{
		this.unitEquipmentPanel.Unbind();
		this.forgePanel.Hide(false);
		this.unitEquipmentPanel.Hide(false);
		this.unitStatsPanel.Hide(false);
		this.DestroyProxies();
		this.CreateProxies();
		this.forgePanel.Show(new object[]
		{
			this.EditableUnitDesign
		});
		this.forgePanel.AgeTransform.Enable = (!this.readOnly);
		this.unitEquipmentPanel.Bind(this.EditableUnitDesign, this.temporaryUnit);
		this.unitEquipmentPanel.Show(new object[]
		{
			(!this.readOnly) ? string.Empty : "readonly"
		});
		this.unitStatsPanel.Show(new object[]
		{
			this.EditableUnitDesign,
			this.temporaryUnit,
			base.PlayerController.Empire
		});
		this.DesignAltered = false;
		this.RefreshContent();
	}

	/// <summary>
	/// A body definition yields a new empty design referencing it, a design is cloned so the
	/// original is not edited, and a unit is cloned by the defense agency, whose clone supplies the
	/// design.
	/// </summary>
	private void CreateProxies()
	{
		if (this.unitBodyDefinition != null || this.unitDesignPatern != null)
		{
			if (this.unitBodyDefinition != null)
			{
				this.EditableUnitDesign = new UnitDesign("EditableUnitDesign");
				this.EditableUnitDesign.UnitBodyDefinitionReference = new Cyrotor.Unity.Xml.XmlNamedReference(this.unitBodyDefinition.Name);
			}
			else
			{
				this.EditableUnitDesign = (this.unitDesignPatern.Clone() as UnitDesign);
			}
			this.temporaryUnit = this.departmentOfDefense.CreateTemporaryUnit(this.temporaryGuid, this.EditableUnitDesign);
		}
		else if (this.unit != null)
		{
			this.temporaryUnit = this.departmentOfDefense.GenerateClone(this.unit, this.temporaryGuid);
			this.EditableUnitDesign = this.temporaryUnit.UnitDesign;
		}
		// Links the design to the unit, then places the unit in the garrison and refreshes it.
		this.EditableUnitDesign.Context = this.temporaryUnit;
		this.temporaryGarrison.AddChild(this.temporaryUnit);
		this.temporaryUnit.Refresh(true);
		// Design-based copies have their equipment removed, accessory slots forced onto the design
		// and equipment applied again; cloned units keep theirs as cloned.
		if (this.unitBodyDefinition != null || this.unitDesignPatern != null)
		{
			this.departmentOfDefense.RemoveEquipmentSet(this.temporaryUnit);
			DepartmentOfDefense.ForceUnitEquipmentAccessoriesSlots(this.EditableUnitDesign);
			DepartmentOfDefense.ApplyEquipmentSet(this.temporaryUnit);
		}
	}

	/// <summary>
	/// Skips fields that are already null, so hide, reset, unload and game unload can each call it.
	/// The unit is taken out of the garrison before disposal, and the design's Context is cleared.
	/// </summary>
	private void DestroyProxies()
	{
		if (this.temporaryUnit != null)
		{
			if (this.temporaryGarrison != null)
			{
				this.temporaryGarrison.RemoveChild(this.temporaryUnit);
			}
			this.temporaryUnit.Dispose();
			this.temporaryUnit = null;
		}
		if (this.EditableUnitDesign != null)
		{
			this.EditableUnitDesign.Context = null;
			this.EditableUnitDesign = null;
		}
	}

	private void OnCloseCB(GameObject obj)
	{
		this.HandleCancelRequest();
	}

	/// <summary>
	/// Returns the slot types listed by the item's entry for mainSlotType, or an empty array when
	/// the item has no such entry.
	/// </summary>
	private StaticString[] GetItemSlots(ItemDefinition item, StaticString mainSlotType)
	{
		for (int i = 0; i < item.Slots.Length; i++)
		{
			if (item.Slots[i].SlotType == mainSlotType)
			{
				return item.Slots[i].SlotTypes;
			}
		}
		return new StaticString[0];
	}

	/// <summary>
	/// Applies a drop or removal from the equipment panel to EditableUnitDesign. An empty ItemName
	/// clears every slot holding the same name as the given slot, so all slots of a multi-slot item
	/// are freed together. Otherwise the item goes into the named slot and one slot per extra slot
	/// type, and every slot holding an item it displaced is emptied.
	/// </summary>
	private void UnitEquipmentPanel_ItemChange(object sender, ItemChangeEventArgs e)
	{
		// Health is kept as a fraction of maximum: 30 of 60 is half, so it becomes 40 if the new
		// maximum is 80; a zero maximum gives zero health.
		float healthRatio = 0f;
		float maximumHealth = this.temporaryUnit.GetPropertyValue(SimulationProperties.MaximumHealth);
		if (maximumHealth > 0f)
		{
			healthRatio = this.temporaryUnit.GetPropertyValue(SimulationProperties.Health) / maximumHealth;
		}
		if (StaticString.IsNullOrEmpty(e.ItemName))
		{
			for (int i = 0; i < this.EditableUnitDesign.UnitEquipmentSet.Slots.Length; i++)
			{
				if (this.EditableUnitDesign.UnitEquipmentSet.Slots[i].Name == e.SlotName)
				{
					string itemName = this.EditableUnitDesign.UnitEquipmentSet.Slots[i].ItemName;
					if (!string.IsNullOrEmpty(itemName))
					{
						this.departmentOfDefense.RemoveEquipmentSet(this.temporaryUnit);
						for (int j = 0; j < this.EditableUnitDesign.UnitEquipmentSet.Slots.Length; j++)
						{
							if (this.EditableUnitDesign.UnitEquipmentSet.Slots[j].ItemName == itemName)
							{
								this.EditableUnitDesign.UnitEquipmentSet.Slots[j].ItemName = StaticString.Empty;
							}
						}
					}
					break;
				}
			}
		}
		else
		{
			// Unknown items and items that fail ValidateItemAtSlot leave the design untouched.
			if (!this.itemDefinitionDatabase.ContainsKey(e.ItemName))
			{
				return;
			}
			ItemDefinition itemDefinition = this.itemDefinitionDatabase.GetValue(e.ItemName);
			if (!UnitInspectionModalPanel.ValidateItemAtSlot(this.EditableUnitDesign, itemDefinition, e.SlotName, e.SlotType))
			{
				return;
			}
			StaticString[] slotTypes = this.GetItemSlots(itemDefinition, e.SlotType);
			// The slot entry is item name, first separator, then the target slot's index: placing
			// the item in slot index 2 appends 2, and the same name marks its extra slots.
			string newItemName = itemDefinition.Name + DepartmentOfDefense.ItemSeparators[0];
			List<StaticString> displacedItemNames = new List<StaticString>();
			bool found = false;
			for (int k = 0; k < this.EditableUnitDesign.UnitEquipmentSet.Slots.Length; k++)
			{
				if (this.EditableUnitDesign.UnitEquipmentSet.Slots[k].Name == e.SlotName)
				{
					newItemName += k;
					found = true;
					if (!StaticString.IsNullOrEmpty(this.EditableUnitDesign.UnitEquipmentSet.Slots[k].ItemName))
					{
						// Dropping the item already in this slot changes nothing.
						if (newItemName == this.EditableUnitDesign.UnitEquipmentSet.Slots[k].ItemName)
						{
							return;
						}
						displacedItemNames.Add(this.EditableUnitDesign.UnitEquipmentSet.Slots[k].ItemName);
					}
					this.departmentOfDefense.RemoveEquipmentSet(this.temporaryUnit);
					this.EditableUnitDesign.UnitEquipmentSet.Slots[k].ItemName = newItemName;
					break;
				}
			}
			if (slotTypes.Length > 1)
			{
				// For each extra type, the first empty slot of that type is used, or else the last
				// slot of that type, whose occupant becomes displaced.
				int slotIndex = -1;
				for (int l = 1; l < slotTypes.Length; l++)
				{
					found = false;
					for (int m = 0; m < this.EditableUnitDesign.UnitEquipmentSet.Slots.Length; m++)
					{
						if (this.EditableUnitDesign.UnitEquipmentSet.Slots[m].SlotType == slotTypes[l])
						{
							found = true;
							slotIndex = m;
							if (StaticString.IsNullOrEmpty(this.EditableUnitDesign.UnitEquipmentSet.Slots[m].ItemName))
							{
								break;
							}
						}
					}
					if (found)
					{
						if (!StaticString.IsNullOrEmpty(this.EditableUnitDesign.UnitEquipmentSet.Slots[slotIndex].ItemName))
						{
							displacedItemNames.Add(this.EditableUnitDesign.UnitEquipmentSet.Slots[slotIndex].ItemName);
						}
						this.EditableUnitDesign.UnitEquipmentSet.Slots[slotIndex].ItemName = newItemName;
					}
				}
			}
			// Clears every slot still holding a displaced item, including that item's other slots.
			for (int n = 0; n < this.EditableUnitDesign.UnitEquipmentSet.Slots.Length; n++)
			{
				if (displacedItemNames.Contains(this.EditableUnitDesign.UnitEquipmentSet.Slots[n].ItemName))
				{
					this.EditableUnitDesign.UnitEquipmentSet.Slots[n].ItemName = StaticString.Empty;
				}
			}
		}
		// Rebuilds the default set from the edited one, reapplies equipment, restores health,
		// resets design caches and refreshes again before the child panels redraw.
		this.departmentOfDefense.GenerateUnitEquipmentDefault(this.EditableUnitDesign.DefaultUnitEquipmentSet, this.EditableUnitDesign.UnitEquipmentSet);
		DepartmentOfDefense.ApplyEquipmentSet(this.temporaryUnit);
		this.temporaryUnit.Refresh(true);
		this.temporaryUnit.SetPropertyBaseValue(SimulationProperties.Health, healthRatio * this.temporaryUnit.GetPropertyValue(SimulationProperties.MaximumHealth));
		this.temporaryUnit.UnitDesign.ResetCaches();
		this.temporaryUnit.Refresh(false);
		this.DesignAltered = true;
		this.RefreshContent();
	}
}
