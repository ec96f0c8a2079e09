/*
 * Default world-map cursor and base for more specific world cursors. Static state shared by every
 * instance holds the highlighted and selected regions, the highlighted world position, the nearest
 * mouse-picked point and the focused entity; its setters raise static events only when the value
 * changes. Services are fetched in OnCursorInitialize, game-scoped services are refreshed through
 * GameChange, and OnCursorActivate subscribes or unsubscribes the tooltip and player handlers.
 * Highlight and selection are gated by visibility for the active empire's bits. Left clicks inside
 * a running encounter's area switch to EncounterWorldCursor, and Back returns to the base
 * WorldCursor.
 */
using System;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.View;
using UnityEngine;

public class WorldCursor : Cyrotor.Unity.View.Cursor
{
    // Fields
    public static StaticString LayerName = "CursorTarget";

    /// <summary>
    /// Static, so all WorldCursor instances and subclasses see the same region, position and
    /// picking state.
    /// </summary>
    private static Region selectedRegion;
    private static Region highlightedRegion;
    private static WorldPosition highlightedWorldPosition;
    private static Vector3 mousePickedPosition;
    /// <summary>
    /// Distance of the currently kept mouse-picked point; ResetMousePickedPosition sets it to
    /// float.MaxValue.
    /// </summary>
    private static float mousePickedPositionDistanceFromCamera;
    private IGuiTooltipService guiTooltipService;
    private IWorldPositionningService worldPositionningService;
    private IPlayerControllerRepositoryService playerControllerRepositoryService;
    private IVisibilityService visibilityService;

    /// <summary>
    /// Static events; the raisers below pass null as the sender.
    /// </summary>
    public static event EventHandler<HighlightedRegionChangeEventArgs> HighlightedRegionChange;
    public static event EventHandler<HighlightedWorldPositionChangeEventArgs> HighlightedWorldPositionChange;
    public static event EventHandler<SelectedRegionChangeEventArgs> SelectedRegionChange;

    // Propertties
    public static Region HighlightedRegion
    {
        get
        {
            return WorldCursor.highlightedRegion;
        }

        set
        {
            // Raises the event only when the value differs, so setting the same region twice
            // notifies once.
            if (value != WorldCursor.highlightedRegion)
            {
                WorldCursor.highlightedRegion = value;
                WorldCursor.OnHighlightedRegionChange(new HighlightedRegionChangeEventArgs(value));
            }
        }
    }

    public static WorldPosition HighlightedWorldPosition
    {
        get
        {
            return WorldCursor.highlightedWorldPosition;
        }

        set
        {
            // Same change check as HighlightedRegion; handlers read the new position from the
            // event args.
            if (value != WorldCursor.highlightedWorldPosition)
            {
                WorldCursor.highlightedWorldPosition = value;
                WorldCursor.OnHighlightedWorldPositionChange(new HighlightedWorldPositionChangeEventArgs(value));
            }
        }
    }

    public static Vector3 MousePickedPosition
    {
        get
        {
            return mousePickedPosition;
        }
    }

    public static Region SelectedRegion
    {
        get
        {
            return WorldCursor.selectedRegion;
        }

        set
        {
            // The event is raised before the field changes, so handlers still see the old
            // SelectedRegion and can veto the change by setting Cancel on the args.
            if (value != WorldCursor.selectedRegion)
            {
                SelectedRegionChangeEventArgs args = new SelectedRegionChangeEventArgs(value);
                WorldCursor.OnSelectedRegionChange(args);
                if (!args.Cancel)
                {
                    WorldCursor.selectedRegion = value;
                }
            }
        }
    }

    public CursorTarget CursorTarget
    {
        get;
        set;
    }

    /// <summary>
    /// Static and shared by every cursor; Focus moves the camera only when this changes.
    /// </summary>
    protected static IWorldPositionable FocusedWorldPositionable
    {
        get;
        private set;
    }

    [Ancillary]
    protected ICursorService CursorService
    {
        get;
        private set;
    }

    [Ancillary]
    protected ICursorTargetService CursorTargetService
    {
        get;
        private set;
    }

    [Ancillary]
    protected IEncounterRepositoryService EncounterRepositoryService
    {
        get;
        private set;
    }

    /// <summary>
    /// Bits of the active player's empire, passed to the visibility checks. Refreshed on activation
    /// and when the active player controller changes.
    /// </summary>
    protected int EmpireBits
    {
        get;
        private set;
    }

