/*
 * A droppable reward that names a unit profile: allocating it posts an order for a hero of that
 * profile, and showing its tooltip builds a preview unit. ComputeDroppableTooltipContent records
 * the empire, builds the preview through GenerateTemporaryHero when there is none, and passes it
 * to the tooltip data. DestroyTemporaryHero detaches and disposes the preview. Preview units left
 * by collected instances are queued by the finalizer in a shared static list, and the next
 * DestroyTemporaryHero call on any instance releases them.
 */
using System;
using System.Collections.Generic;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Simulation;
using StaticString = Cyrotor.StaticString;
using GuiService = Cyrotor.Unity.Gui.GuiService;

public class DroppableReferenceHero : DroppableReference<UnitProfile>, IDroppableWithRewardAllocation
{
	/// <summary>
	/// Profile cached from a lookup by Name; it stays null until UnitDesign is read after an empire
	/// has been set.
	/// </summary>
	private UnitProfile unitDesign;

	/// <summary>
	/// Preview unit for the tooltip; it is added as a child of Empire, so it is removed from that
	/// empire before it is disposed.
	/// </summary>
	private Unit temporaryUnit;

	/// <summary>
	/// Preview units of instances collected without DestroyTemporaryHero, with their empires. The
	/// finalizer only queues them; DestroyTemporaryHero releases them on the game thread.
	/// </summary>
	private static readonly List<KeyValuePair<Empire, Unit>> abandonedTemporaryUnits = new List<KeyValuePair<Empire, Unit>>();

	public DroppableReferenceHero()
	{
		TooltipClass = "Unit";
		unitDesign = null;
	}

	void IDroppableWithRewardAllocation.AllocateRewardTo(Empire empire, params object[] parameters)
	{
		if (empire == null)
		{
			throw new ArgumentNullException("empire");
		}
		// The hero is not created here: the order goes through the empire's client controller, and
		// UnitProfileName carries this droppable's Name.
		var order = new OrderGenerateHero(empire.Index) { UnitProfileName = Name };
		empire.PlayerControllers.Client.PostOrder(order);
	}

	/// <summary>
	/// Finalizer backstop for a preview unit that DestroyTemporaryHero never released; it runs on
	/// the finalizer thread, so it leaves the unit to the next DestroyTemporaryHero on the game thread.
	/// </summary>
	~DroppableReferenceHero()
	{
		if (temporaryUnit != null)
		{
			lock (abandonedTemporaryUnits)
			{
				abandonedTemporaryUnits.Add(new KeyValuePair<Empire, Unit>(Empire, temporaryUnit));
			}
			temporaryUnit = null;
		}
	}

	public UnitProfile UnitDesign
	{
		get
		{
			// The lookup needs Empire, which ComputeDroppableTooltipContent sets; before that the
			// getter returns null, and while the field is null every read repeats the lookup.
			if (unitDesign == null && Empire != null)
			{
				var unitDatabase = Databases.GetDatabase<UnitProfile>(false);
				if (unitDatabase != null)
				{
					unitDatabase.TryGetValue(Name, out unitDesign);
				}
			}
			return unitDesign;
		}
	}

	private Empire Empire { get; set; }

	public override void ComputeDroppableTooltipContent(AgeTooltip tooltip, Empire empire)
	{
		Empire = empire;
		// The preview is built once and reused by later tooltip calls until DestroyTemporaryHero
		// clears it.
		if (temporaryUnit == null)
		{
			GenerateTemporaryHero();
		}
		tooltip.Class = TooltipClass;
		tooltip.Content = Name;
		tooltip.ClientData = new ConstructibleTooltipData(empire, temporaryUnit, UnitDesign);
	}

	public void DestroyTemporaryHero()
	{
		// Queued units from collected instances are released first, each from the empire recorded
		// with it, under the same lock the finalizer takes.
		lock (abandonedTemporaryUnits)
		{
			foreach (KeyValuePair<Empire, Unit> abandoned in abandonedTemporaryUnits)
			{
				abandoned.Key.RemoveChild(abandoned.Value);
				abandoned.Value.Dispose();
			}
			abandonedTemporaryUnits.Clear();
		}
		if (temporaryUnit != null)
		{
			Empire.RemoveChild(temporaryUnit);
			temporaryUnit.Dispose();
			temporaryUnit = null;
		}
	}

	public override string ToString()
	{
		return string.Format("Droppable Hero (Unit Profile Name: '{0}')", Name);
	}

	private void GenerateTemporaryHero()
	{
		IGameService gameService = Services.GetService<IGameService>();

		var gameEntityRepositoryService = gameService.Game.Services.GetService<IGameEntityRepositoryService>();
		// The preview gets a fresh GUID from the game's entity repository and is created by the
		// empire's DepartmentOfDefense from UnitDesign.
		GameEntityGUID gameEntityGUID = gameEntityRepositoryService.GenerateGUID();

		var departmentOfDefense = Empire.GetAgency<DepartmentOfDefense>();
		temporaryUnit = departmentOfDefense.CreateTemporaryUnit(gameEntityGUID, UnitDesign);

		IHeroManagementService heroManagementService = gameService.Game.Services.GetService<IHeroManagementService>();
		if (heroManagementService != null)
		{
			heroManagementService.AssignNewUserDefinedName(temporaryUnit);
		}
		// The profile's Context is pointed at the preview and its modifiers forward in every
		// direction; Refresh runs only after AddChild has attached the unit to the empire.
		UnitDesign.Context = temporaryUnit;
		temporaryUnit.SimulationObject.ModifierForward = Cyrotor.Path.ModifierForwardType.All;

		Empire.AddChild(temporaryUnit);
		temporaryUnit.Refresh(true);
	}
}
