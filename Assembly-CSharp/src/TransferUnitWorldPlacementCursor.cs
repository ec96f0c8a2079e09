/*
 * Lets the player move a chosen set of units out of an army or city onto one of the six
 * neighbouring tiles. Activation reads the source garrison, an optional transfer action and the
 * unit array, then builds a map from neighbouring tiles to friendly cities or armies. It places
 * one destination marker on each neighbour that can take the units and a directional arrow at the
 * source. Highlight changes point the arrow at the hovered marker. A left click posts either a
 * transfer into the garrison on that tile or a new-army order for an empty tile, then leaves the
 * cursor.
 */
using System;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.View;
using Cyrotor.Unity.Simulation.Advanced;
using UnityEngine;
public class TransferUnitWorldPlacementCursor : WorldCursor, IWorldPlacementCursorWithCaption
{
    /// <summary>
    /// Also used by the constructor to build the layer mask, so the layer name and this value must
    /// match.
    /// </summary>
    public static StaticString LayerName = "TransferUnitWorldPlacementCursor";
    [Cyrotor.Unity.Framework.Ancillary]
    protected IGameEntityRepositoryService GameEntityRepositoryService { get; private set; }
    [Cyrotor.Unity.Framework.Ancillary]
    protected IPathfindingService PathfindingService { get; private set; }
    [Cyrotor.Unity.Framework.Ancillary]
    protected IWorldEntityMappingService WorldEntityMappingService { get; private set; }
    [Cyrotor.Unity.Framework.Ancillary]
    protected IWorldPositionningService WorldPositionningService { get; private set; }
    /// <summary>
    /// Built on every activation from the source and its units and shared by all passability
    /// checks; cleared on deactivation.
    /// </summary>
    private PathfindingContext pathfindingContext;
    /// <summary>
    /// Lowest movement value among the transferred units; zero makes IsTransferable reject every
    /// tile.
    /// </summary>
    private float minimalMovementPoints;
    /// <summary>
    /// The three allow flags are set per activation from the transfer action and filter which
    /// target kinds IsTransferable accepts.
    /// </summary>
    private bool allowCity;
    private bool allowArmy;
    private bool allowTerrain;
    #region WorldPlacementCursor stuff
    /// <summary>
    /// One marker slot per neighbour; slot i always belongs to orientation i around the source
    /// tile.
    /// </summary>
    protected GameObject[] gameObjects = new GameObject[6];
    private GameObject Cursor { get; set; }
    /// <summary>
    /// Adjacent tiles that hold a friendly city district or army, at most one garrison per tile; a
    /// neighbour missing from this map is treated as plain terrain that needs a new army.
    /// </summary>
    protected Dictionary<WorldPosition, IGarrison> garrisonByWorldPosition = new Dictionary<WorldPosition, IGarrison>();
    private CursorTarget HighlightedCursorTarget { get; set; }
    /// <summary>
    /// Total unit slots the moved units occupy, compared against a target garrison's free room.
    /// </summary>
    private int NewUnitSlotCount { get; set; }
    private IGarrison Source { get; set; }
    private WorldPosition SourcePosition { get; set; }
    private GameEntityGUID[] TransferedUnitGuids { get; set; }
    #endregion
    #region IWorldPlacementCursorWithCaption
    string IWorldPlacementCursorWithCaption.CaptionText
    {
        get
        {
            return "%TransferUnitCursorCaption";
        }
    }
    #endregion
	