    [Service]
    protected IGameService GameService
    {
        get;
        private set;
    }

    protected virtual bool IsAbleToBackOnLeftClick
    {
        get;
        set;
    }

    protected virtual bool IsAbleToBackOnRightClick
    {
        get;
        set;
    }

    /// <summary>
    /// When false, Focus never sets TrackedWorldPositionable.
    /// </summary>
    protected bool IsAbleToTrackFocusedWorldPositionable
    {
        get;
        set;
    }

    /// <summary>
    /// Allowed tooltip classes; null allows every class, including the Terrain fallback.
    /// </summary>
    protected StaticString[] TooltipFilters { get; set; }

    /// <summary>
    /// While set, LateUpdate goes back once this entity leaves the camera view.
    /// </summary>
    protected IWorldPositionable TrackedWorldPositionable
    {
        get;
        private set;
    }

    [Service]
    protected IViewService ViewService
    {
        get;
        private set;
    }

    [Ancillary]
    protected IGlobalPositionningService GlobalPositionningService
    {
        get;
        set;
    }

    // Methods
    public WorldCursor()
    {
        // Restricts base picking to the layer named by LayerName.
        base.LayerMask = 1 << UnityEngine.LayerMask.NameToLayer(LayerName);
        //Only cursors derived from WorldCursor go back on a left click
        IsAbleToBackOnLeftClick = (this.GetType() != typeof(WorldCursor));
        IsAbleToBackOnRightClick = true;
        IsAbleToTrackFocusedWorldPositionable = true;
        this.IsStatic = true;
    }

    /// <summary>
    /// Call before a round of SetMousePickedPositionIFN calls so the first one is always kept.
    /// </summary>
    public static void ResetMousePickedPosition()
    {
        mousePickedPositionDistanceFromCamera = float.MaxValue;
    }

    /// <summary>
    /// Keeps the position only if it is nearer the camera than the one already kept. Example after
    /// a reset: distances 12, then 8, then 15 leave the point given with 8.
    /// </summary>
    public static void SetMousePickedPositionIFN(Vector3 position, float distanceFromCamera)
    {
        if (distanceFromCamera < mousePickedPositionDistanceFromCamera)
        {
            mousePickedPositionDistanceFromCamera = distanceFromCamera;
            mousePickedPosition = position;
        }
    }

    /// <summary>
    /// Subclasses handle cancel by going back to WorldCursor and report it as handled; the base
    /// cursor returns false.
    /// </summary>
    public override bool HandleCancelRequest()
    {
        if (this.GetType() != typeof(WorldCursor))
        {
            this.Back();
            return true;
        }

        return false;
    }

    public override void LateUpdate()
    {
        base.LateUpdate();
        // Skipped when nothing is tracked or when the view or the positioning service is missing.
        if (this.TrackedWorldPositionable != null && this.ViewService.CurrentView != null && this.GlobalPositionningService != null)
        {
            Vector3 trackedPosition = this.GlobalPositionningService.Get3DPosition(this.TrackedWorldPositionable.WorldPosition);
            ICameraController cameraController = this.ViewService.CurrentView.CameraController;
            Vector3 viewportPositionOfTrackedPosition = cameraController.Camera.WorldToViewportPoint(trackedPosition);
            // A viewport z at or below 0 means the point is behind the camera. Otherwise its
            // viewport x and y must lie within the camera's rect, or the cursor goes back.
            if (viewportPositionOfTrackedPosition.z <= 0f || !cameraController.Camera.rect.Contains(viewportPositionOfTrackedPosition))
            {
                this.Back();
                return;
            }
        }
    }

    public override bool ValidateHighlight(Cyrotor.Unity.View.CursorTarget cursorTarget)
    {
        // Only entity targets are checked, and only while a game's positioning service is set;
        // other targets fall through to the base check.
        if (cursorTarget is EntityWorldCursorTarget && this.worldPositionningService != null)
        {
            WorldPosition position = (cursorTarget as IWorldPositionable).WorldPosition;
            if (!position.IsValid)
            {
                return false;
            }
            // Targets with HighlightRequiresVisibility are highlighted only on positions visible
            // to EmpireBits.
            bool gated = (cursorTarget as EntityWorldCursorTarget).HighlightRequiresVisibility;
            if (gated)
            {
                bool visible = this.visibilityService.IsWorldPositionVisible(position, this.EmpireBits);
                if (!visible)
                {
                    return false;
                }
            }
        }
        return base.ValidateHighlight(cursorTarget);
    }

