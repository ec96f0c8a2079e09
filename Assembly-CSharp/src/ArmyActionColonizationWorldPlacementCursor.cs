/*
 * Runs a map cursor that lets the player pick a tile where an army should found a settlement. It
 * previews the route there and the settlement footprint, then posts a colonization order when the
 * choice is confirmed. Activation reads the Army and ArmyAction from its parameters, builds a
 * preview path and creates hidden marker objects on first use: one city-center marker and six
 * neighbour markers. Each highlight change checks the colonization rules, rebuilds the path,
 * places and tints the markers, and hands the resource renderer the nearby tiles that pass Accept.
 * A qualifying left click runs ValidatePath, which posts either a go-to-and-colonize order or a
 * colonize order, and then backs out. Services arrive through GameChange and
 * WorldViewTechniqueChange, and the activation path calls them, so both must have run first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Simulation.Advanced;
using Cyrotor.Unity.Session;
using Cyrotor.Unity.View;

public class ArmyActionColonizationWorldPlacementCursor : WorldCursor, IWorldPlacementCursorWithCaption
{
    /// <summary>
    /// Area last handed to the resource renderer, kept so the next highlight change can remove it
    /// before adding a new one.
    /// </summary>
    private WorldArea worldArea;

    /// <summary>
    /// Colonization agency of the army's empire, fetched on activation and cleared by
    /// GameChange(null); while it is null every highlighted tile is treated as invalid.
    /// </summary>
    private DepartmentOfTheInterior departmentOfTheInterior;

    private bool endTurnPanelShowFidsStatus;

    /// <summary>
    /// Turns off back-on-left-click and selection; OnCursorClick decides for itself when to call
    /// Back after a left click.
    /// </summary>
    public ArmyActionColonizationWorldPlacementCursor()
    {
        this.IsAbleToBackOnLeftClick = false;
        base.AllowSelection = false;
    }

    /// <summary>
    /// The caption is a constant, the same for every army and action.
    /// </summary>
    string IWorldPlacementCursorWithCaption.CaptionText
    {
        get
        {
            return "%ArmyColonizationCursorCaption";
        }
    }

    /// <summary>
    /// Event handlers are attached to and detached from this instance, so replacing it while the
    /// cursor is active without unsubscribing would leave the old army's handlers hooked.
    /// </summary>
    public Army Army { get; set; }

    /// <summary>
    /// Passed to CanColonizeRegion for the rule check, and its Name is copied into every posted
    /// order.
    /// </summary>
    public ArmyAction ArmyAction { get; set; }

    /// <summary>
    /// This and the other ancillary services are null while no game or view technique is set;
    /// GameChange fills the game-level ones and WorldViewTechniqueChange fills the view-level ones.
    /// </summary>
    [Ancillary]
    protected IGameEntityRepositoryService GameEntityRepositoryService { get; private set; }

    [Ancillary]
    protected IPathfindingService PathfindingService { get; private set; }

    [Ancillary]
    protected IPathRendererService PathRendererService { get; private set; }

    [Ancillary]
    protected IPlayerControllerRepositoryService PlayerControllerRepositoryService { get; private set; }

    [Ancillary]
    protected IResourceRendererService ResourceRendererService { get; private set; }

    [Ancillary]
    protected IWorldPositionningService WorldPositionningService { get; private set; }

    [Ancillary]
    protected IWorldEntityMappingService WorldEntityMappingService { get; private set; }

    /// <summary>
    /// Created once and reused across activations; it is hidden and detached on deactivation and
    /// destroyed only by GameChange(null).
    /// </summary>
    private GameObject DistrictTypeCityCenterCursor { get; set; }

    /// <summary>
    /// Six markers, one for each neighbour direction: index j is cast to WorldOrientation when the
    /// neighbour tile is looked up.
    /// </summary>
    private GameObject[] DistrictTypeExploitationCursors { get; set; }

    /// <summary>
    /// Tile the preview path was last built toward; ValidatePath resets it to Invalid.
    /// </summary>
    private WorldPosition LastHighlightedWorldPosition { get; set; }

    /// <summary>
    /// Preview path from the army to the highlighted tile. It is created on activation and emptied
    /// by InvalidPath, and its Destination is compared with the highlight on click.
    /// </summary>
    private WorldPath TemporaryWorldPath { get; set; }

    /// <summary>
    /// The army's own current path, mirrored from Army.WorldPathChange so it can be rendered beside
    /// the preview.
    /// </summary>
    private WorldPath WorldPath { get; set; }

    /// <summary>
    /// A non-null game only refreshes the service references. A null game tears everything down:
    /// markers are destroyed, paths dropped, army handlers removed and Army cleared.
    /// </summary>
    protected override void GameChange(IGame game)
    {
        base.GameChange(game);
        if (game != null)
        {
            this.WorldPositionningService = game.Services.GetService<IWorldPositionningService>();
            this.PathfindingService = game.Services.GetService<IPathfindingService>();
            this.GameEntityRepositoryService = game.Services.GetService<IGameEntityRepositoryService>();
            this.PlayerControllerRepositoryService = game.Services.GetService<IPlayerControllerRepositoryService>();
        }
        else
        {
            this.WorldPositionningService = null;
            this.PathfindingService = null;
            this.GameEntityRepositoryService = null;
            this.PlayerControllerRepositoryService = null;

            this.departmentOfTheInterior = null;

            // Destroyed rather than hidden because the game is gone; activation rebuilds the
            // markers because it finds these references null.
            if (this.DistrictTypeCityCenterCursor != null)
            {
                UnityEngine.Object.Destroy(this.DistrictTypeCityCenterCursor);
                this.DistrictTypeCityCenterCursor = null;
            }

            if (this.DistrictTypeExploitationCursors != null)
            {
                // Each slot is checked on its own because a clone may have come back null when the
                // markers were created.
                for (int i = 0; i < this.DistrictTypeExploitationCursors.Length; i++)
                {
                    if (this.DistrictTypeExploitationCursors[i] != null)
                    {
                        UnityEngine.Object.Destroy(this.DistrictTypeExploitationCursors[i]);
                        this.DistrictTypeExploitationCursors[i] = null;
                    }
                }

                this.DistrictTypeExploitationCursors = null;
            }

            this.TemporaryWorldPath = null;
            this.WorldPath = null;
            // Handlers must be removed through this reference before Army is cleared, or they
            // could no longer be detached.
            if (this.Army != null)
            {
                this.Army.WorldPathChange -= this.Army_WorldPathChange;
                this.Army.WorldPositionChange -= this.Army_WorldPositionChange;
            }
            this.Army = null;
        }
    }

    /// <summary>
    /// Activation validates the inputs, prepares the preview path and handlers, and builds markers
    /// if needed. Deactivation hides and detaches the markers, removes the rendered paths and
    /// unhooks every handler.
    /// </summary>
    protected override void OnCursorActivate(bool activate, params object[] parameters)
    {
        base.OnCursorActivate(activate, parameters);
        if (activate)
        {
            // Cleared first so an army from an earlier activation is never reused when the new
            // parameters hold none.
            this.Army = null;
            if (parameters != null)
            {
                // The army must match the type exactly, so a subclass of Army in the parameters is
                // not picked. The action uses an is test, so subclasses of ArmyAction do match.
                this.Army = (parameters.FirstOrDefault((object iterator) => iterator != null && iterator.GetType() == typeof(Army)) as Army);
                this.ArmyAction = (parameters.FirstOrDefault((object iterator) => iterator is ArmyAction) as ArmyAction);
            }

            // Without an army or an action there is nothing to colonize with, so the cursor leaves
            // at once.
            if (this.Army == null)
            {
                base.Back();
                return;
            }

            if (this.ArmyAction == null)
            {
                base.Back();
                return;
            }

            this.departmentOfTheInterior = this.Army.Empire.GetAgency<DepartmentOfTheInterior>();
            // Must exist before GeneratePath, which builds into it and whose failure branches
            // clear it.
            this.TemporaryWorldPath = new WorldPath();
            // Draws an initial route toward whatever tile is highlighted when the cursor opens.
            this.GeneratePath();
            // These subscriptions are undone on deactivation only while Army is still set;
            // GameChange(null) unsubscribes before it clears Army.
            this.Army.WorldPathChange += this.Army_WorldPathChange;
            this.Army.WorldPositionChange += this.Army_WorldPositionChange;
            if (this.ResourceRendererService != null)
            {
                this.ResourceRendererService.Clear();
                // The highlight handler is hooked only when a resource renderer exists, and it is
                // always unhooked on deactivation.
                WorldCursor.HighlightedWorldPositionChange += this.WorldCursor_HighlightedWorldPositionChange;
            }

            // Marker creation runs only when at least one marker set is missing, so later
            // activations reuse the existing objects.
            if (this.DistrictTypeCityCenterCursor == null || this.DistrictTypeExploitationCursors == null)
            {
                // The context variables (cursor class name and affinity) are what the mapping
                // service uses to choose a marker prefab.
                InterpreterContext interpreterContext = new InterpreterContext(this.Army.Empire);
                interpreterContext.Register("PlacementCursorClass", base.GetType().ToString());
                string affinityMappingKey = "AffinityMapping";
                string affinityMappingName = (string)this.Army.Empire.Faction.AffinityMapping.Name;
                // Strips a leading key from the name: for example "AffinityMappingABC" is
                // registered as "ABC", while a name without that prefix is registered unchanged.
                if (affinityMappingName.StartsWith(affinityMappingKey))
                {
                    affinityMappingName = affinityMappingName.Substring(affinityMappingKey.Length);
                }
                interpreterContext.Register(affinityMappingKey, affinityMappingName);
                if (this.DistrictTypeCityCenterCursor == null)
                {
                    // The mapping service returns a template object. It is cloned and the clone
                    // hidden, then the template is destroyed so only the hidden clone remains.
                    GameObject cityCenterTemplate = this.WorldEntityMappingService.Instantiate(null, "PlacementCursor", interpreterContext);
                    if (cityCenterTemplate != null)
                    {
                        this.DistrictTypeCityCenterCursor = (UnityEngine.Object.Instantiate(cityCenterTemplate) as GameObject);
                        if (this.DistrictTypeCityCenterCursor != null)
                        {
                            this.DistrictTypeCityCenterCursor.SetActive(false);
                        }
                        UnityEngine.Object.Destroy(cityCenterTemplate);
                    }
                }

                if (this.DistrictTypeExploitationCursors == null)
                {
                    // The exploitation lookup runs after the city-center lookup, with the suffixed
                    // class name registered, so the two lookups can resolve to different prefabs.
                    interpreterContext.Register("PlacementCursorClass", base.GetType().ToString() + "_Exploitation");
                    GameObject original = this.WorldEntityMappingService.Instantiate(null, "PlacementCursor", interpreterContext);
                    if (original != null)
                    {
                        // One clone for each of the six neighbour directions, all made from the
                        // same template, which is then destroyed.
                        this.DistrictTypeExploitationCursors = new GameObject[6];
                        for (int i = 0; i < 6; i++)
                        {
                            this.DistrictTypeExploitationCursors[i] = (UnityEngine.Object.Instantiate(original) as GameObject);
                            if (this.DistrictTypeExploitationCursors[i] != null)
                            {
                                this.DistrictTypeExploitationCursors[i].SetActive(false);
                            }
                        }
                        UnityEngine.Object.Destroy(original);
                    }
                }
            }
        }
        else
        {
            WorldCursor.HighlightedWorldPositionChange -= this.WorldCursor_HighlightedWorldPositionChange;
            if (this.ResourceRendererService != null)
            {
                this.ResourceRendererService.Clear();
            }

            if (this.DistrictTypeCityCenterCursor != null)
            {
                // Markers are unparented from the world patch they were attached to, so while
                // hidden they no longer follow that patch.
                this.DistrictTypeCityCenterCursor.transform.parent = null;
                this.DistrictTypeCityCenterCursor.SetActive(false);
            }

            if (this.DistrictTypeExploitationCursors != null)
            {
                for (int i = 0; i < 6; i++)
                {
                    if (this.DistrictTypeExploitationCursors[i] != null)
                    {
                        this.DistrictTypeExploitationCursors[i].transform.parent = null;
                        this.DistrictTypeExploitationCursors[i].SetActive(false);
                    }
                }
            }

            // Rendered paths are removed only when a path renderer exists; activation creates a
            // fresh preview path in any case.
            if (this.PathRendererService != null)
            {
                if (this.TemporaryWorldPath != null)
                {
                    this.PathRendererService.RemovePath(this.TemporaryWorldPath);
                    this.TemporaryWorldPath = null;
                }
                if (this.WorldPath != null)
                {
                    this.PathRendererService.RemovePath(this.WorldPath);
                    this.WorldPath = null;
                }
            }

            // Matches the subscriptions made on activation; this is skipped if Army was never set.
            if (this.Army != null)
            {
                this.Army.WorldPathChange -= this.Army_WorldPathChange;
                this.Army.WorldPositionChange -= this.Army_WorldPositionChange;
            }
        }
    }

    /// <summary>
    /// A left click confirms only when there is no preview path, when the highlighted tile is the
    /// army's own tile, or when it equals the preview path's destination. Back runs after
    /// ValidatePath whether or not an order was posted.
    /// </summary>
    protected override void OnCursorClick(MouseButton mouseButton, Cyrotor.Unity.View.CursorTarget[] cursorTargets)
    {
        base.OnCursorClick(mouseButton, cursorTargets);
        if (mouseButton == MouseButton.Left)
        {
            if (this.TemporaryWorldPath == null || this.Army.WorldPosition == WorldCursor.HighlightedWorldPosition || this.TemporaryWorldPath.Destination == WorldCursor.HighlightedWorldPosition)
            {
                this.ValidatePath();
                base.Back();
            }
        }
    }

    /// <summary>
    /// View-level services come from the rendering technique. The resource renderer must be set
    /// before activation, or the highlight handler is never hooked.
    /// </summary>
    protected override void WorldViewTechniqueChange(WorldViewTechnique technique)
    {
        base.WorldViewTechniqueChange(technique);
        if (technique != null)
        {
            this.ResourceRendererService = technique.Services.GetService<IResourceRendererService>();
            this.WorldEntityMappingService = technique.GetService<IWorldEntityMappingService>();
            this.PathRendererService = technique.GetService<IPathRendererService>();
        }
        else
        {
            this.ResourceRendererService = null;
            this.WorldEntityMappingService = null;
            this.PathRendererService = null;
        }
    }

    /// <summary>
    /// The previous area is removed first. Then the rule checks run in order, and any failure calls
    /// InvalidPath(true), which removes the preview route and hides every marker.
    /// </summary>
    protected void WorldCursor_HighlightedWorldPositionChange(object sender, HighlightedWorldPositionChangeEventArgs e)
    {
        if (this.worldArea != null)
        {
            this.ResourceRendererService.Remove(this.worldArea);
        }
        if (!e.WorldPosition.IsValid)
        {
            this.InvalidPath(true);
            return;
        }

        if (this.departmentOfTheInterior == null)
        {
            this.InvalidPath(true);
            return;
        }

        // Tiles whose region the empire may not colonize with this action are rejected before any
        // marker or path work.
        if (!departmentOfTheInterior.CanColonizeRegion(e.WorldPosition, this.ArmyAction, true))
        {
            this.InvalidPath(true);
            return;
        }
        bool centerAccepted = false;
        bool centerIsConstructible = false;
        bool centerHasBeenExplored = false;
        centerAccepted = this.AcceptDistrictTypeCenter(e.WorldPosition, out centerIsConstructible, out centerHasBeenExplored);
        // An unexplored center is rejected even if it is constructible; constructibility affects
        // only the tint and whether neighbours show.
        centerAccepted &= centerHasBeenExplored;

        if (centerAccepted)
        {
            // The center tile itself is always shown by the resource renderer once accepted.
            this.ResourceRendererService.Add(e.WorldPosition);
        }
        else
        {
            this.InvalidPath(true);
            return;
        }
        // The route is rebuilt only after the checks pass, so rejected tiles never show a path.
        this.GeneratePath();
        if (this.DistrictTypeCityCenterCursor != null)
        {
            // The marker is parented to the tile's world patch, so a tile without a patch is
            // treated as invalid.
            WorldPatch worldPatch = base.GlobalPositionningService.GetWorldPatch(WorldCursor.HighlightedWorldPosition);
            if (worldPatch == null)
            {
                this.InvalidPath(true);
                return;
            }

            this.DistrictTypeCityCenterCursor.SetActive(true);
            this.DistrictTypeCityCenterCursor.transform.parent = worldPatch.RootedTransform;
            this.DistrictTypeCityCenterCursor.transform.position = base.GlobalPositionningService.Get3DPosition(WorldCursor.HighlightedWorldPosition);

            // Renderer.material gives each renderer its own material instance, so copying
            // _TintColor0 (constructible) or _TintColor1 (not constructible) into _TintColor tints
            // only this marker.
            Renderer[] renderers = this.DistrictTypeCityCenterCursor.GetComponentsInChildren<Renderer>();
            for (int i = 0; i < renderers.Length; i++)
            {
                if (centerIsConstructible)
                {
                    if (renderers[i].material.HasProperty("_TintColor0"))
                    {
                        Color usableTint = renderers[i].material.GetColor("_TintColor0");
                        renderers[i].material.SetColor("_TintColor", usableTint);
                    }
                }
                else if (renderers[i].material.HasProperty("_TintColor1"))
                {
                    Color unusableTint = renderers[i].material.GetColor("_TintColor1");
                    renderers[i].material.SetColor("_TintColor", unusableTint);
                }
            }
        }
        if (this.DistrictTypeExploitationCursors != null)
        {
            // Walks the six neighbour directions, reusing the marker with the same index.
            for (int j = 0; j < 6; j++)
            {
                if (!(this.DistrictTypeExploitationCursors[j] == null))
                {
                    bool exploitationAccepted = false;
                    bool isExploitable = false;
                    bool exploitationHasBeenExplored = false;
                    // A neighbour marker is shown only when the neighbour is a valid tile in the
                    // center's region, is explored by this empire and is exploitable, and the
                    // center is constructible. For example, an exploitable neighbour beside an
                    // unconstructible center stays hidden.
                    WorldPosition neighbourPosition = this.WorldPositionningService.GetNeighbourTile(e.WorldPosition, (WorldOrientation)j, 1);
                    if (neighbourPosition.IsValid)
                    {
                        exploitationAccepted = this.AcceptDistrictTypeExploitation(neighbourPosition, e.WorldPosition, out isExploitable, out exploitationHasBeenExplored);
                        exploitationAccepted &= exploitationHasBeenExplored;
                        exploitationAccepted &= isExploitable;
                        exploitationAccepted &= centerIsConstructible;
                    }
                    // Even a hidden marker is moved onto its neighbour tile when that tile has a
                    // patch.
                    WorldPatch neighbourPatch = base.GlobalPositionningService.GetWorldPatch(neighbourPosition);
                    if (neighbourPatch != null)
                    {
                        this.DistrictTypeExploitationCursors[j].SetActive(exploitationAccepted);
                        this.DistrictTypeExploitationCursors[j].transform.parent = neighbourPatch.RootedTransform;
                        this.DistrictTypeExploitationCursors[j].transform.position = base.GlobalPositionningService.Get3DPosition(neighbourPosition);
                        Renderer[] renderers = this.DistrictTypeExploitationCursors[j].GetComponentsInChildren<Renderer>();
                        for (int i = 0; i < renderers.Length; i++)
                        {
                            if (isExploitable)
                            {
                                if (renderers[i].material.HasProperty("_TintColor0"))
                                {
                                    Color usableTint = renderers[i].material.GetColor("_TintColor0");
                                    renderers[i].material.SetColor("_TintColor", usableTint);
                                }
                            }
                            else if (renderers[i].material.HasProperty("_TintColor1"))
                            {
                                Color unusableTint = renderers[i].material.GetColor("_TintColor1");
                                renderers[i].material.SetColor("_TintColor", unusableTint);
                            }
                        }
                    }
                }
            }
        }

        // The footprint is the highlighted tile grown by Grow using the world parameters. Only
        // tiles that pass Accept reach the resource renderer.
        this.worldArea = new WorldArea(new[] { e.WorldPosition });
        this.worldArea = this.worldArea.Grow(this.WorldPositionningService.World.WorldParameters);
        this.ResourceRendererService.Add(from iterator in this.worldArea
                                         where this.Accept(iterator)
                                         select iterator);
    }

    /// <summary>
    /// Accepts a tile for the footprint when, after constraint, it is valid, lies in the
    /// highlighted tile's region, is explored by the army's empire and is exploitable.
    /// </summary>
    private bool Accept(WorldPosition worldPosition)
    {
        worldPosition = this.GlobalPositionningService.FromRelativeToConstrainedWorldPosition(worldPosition);
        if (!worldPosition.IsValid)
        {
            return false;
        }
        if (this.WorldPositionningService != null)
        {
            int regionIndex = this.WorldPositionningService.GetRegionIndex(worldPosition);
            int centerRegionIndex = this.WorldPositionningService.GetRegionIndex(WorldCursor.HighlightedWorldPosition);
            if (regionIndex != centerRegionIndex)
            {
                return false;
            }
            int explorationBits = this.WorldPositionningService.GetExplorationBits(worldPosition);
            // Exploration is a bit mask test: with empire bits 0b0100 and tile bits 0b0110 the AND
            // is 0b0100, which is non-zero, so the tile counts as explored; with tile bits 0b0010
            // it does not.
            if ((explorationBits & this.Army.Empire.Bits) == 0)
            {
                return false;
            }
        }
        bool isDistrict = false;
        bool isExploitable = this.WorldPositionningService.IsExploitable(worldPosition, 0);
        if (!isDistrict && !isExploitable)
        {
            return false;
        }
        return true;
    }

    /// <summary>
    /// Returns true for any valid position; the real answers are the out flags. Explored comes from
    /// the empire's exploration bit, and constructible comes from IsConstructible using the
    /// PreventsDistrictTypeCenterConstruction rule.
    /// </summary>
    private bool AcceptDistrictTypeCenter(WorldPosition districtTypeCenterPosition, out bool districtTypeCenterPositionIsConstructible, out bool districtTypeCenterPositionHasBeenExplored)
    {
        districtTypeCenterPositionIsConstructible = false;
        districtTypeCenterPositionHasBeenExplored = false;
        districtTypeCenterPosition = this.GlobalPositionningService.FromRelativeToConstrainedWorldPosition(districtTypeCenterPosition);
        if (!districtTypeCenterPosition.IsValid)
        {
            return false;
        }
        if (this.WorldPositionningService != null)
        {
            int explorationBits = this.WorldPositionningService.GetExplorationBits(districtTypeCenterPosition);
            if ((explorationBits & this.Army.Empire.Bits) != 0)
            {
                districtTypeCenterPositionHasBeenExplored = true;
            }
        }

        // Defaults to constructible, so the flag stays true when no positioning service is
        // available.
        districtTypeCenterPositionIsConstructible = true;
        if (this.WorldPositionningService != null)
        {
            districtTypeCenterPositionIsConstructible = this.WorldPositionningService.IsConstructible(districtTypeCenterPosition, WorldPositionning.PreventsDistrictTypeCenterConstruction, 0);
        }
        return true;
    }

    /// <summary>
    /// Returns false, with both flags false, when either tile is invalid after constraint or the
    /// two lie in different regions. Otherwise it reports exploration and exploitability through
    /// the out flags.
    /// </summary>
    private bool AcceptDistrictTypeExploitation(WorldPosition districtTypeExploitationPosition, WorldPosition districtTypeCenterPosition, out bool districtTypeExploitationPositionIsExploitable, out bool districtTypeExploitationPositionHasBeenExplored)
    {
        districtTypeExploitationPositionIsExploitable = false;
        districtTypeExploitationPositionHasBeenExplored = false;
        districtTypeCenterPosition = this.GlobalPositionningService.FromRelativeToConstrainedWorldPosition(districtTypeCenterPosition);
        if (!districtTypeCenterPosition.IsValid)
        {
            return false;
        }
        districtTypeExploitationPosition = this.GlobalPositionningService.FromRelativeToConstrainedWorldPosition(districtTypeExploitationPosition);
        if (!districtTypeExploitationPosition.IsValid)
        {
            return false;
        }
        if (this.WorldPositionningService != null)
        {
            int regionIndex = this.WorldPositionningService.GetRegionIndex(districtTypeExploitationPosition);
            int centerRegionIndex = this.WorldPositionningService.GetRegionIndex(districtTypeCenterPosition);
            if (regionIndex != centerRegionIndex)
            {
                return false;
            }
            int explorationBits = this.WorldPositionningService.GetExplorationBits(districtTypeExploitationPosition);
            if ((explorationBits & this.Army.Empire.Bits) != 0)
            {
                districtTypeExploitationPositionHasBeenExplored = true;
            }
        }
        districtTypeExploitationPositionIsExploitable = this.WorldPositionningService.IsExploitable(districtTypeExploitationPosition, 0);
        return true;
    }

    /// <summary>
    /// Swaps the rendered army path for the army's new one, drawn from the army's current position.
    /// </summary>
    private void Army_WorldPathChange(object sender, ArmyWorldPathChangeEventArgs e)
    {
        if (this.WorldPath != null)
        {
            this.PathRendererService.RemovePath(this.WorldPath);
        }
        this.WorldPath = this.Army.WorldPath;
        this.PathRendererService.RenderPath(this.WorldPath, this.Army.WorldPosition);
    }

    /// <summary>
    /// While a preview path exists it is rebuilt from the army's new position; otherwise only the
    /// army path's current-position marker is refreshed.
    /// </summary>
    private void Army_WorldPositionChange(object sender, ArmyWorldPositionChangeEventArgs e)
    {
        if (this.TemporaryWorldPath != null)
        {
            this.GeneratePath();
        }
        else if (this.WorldPath != null)
        {
            this.PathRendererService.RefreshCurrentPosition(this.WorldPath, this.Army.WorldPosition);
        }
    }

    /// <summary>
    /// Records the target, then pathfinds from the army to the highlighted tile and renders the
    /// result as the preview path.
    /// </summary>
    private void GeneratePath()
    {
        LastHighlightedWorldPosition = WorldCursor.HighlightedWorldPosition;
        // When the highlight is on the army's own tile there is no route to draw, so the path is
        // cleared but the markers stay visible.
        if (this.Army.WorldPosition == LastHighlightedWorldPosition)
        {
            this.InvalidPath(false);
            return;
        }
        PathfindingResult pathfindingResult = this.PathfindingService.FindPath(this.Army, this.Army.WorldPosition, LastHighlightedWorldPosition);
        // When no path is found, the previous preview route is removed and emptied so no outdated
        // route remains on screen.
        if (pathfindingResult == null)
        {
            if (this.TemporaryWorldPath != null)
            {
                this.PathRendererService.RemovePath(this.TemporaryWorldPath);
                this.TemporaryWorldPath.Clear();
            }
            return;
        }
        foreach (IGameEntityWithWorldPosition entity in this.GameEntityRepositoryService.GetEntitiesAtWorldPositionAsEnumerable(LastHighlightedWorldPosition))
        {
            Army army = entity as Army;
            if (army != null && army.Empire != this.Army.Empire)
            {
                break;
            }
        }
        this.TemporaryWorldPath.Build(this.Army, pathfindingResult, pathfindingResult.CompletPathLength + 1);
        this.PathRendererService.RenderPath(this.TemporaryWorldPath, this.Army.WorldPosition);
    }

    /// <summary>
    /// Always removes and empties the preview path; hideCursor chooses whether the placement
    /// markers are hidden as well.
    /// </summary>
    private void InvalidPath(bool hideCursor = true)
    {
        this.PathRendererService.RemovePath(this.TemporaryWorldPath);
        this.TemporaryWorldPath.Clear();
        if (hideCursor)
        {
            if (this.DistrictTypeCityCenterCursor != null)
            {
                this.DistrictTypeCityCenterCursor.SetActive(false);
            }
            if (this.DistrictTypeExploitationCursors != null)
            {
                for (int i = 0; i < 6; i++)
                {
                    if (this.DistrictTypeExploitationCursors[i] != null)
                    {
                        this.DistrictTypeExploitationCursors[i].SetActive(false);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Rechecks at click time rather than trusting the last highlight: the tile must be valid,
    /// explored by the empire and colonizable by this action. Constructibility is not required
    /// here.
    /// </summary>
    private void ValidatePath()
    {
        bool isValid = false;
        bool isConstructible = false;
        bool hasBeenExplored = false;
        isValid = this.AcceptDistrictTypeCenter(WorldCursor.HighlightedWorldPosition, out isConstructible, out hasBeenExplored);
        isValid &= hasBeenExplored;
        isValid &= (this.departmentOfTheInterior.CanColonizeRegion(WorldCursor.HighlightedWorldPosition, this.ArmyAction, true));
        if (this.TemporaryWorldPath != null)
        {
            // A path longer than one step means the army must travel first, so the goToAndColonizeOrder carries
            // the path; otherwise it settles where it stands.
            if (this.TemporaryWorldPath.Length > 1 && isValid)
            {
                // For example, a preview path of length 3 on a valid tile posts this
                // go-to-and-colonize order carrying the path.
                OrderGoToAndColonize goToAndColonizeOrder = new OrderGoToAndColonize(this.Army.Empire.Index, this.Army.GUID, ArmyAction.Name, TemporaryWorldPath);
                this.PlayerControllerRepositoryService.ActivePlayerController.PostOrder(goToAndColonizeOrder);
            }
            else if (isValid)
            {
                // Valid tile with a path of length 0 or 1: the army colonizes where it stands.
                OrderColonize colonizeOrder = new OrderColonize(this.Army.Empire.Index, this.Army.GUID, ArmyAction.Name);
                this.PlayerControllerRepositoryService.ActivePlayerController.PostOrder(colonizeOrder);
            }
            // The preview route is removed even when the tile was invalid and no order was posted.
            this.PathRendererService.RemovePath(this.TemporaryWorldPath);
            this.LastHighlightedWorldPosition = WorldPosition.Invalid;
        }
        else if (isValid)
        {
            // Without a preview path a valid choice always colonizes in place.
            OrderColonize colonizeOrder = new OrderColonize(this.Army.Empire.Index, this.Army.GUID, ArmyAction.Name);
            this.PlayerControllerRepositoryService.ActivePlayerController.PostOrder(colonizeOrder);
        }
    }
}

/// <summary>
/// Carries the newly highlighted tile to handlers; the value is fixed at construction because the
/// setter is private.
/// </summary>
public class HighlightedWorldPositionChangeEventArgs : EventArgs
{
    public HighlightedWorldPositionChangeEventArgs(WorldPosition worldPosition)
    {
        this.WorldPosition = worldPosition;
    }

    public WorldPosition WorldPosition { get; private set; }
}