    public TransferUnitWorldPlacementCursor()
        : base()
    {
        this.IsStatic = true;
        this.IsAbleToBackOnLeftClick = false;
        this.AllowSelection = false;
        // Keeps only the single layer named LayerName in the cursor's mask.
        this.LayerMask = 1 << UnityEngine.LayerMask.NameToLayer(LayerName);
    }
    #region WorldPlacementCursor Stuff
    /// <summary>
    /// Game-level services are fetched here, while WorldEntityMappingService comes from
    /// WorldViewTechniqueChange.
    /// </summary>
    protected override void GameChange(IGame game)
    {
        base.GameChange(game);

        if (game != null)
        {
            this.WorldPositionningService = GameService.Game.Services.GetService<IWorldPositionningService>();
            this.GameEntityRepositoryService = GameService.Game.Services.GetService<IGameEntityRepositoryService>();
            this.PathfindingService = GameService.Game.Services.GetService<IPathfindingService>();
        }
        else
        {
            this.WorldEntityMappingService = null;
            this.GameEntityRepositoryService = null;
        }
    }
    protected override void OnCursorActivate(bool activate, params object[] parameters)
    {
        base.OnCursorActivate(activate);

        if (activate)
        {
            this.OnCursorActivate(parameters);
        }
        else
        {
            this.OnCursorDeactivate();
        }
    }
    /// <summary>
    /// Expects exactly three parameters: the source garrison, which must also have a world
    /// position, an optional ArmyAction_TransferUnits, and a Unit array; any other shape backs out
    /// at once.
    /// </summary>
    protected virtual void OnCursorActivate(params object[] parameters)
    {
        if (parameters.Length != 3)
        {
            this.Back();
            return;
        }
        if (!(parameters[0] is IGarrison))
        {
            this.Back();
            return;
        }
        this.Source = parameters[0] as IGarrison;
        if (!(this.Source is IWorldPositionable))
        {
            this.Back();
            return;
        }
        this.SourcePosition = (this.Source as IWorldPositionable).WorldPosition;
        var armyAction_TransferUnits = parameters[1] as ArmyAction_TransferUnits;
        // Without an action every target kind is allowed; the City setting permits only cities,
        // the Army setting permits armies and terrain but no cities.
        this.allowCity = true;
        this.allowArmy = true;
        this.allowTerrain = true;
        if (armyAction_TransferUnits != null)
        {
            this.allowArmy = (armyAction_TransferUnits.AllowedTransferTarget != ArmyAction_TransferUnits.AllowedTransferTargetType.City);
            this.allowTerrain = (armyAction_TransferUnits.AllowedTransferTarget != ArmyAction_TransferUnits.AllowedTransferTargetType.City);
            this.allowCity = (armyAction_TransferUnits.AllowedTransferTarget != ArmyAction_TransferUnits.AllowedTransferTargetType.Army);
        }
        if (!(parameters[2] is Unit[]))
        {
            this.Back();
            return;
        }
        var units = parameters[2] as Unit[];

        this.TransferedUnitGuids = new GameEntityGUID[units.Length];
        this.NewUnitSlotCount = 0;
        // Starting at MaxValue lets the first unit's value replace it; with units of 4 and 2
        // movement the result is 2, and an empty array leaves MaxValue.
        this.minimalMovementPoints = float.MaxValue;
        for (int i = 0; i < units.Length; i++)
        {
            this.TransferedUnitGuids[i] = units[i].GUID;
            this.NewUnitSlotCount += (int)units[i].GetPropertyValue(SimulationProperties.UnitSlotCount);
            var unitMovePoints = units[i].GetPropertyValue(SimulationProperties.Movement);
            if (unitMovePoints < minimalMovementPoints)
            {
                this.minimalMovementPoints = unitMovePoints;
            }
        }
        this.pathfindingContext = new PathfindingContext(this.Source.GUID, this.Source.Empire, units, 0, 0);
		

        // The garrison map must be filled before GenerateTargets, because IsTransferable reads it
        // to tell garrison targets from free terrain.
        this.UpdateGarrisonByWorldPosition();
        this.GenerateTargets();

        // The arrow is instantiated once and reused across activations; if instantiation fails no
        // arrow is shown, but targets still work.
        if (this.Cursor == null)
        {
            GameObject cursor = this.WorldEntityMappingService.Instantiate(null, "TransferUnitsPlacementCursor", null);
            if (cursor != null)
            {
                this.Cursor = cursor;
            }
        }
        // Parents the arrow to the source tile's patch, then places it on the source's 3D position
        // and hides it until a marker is highlighted.
        if (this.Cursor != null)
        {
            WorldPatch worldPatch = this.GlobalPositionningService.GetWorldPatch(this.SourcePosition);
            this.Cursor.transform.parent = worldPatch.RootedTransform;
            this.Cursor.transform.localPosition = Vector3.zero;
            this.Cursor.transform.localRotation = Quaternion.identity;
            Vector3 position = this.GlobalPositionningService.Get3DPosition(this.SourcePosition);
            this.Cursor.transform.position = position;
            this.Cursor.SetActive(false);
        }
    }
    /// <summary>
    /// Only the left button acts; a click with no highlighted marker just backs out, and any click
    /// on a marker ends the cursor after posting.
    /// </summary>
    protected override void OnCursorClick(MouseButton mouseButton, Cyrotor.Unity.View.CursorTarget[] cursorTargets)
    {
        base.OnCursorClick(mouseButton, cursorTargets);
		
        switch (mouseButton)
        {
            case MouseButton.Left:
                if (HighlightedCursorTarget != null)
                {
                    IPlayerControllerRepositoryService playerControllerRepositoryService = GameService.Game.Services.GetService<IPlayerControllerRepositoryService>();
                    if (playerControllerRepositoryService != null)
                    {
                        // Converts the marker's world position back to a tile so the garrison map
                        // decides between joining a garrison and creating a new army there.
                        WorldPosition toPos = this.GlobalPositionningService.GetWorldPosition(HighlightedCursorTarget.transform.position);
                        if (garrisonByWorldPosition.ContainsKey(toPos))
                        {
                            IGarrison garrison = (IGarrison)garrisonByWorldPosition[toPos];
                            OrderTransferUnits order = new OrderTransferUnits(Source.Empire.Index, Source.GUID, garrison.GUID, TransferedUnitGuids);
                            playerControllerRepositoryService.ActivePlayerController.PostOrder(order);
                        }
                        else
                        {
                            OrderTransferGarrisonToNewArmy order = new OrderTransferGarrisonToNewArmy(Source.Empire.Index, Source.GUID, TransferedUnitGuids, toPos, StaticString.Empty, false);
                            playerControllerRepositoryService.ActivePlayerController.PostOrder(order);
                        }
                    }
                    this.Back();
                }
                else
                {
                    this.Back();
                }
                break;
        }
    }