    public override bool ValidateSelection(Cyrotor.Unity.View.CursorTarget cursorTarget)
    {
        // Unlike highlighting, every positionable target needs a visible position to be selected,
        // with no opt-out flag.
        if (cursorTarget is IWorldPositionable && this.worldPositionningService != null)
        {
            WorldPosition position = (cursorTarget as IWorldPositionable).WorldPosition;
            bool visible = this.visibilityService.IsWorldPositionVisible(position, this.EmpireBits);
            if (!visible)
            {
                return false;
            }
        }
        return base.ValidateSelection(cursorTarget);
    }

    /// <summary>
    /// Asks the cursor service to return to the base WorldCursor and, when selection is allowed,
    /// clears the selected target.
    /// </summary>
    protected void Back()
    {
        if (this.CursorService != null)
        {
            this.CursorService.ChangeCursorBack(typeof(WorldCursor), new object[0]);
        }
        if (this.AllowSelection && (this.CursorTargetService != null))
        {
            this.CursorTargetService.Select(null);
        }
    }

    /// <summary>
    /// Selects the target first, then switches cursor, passing the target and the entity as
    /// parameters; the new cursor's OnCursorActivate reads parameters[0] as its CursorTarget.
    /// </summary>
    protected virtual void ChangeCursor(Type cursorType, CursorTarget cursorTarget, IGameEntity gameEntity)
    {
        if (this.CursorTargetService != null)
        {
            this.CursorTargetService.Select(cursorTarget);
        }
        if (this.CursorService != null)
        {
            this.CursorService.ChangeCursor(cursorType, new object[] { cursorTarget, gameEntity });
        }
    }

    /// <summary>
    /// The camera moves only when the focused entity changes, while tracking is updated on every
    /// call. Focus(null) clears both focus and tracking.
    /// </summary>
    protected void Focus(IWorldPositionable worldPositionable, bool track = true)
    {
        if (FocusedWorldPositionable != worldPositionable)
        {
            FocusedWorldPositionable = worldPositionable;
            // Camera focusing needs a world-view camera controller; with any other controller the
            // focus is recorded without moving the camera.
            if (FocusedWorldPositionable != null && this.ViewService.CurrentView != null && this.ViewService.CurrentView.CameraController is IWorldViewCameraController)
            {
                IWorldViewCameraController cameraController = this.ViewService.CurrentView.CameraController as IWorldViewCameraController;
                if (cameraController != null)
                {
                    cameraController.FocusCameraAt(worldPositionable.WorldPosition);
                }
            }
        }

        // track and IsAbleToTrackFocusedWorldPositionable must both be true; otherwise any
        // previous tracking is dropped.
        if (track && this.IsAbleToTrackFocusedWorldPositionable)
        {
            this.TrackedWorldPositionable = worldPositionable;
        }
        else
        {
            this.TrackedWorldPositionable = null;
        }
    }

    /// <summary>
    /// A non-null game refreshes the game-scoped services. Null, sent when the game is released,
    /// deactivates this cursor if it is active and clears those services, together with the static
    /// region and focus state that every cursor shares.
    /// </summary>
    protected virtual void GameChange(IGame game)
    {
        if (game != null)
        {
            this.EncounterRepositoryService = game.Services.GetService<IEncounterRepositoryService>();
            this.worldPositionningService = game.Services.GetService<IWorldPositionningService>();
            this.playerControllerRepositoryService = game.Services.GetService<IPlayerControllerRepositoryService>();
            this.visibilityService = game.Services.GetService<IVisibilityService>();
        }
        else
        {
            // Deactivating before the services are cleared lets OnCursorActivate unsubscribe from
            // the player controller repository while it is still set.
            if (this.IsActive)
            {
                this.OnCursorActivate(false);
            }
            this.EncounterRepositoryService = null;
            this.worldPositionningService = null;
            this.playerControllerRepositoryService = null;
            this.visibilityService = null;
            WorldCursor.highlightedRegion = null;
            WorldCursor.selectedRegion = null;
            WorldCursor.FocusedWorldPositionable = null;
        }
    }

    /// <summary>
    /// Each activation or deactivation clears the target and tracking before new ones are set.
    /// </summary>
    protected override void OnCursorActivate(bool activate, params object[] parameters)
    {
        base.OnCursorActivate(activate, parameters);
        this.CursorTarget = null;
        this.TrackedWorldPositionable = null;
        if (activate)
        {
            // parameters[0] is the target passed by ChangeCursor; a value that is not a
            // CursorTarget becomes null.
            if ((parameters != null) && (parameters.Length > 0))
            {
                this.CursorTarget = parameters[0] as CursorTarget;
            }
            // Falls back to the first currently selected target.
            if (this.CursorTarget == null && this.CursorTargetService.SelectedCursorTargets != null && this.CursorTargetService.SelectedCursorTargets.Count > 0)
            {
                this.CursorTarget = this.CursorTargetService.SelectedCursorTargets[0] as CursorTarget;
            }
            // Only the base cursor drops the focus; subclasses keep the focus that was set before
            // they were activated.
            if (this.GetType() == typeof(WorldCursor))
            {
                this.Focus(null);
            }
            // These subscriptions must be matched by the removals in the deactivate branch, or
            // handlers would be added again on each activation and tooltips would be shown several
            // times.
            HighlightedWorldPositionChange += WorldCursor_HighlightedWorldPositionChange;
            this.CursorTargetService.CursorTargetHighlightChanged += CursorTargetService_CursorTargetHighlightChanged;
        }
        else
        {
            HighlightedWorldPositionChange -= WorldCursor_HighlightedWorldPositionChange;
            this.CursorTargetService.CursorTargetHighlightChanged -= CursorTargetService_CursorTargetHighlightChanged;
        }

        // Player handling needs a running game and the game-scoped repository. EmpireBits keeps
        // its previous value if the active controller or its empire is null.
        if (this.GameService != null && this.GameService.Game != null && this.playerControllerRepositoryService != null)
        {
            if (activate)
            {
                this.playerControllerRepositoryService.ActivePlayerControllerChange += PlayerControllerRepositoryService_ActivePlayerControllerChange;
                if (this.playerControllerRepositoryService.ActivePlayerController != null && this.playerControllerRepositoryService.ActivePlayerController.Empire != null)
                {
                    this.EmpireBits = this.playerControllerRepositoryService.ActivePlayerController.Empire.Bits;
                }
            }
            else
            {
                this.playerControllerRepositoryService.ActivePlayerControllerChange -= PlayerControllerRepositoryService_ActivePlayerControllerChange;
            }
        }
    }

    protected override void OnCursorClick(MouseButton mouseButton, Cyrotor.Unity.View.CursorTarget[] cursorTargets)
    {
        base.OnCursorClick(mouseButton, cursorTargets);
        switch (mouseButton)
        {
            case MouseButton.Left:
                {
                    // A left click does nothing without a valid highlighted position, or while any
                    // cursor target is highlighted.
                    if (!HighlightedWorldPosition.IsValid)
                    {
                        break;
                    }

                    if (this.CursorTargetService != null && this.CursorTargetService.HighlightedCursorTargets.Count > 0)
                    {
                        break;
                    }

                    // Looks for an encounter whose battle has not ended and whose area contains
                    // the clicked position.
                    if (this.EncounterRepositoryService != null && this.EncounterRepositoryService.Count > 0)
                    {
                        foreach (Encounter encounter in this.EncounterRepositoryService)
                        {
                            if (encounter.EncounterState == EncounterState.BattleHasEnded)
                            {
                                continue;
                            }

                            if (encounter.WorldArea.Contains(HighlightedWorldPosition))
                            {
                                // The encounter's scene object is found by the encounter GUID
                                // through the world view technique's entity factory, and its child
                                // CursorTarget is handed to EncounterWorldCursor.
                                IViewService viewService = Services.GetService<IViewService>();
                                if (viewService != null)
                                {
                                    WorldView worldView = viewService.FindByType(typeof(WorldView)) as WorldView;
                                    if (worldView != null)
                                    {
                                        IWorldEntityFactoryService worldEntityFactoryService = worldView.CurrentWorldViewTechnique.Services.GetService<IWorldEntityFactoryService>();
                                        if (worldEntityFactoryService != null)
                                        {
                                            GameObject encounterGameObject = null;
                                            if (worldEntityFactoryService.TryGetValue(encounter.GUID, out encounterGameObject))
                                            {
                                                CursorTarget cursorTarget = encounterGameObject.GetComponentInChildren<CursorTarget>();
                                                if (cursorTarget != null)
                                                {
                                                    this.ChangeCursor(typeof(EncounterWorldCursor), cursorTarget, encounter);
                                                }
                                            }
                                        }
                                    }
                                }

                                // Returns after the first matching encounter even when no cursor
                                // change happened, so the click does not also go back.
                                return;
                            }
                        }
                    }
                    // Reached for clicks on plain terrain; the constructor sets this flag false
                    // only for the base WorldCursor.
                    if (this.IsAbleToBackOnLeftClick)
                    {
                        this.Back();
                    }
                    break;
                }

            case MouseButton.Right:
                {
                    // A right click goes back unless the flag has been turned off.
                    if (this.IsAbleToBackOnRightClick)
                    {
                        this.Back();
                    }
                    break;
                }
        }
    }