    /// <summary>
    /// Slots keep references to destroyed objects, which Unity compares as equal to null, so
    /// GenerateTransferTarget recreates them later.
    /// </summary>
    protected virtual void DestroyHighlights()
    {
        for (int i = 0; i < gameObjects.Length; i++)
        {
            UnityEngine.Object.Destroy(gameObjects[i]);
        }
        garrisonByWorldPosition.Clear();
    }
    /// <summary>
    /// Resetting minimalMovementPoints to zero makes any IsTransferable call made before the next
    /// activation return false.
    /// </summary>
    protected virtual void OnCursorDeactivate()
    {
        this.DestroyHighlights();
        this.pathfindingContext = null;
        if (this.Cursor != null)
        {
            this.Cursor.SetActive(false);
        }
        this.minimalMovementPoints = 0f;
    }
    /// <summary>
    /// The arrow is hidden first and reappears only if some target is highlighted; only the first
    /// highlighted target counts.
    /// </summary>
    protected override void OnHighlightChanged(Cyrotor.Unity.View.CursorTarget[] cursorTargets, List<Cyrotor.Unity.View.CursorTarget> highlightedCursorTarget)
    {
        base.OnHighlightChanged(cursorTargets, highlightedCursorTarget);
        if (this.Cursor != null)
        {
            this.Cursor.SetActive(false);
        }
        this.HighlightedCursorTarget = null;
        for (int i = 0; i < cursorTargets.Length; i++)
        {
            if (cursorTargets[i].Highlighted)
            {
                if (this.Cursor != null)
                {
                    this.Cursor.SetActive(true);
                    // Aims the arrow from the source tile toward the hovered marker by setting its
                    // forward vector to the normalized difference.
                    Vector3 forward = cursorTargets[i].transform.position - this.Cursor.transform.position;
                    forward.Normalize();
                    this.Cursor.transform.forward = forward;
                }
                this.HighlightedCursorTarget = cursorTargets[i] as CursorTarget;
                break;
            }
        }
    }
    protected override void WorldViewTechniqueChange(WorldViewTechnique technique)
    {
        base.WorldViewTechniqueChange(technique);
        if (technique != null)
        {
            this.WorldEntityMappingService = technique.GetService<IWorldEntityMappingService>();
        }
        else
        {
            this.WorldEntityMappingService = null;
        }
    }
    #endregion
	
    /// <summary>
    /// Rebuilds the six markers by destroying them and running GenerateTargets again.
    /// </summary>
    protected virtual void ResetHightlights()
    {
        DestroyHighlights();
        this.UpdateGarrisonByWorldPosition();
        GenerateTargets();
    }
	