    /// <summary>
    /// Fetches each service only once. GameService and ViewService also subscribe to change events
    /// here, then at once apply the current game or world view technique if one already exists.
    /// </summary>
    protected override void OnCursorInitialize()
    {
        base.OnCursorInitialize();
        if (this.guiTooltipService == null)
        {
            this.guiTooltipService = Services.GetService<Cyrotor.Unity.Gui.IGuiTooltipService>() as IGuiTooltipService;
        }
        if (this.CursorService == null)
        {
            this.CursorService = Services.GetService<ICursorService>();
        }
        if (this.CursorTargetService == null)
        {
            this.CursorTargetService = Services.GetService<ICursorTargetService>();
        }
        if (this.GameService == null)
        {
            this.GameService = Services.GetService<IGameService>();
            this.GameService.GameChange += GameService_GameChange;
            if (this.GameService.Game != null)
            {
                this.GameChange(this.GameService.Game);
            }
        }
        if (this.ViewService == null)
        {
            this.ViewService = Services.GetService<IViewService>();
            // A WorldView must be registered, since the result is dereferenced directly to attach
            // the technique-change handler.
            WorldView worldView = this.ViewService.FindByType(typeof(WorldView)) as WorldView;
            worldView.WorldViewTechniqueChange += WorldView_WorldViewTechniqueChanged;
            if (worldView.CurrentWorldViewTechnique != null)
            {
                this.WorldViewTechniqueChange(worldView.CurrentWorldViewTechnique);
            }
        }
    }

    /// <summary>
    /// A released technique drops the positioning service, which stops LateUpdate tracking, and
    /// deactivates this cursor if it is active.
    /// </summary>
    protected virtual void WorldViewTechniqueChange(WorldViewTechnique technique)
    {
        if (technique != null)
        {
            this.GlobalPositionningService = technique.Services.GetService<IGlobalPositionningService>();
        }
        else
        {
            this.GlobalPositionningService = null;
            if (this.IsActive)
            {
                this.OnCursorActivate(false, new object[0]);
            }
        }
    }

    #region Events handlers

    private static void OnHighlightedRegionChange(HighlightedRegionChangeEventArgs args)
    {
        if (HighlightedRegionChange != null)
        {
            HighlightedRegionChange(null, args);
        }
    }

    private static void OnHighlightedWorldPositionChange(HighlightedWorldPositionChangeEventArgs args)
    {
        if (HighlightedWorldPositionChange != null)
        {
            HighlightedWorldPositionChange(null, args);
        }
    }

    private static void OnSelectedRegionChange(SelectedRegionChangeEventArgs args)
    {
        if (SelectedRegionChange != null)
        {
            SelectedRegionChange(null, args);
        }
    }

    /// <summary>
    /// Set applies the new game and Releasing clears it; other actions are ignored.
    /// </summary>
    private void GameService_GameChange(object sender, Cyrotor.Unity.Game.GameChangeEventArgs e)
    {
        if (e.Action == Cyrotor.Unity.Game.GameChangeAction.Set)
        {
            this.GameChange(e.Game);
        }
        else if (e.Action == Cyrotor.Unity.Game.GameChangeAction.Releasing)
        {
            this.GameChange(null);
        }
    }

    /// <summary>
    /// Any change of active player returns to the base WorldCursor before EmpireBits is updated;
    /// the bits stay unchanged when the new controller or its empire is null.
    /// </summary>
    private void PlayerControllerRepositoryService_ActivePlayerControllerChange(object sender, ActivePlayerControllerChangeEventArgs e)
    {
        this.CursorService.ChangeCursorBack(typeof(WorldCursor), new object[0]);
        if (e.ActivePlayerController != null && e.ActivePlayerController.Empire != null)
        {
            this.EmpireBits = e.ActivePlayerController.Empire.Bits;
        }
    }

    /// <summary>
    /// Tooltips refresh when the highlighted position changes and when a cursor target's highlight
    /// changes; both handlers are attached only while active.
    /// </summary>
    private void WorldCursor_HighlightedWorldPositionChange(object sender, HighlightedWorldPositionChangeEventArgs e)
    {
        this.ShowTooltip(e.WorldPosition);
    }

    private void CursorTargetService_CursorTargetHighlightChanged(object sender, CursorTargetHighlightChangeEventArgs e)
    {
        this.ShowTooltip(HighlightedWorldPosition);
    }


    /// <summary>
    /// Returns without hiding when there is no tooltip service or AgeManager.IsMouseCovered is set,
    /// and an invalid position hides the tooltip. With a valid position but no positioning service,
    /// nothing happens.
    /// </summary>
    private void ShowTooltip(WorldPosition worldPosition)
    {
        if (this.guiTooltipService == null)
        {
            return;
        }

        if (AgeManager.IsMouseCovered)
        {
            return;
        }

        if (worldPosition.IsValid)
        {
            if (this.worldPositionningService != null)
            {
                // Hides the tooltip when there is no active player or when the position is
                // unexplored for its empire.
                if (this.playerControllerRepositoryService != null && this.playerControllerRepositoryService.ActivePlayerController != null)
                {
                    if (!this.visibilityService.IsWorldPositionExploredFor(worldPosition, this.playerControllerRepositoryService.ActivePlayerController.Empire as Empire))
                    {
                        this.guiTooltipService.HideTooltip();
                        return;
                    }
                }
                else
                {
                    this.guiTooltipService.HideTooltip();
                    return;
                }

                AgeTransform ageTransform = this.guiTooltipService.GetCursorTooltipAnchor();
                AgeTooltipAnchorMode ageTooltipAnchorMode = this.guiTooltipService.GetCursorTooltipAnchorMode();
                CursorTarget cursorTarget = null;

                // Picks the first highlighted target with a non-empty TooltipClass, since a kept
                // target is replaced only while its class is empty. If none has a class, the last
                // target is kept and the Terrain tooltip is used. Example: classes empty, A, B
                // give A.
                if (this.CursorTargetService.HighlightedCursorTargets.Count > 0)
                {
                    for (int index = 0; index < this.CursorTargetService.HighlightedCursorTargets.Count; index++)
                    {
                        if (cursorTarget == null)
                        {
                            cursorTarget = this.CursorTargetService.HighlightedCursorTargets[index] as CursorTarget;
                        }
                        else if (StaticString.IsNullOrEmpty(cursorTarget.TooltipClass))
                        {
                            cursorTarget = this.CursorTargetService.HighlightedCursorTargets[index] as CursorTarget;
                        }
                    }
                }

                if (cursorTarget != null && !StaticString.IsNullOrEmpty(cursorTarget.TooltipClass))
                {
                    // With a filter list, only listed classes pass; a target tooltip whose class
                    // is filtered out is hidden, not replaced by Terrain.
                    if (this.TooltipFilters == null || Array.Exists(this.TooltipFilters, match => { return match == cursorTarget.TooltipClass; }))
                    {
                        this.guiTooltipService.ShowTooltip(cursorTarget.TooltipClass,
                            cursorTarget.TooltipContent,
                            cursorTarget.TooltipContext,
                            ageTransform, ageTooltipAnchorMode, 0, false);
                    }
                    else
                    {
                        this.guiTooltipService.HideTooltip();
                    }
                }
                else
                {
                    // Terrain fallback, passing the world position itself as the tooltip context.
                    if (this.TooltipFilters == null || Array.Exists(this.TooltipFilters, match => { return match == "Terrain"; }))
                    {
                        this.guiTooltipService.ShowTooltip("Terrain",
                            string.Empty,
                            worldPosition,
                            ageTransform, ageTooltipAnchorMode, 0, false);
                    }
                    else
                    {
                        this.guiTooltipService.HideTooltip();
                    }
                }


            }
        }
        else
        {
            this.guiTooltipService.HideTooltip();
        }
    }

    /// <summary>
    /// Released and Releasing both count as losing the technique; any other action passes the new
    /// technique on.
    /// </summary>
    private void WorldView_WorldViewTechniqueChanged(object sender, WorldViewTechniqueChangeEventArgs e)
    {
        if (e.Action == WorldViewTechniqueChangeAction.Released || e.Action == WorldViewTechniqueChangeAction.Releasing)
        {
            this.WorldViewTechniqueChange(null);
        }
        else
        {
            this.WorldViewTechniqueChange(e.WorldViewTechnique);
        }
    }

    #endregion
}