    /// <summary>
    /// A neighbour qualifies only when it is exactly one tile away, passable, and reachable from
    /// the source for the units' pathfinding context.
    /// </summary>
    protected bool IsTransferable(WorldPosition worldPosition)
    {
        if (this.minimalMovementPoints == 0f)
        {
            return false;
        }
        bool result = false;
        if (this.WorldPositionningService.GetDistance(this.SourcePosition, worldPosition) == 1 && this.PathfindingService.IsTilePassable(worldPosition, this.pathfindingContext, PathfindingFlags.None) && this.PathfindingService.IsTransitionPassable(this.SourcePosition, worldPosition, this.pathfindingContext, PathfindingFlags.None, null))
        {
            if (garrisonByWorldPosition.ContainsKey(worldPosition))
            {
                IGarrison garrison = garrisonByWorldPosition[worldPosition];
                // Capacity check: moving 2 slots into a garrison using 5 of 8 gives 7, which fits;
                // a garrison using 7 of 8 would be rejected.
                result = this.NewUnitSlotCount + garrison.CurrentUnitSlot <= garrison.MaximumUnitSlot;
                // Kind filters are applied after the capacity check and override it.
                if (!this.allowArmy && garrison is Army)
                {
                    result = false;
                }
                else if (!this.allowCity && garrison is City)
                {
                    result = false;
                }
            }
            else if (this.TransferedUnitGuids.Length < this.Source.StandardUnits.Count)
            {
                result = (this.allowTerrain && this.PathfindingService.IsTileStopable(worldPosition, this.pathfindingContext, PathfindingFlags.None, null));
            }
        }
        return result;
    }
    /// <summary>
    /// Rebuilds the garrison map from the source empire's cities and the armies around the source
    /// tile.
    /// </summary>
    private void UpdateGarrisonByWorldPosition()
    {
        garrisonByWorldPosition.Clear();
		
        Empire empire = this.Source.Empire;
        DepartmentOfTheInterior agency = empire.GetAgency<DepartmentOfTheInterior>();
        for (int i = 0; i < agency.Cities.Count; i++)
        {
            // Each city keeps at most one entry; once a tile is recorded for it, only Village
            // districts are still examined, and a later matching one replaces the earlier entry.
            WorldPosition cityWorldPosition = WorldPosition.Invalid;
            for (int j = 0; j < agency.Cities[i].Districts.Count; j++)
            {
                if (cityWorldPosition.IsValid && agency.Cities[i].Districts[j].Type != DistrictType.Village)
                {
                    continue;
                }
                WorldPosition worldPosition = agency.Cities[i].Districts[j].WorldPosition;
                // Exploitation districts never count; any other district counts only if it is
                // adjacent to the source and reachable from it.
                if (agency.Cities[i].Districts[j].Type != DistrictType.Exploitation && (this.WorldPositionningService.GetDistance(this.SourcePosition, worldPosition) == 1 && this.PathfindingService.IsTilePassable(worldPosition, this.pathfindingContext, PathfindingFlags.None) && this.PathfindingService.IsTransitionPassable(this.SourcePosition, worldPosition, this.pathfindingContext, PathfindingFlags.None, null)))
                {
                    if (cityWorldPosition.IsValid)
                    {
                        garrisonByWorldPosition.Remove(cityWorldPosition);
                    }
                    garrisonByWorldPosition.Add(worldPosition, agency.Cities[i]);
                    cityWorldPosition = worldPosition;
                }
            }
        }
        // The six orientations 0 to 5 cover every neighbour of the source tile.
        for (int i = 0; i < 6; i++)
        {
            WorldPosition neighbourPosition = this.WorldPositionningService.GetNeighbourTile(this.SourcePosition, (WorldOrientation)i, 1);
            Army army = this.WorldPositionningService.GetArmyAtPosition(neighbourPosition);
            if (army != null && army.Empire == this.Source.Empire)
            {
                // When a friendly army shares a tile with a recorded city, the army takes the
                // entry only when cities are not allowed as targets.
                if (garrisonByWorldPosition.ContainsKey(neighbourPosition))
                {
                    if (!this.allowCity)
                    {
                        garrisonByWorldPosition[neighbourPosition] = army;
                    }
                }
                else
                {
                    garrisonByWorldPosition.Add(neighbourPosition, army);
                }
            }
        }
    }
    /// <summary>
    /// Shows a marker on each valid neighbour and hides the existing marker of each invalid one,
    /// keeping slot index equal to orientation.
    /// </summary>
    private void GenerateTargets()
    {
        for (int i = 0; i < 6; i++)
        {
            WorldPosition worldPosition = this.WorldPositionningService.GetNeighbourTile(this.SourcePosition, (WorldOrientation)i, 1);
            if (this.IsTransferable(worldPosition))
            {
                this.GenerateTransferTarget(i, worldPosition);
            }
            else if (this.gameObjects[i] != null)
            {
                this.gameObjects[i].SetActive(false);
            }
        }
    }
    /// <summary>
    /// Creates the marker for this slot on first use; if instantiation fails the slot stays empty
    /// and no marker appears for that tile.
    /// </summary>
    private void GenerateTransferTarget(int index, WorldPosition worldPosition)
    {
        if (gameObjects[index] == null)
        {
            GameObject cursor = this.WorldEntityMappingService.Instantiate(null, "TransferUnitsPlacementCursor.Destination", null);
            if (cursor == null)
            {
                return;
            }
            gameObjects[index] = cursor;
        }
        WorldPatch worldPatch = this.GlobalPositionningService.GetWorldPatch(worldPosition);
        Vector3 vector = this.GlobalPositionningService.Get3DPosition(worldPosition);
        // The marker is parented to the tile's patch first, then moved to the tile's exact 3D
        // position and shown.
        gameObjects[index].transform.parent = worldPatch.RootedTransform;
        gameObjects[index].transform.localPosition = Vector3.zero;
        gameObjects[index].transform.localRotation = Quaternion.identity;
        gameObjects[index].transform.position = vector;
        gameObjects[index].SetActive(true);
    }
}
