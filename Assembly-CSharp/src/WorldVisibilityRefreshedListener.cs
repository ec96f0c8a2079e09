/*
 * Sends OnWorldPositionExplored with the bits to components on the same object whenever the active
 * player's exploration of the map tile under this transform changes. Start fetches the exploration
 * map and the positioning and visibility renderer services, then resolves the tile. It removes the
 * component if the map, view service or current technique is missing. Update notices empire
 * switches and, in Pooling mode, rechecks each frame; Event mode instead relies on a
 * patch-visibility callback registered once the tile is known.
 */
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Session;
using Cyrotor.Utilities.Maps;
using UnityEngine;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.View;

public class WorldVisibilityRefreshedListener : MonoBehaviour
{

    #region Public Enums

    public enum RefreshMethod
    {
        Event,
        Pooling,
    }

    #endregion Public Enums

    #region Public Variables

    /// <summary>
    /// Pooling rechecks every frame; Event rechecks when the tile's patch visibility changes. Both
    /// recheck when the active empire changes.
    /// </summary>
    public RefreshMethod RefreshmentMethod = RefreshMethod.Pooling;

    #endregion Public Variables

    #region Public Properties

    public Empire Empire { get; private set; }

    public WorldPosition WorldPosition { get; set; }

    private IPlayerControllerRepositoryService PlayerControllerRepositoryService { get; set; }

    #endregion Public Properties

    #region Private Variables

    /// <summary>
    /// Last reported bits; since it starts at 0, a first result of 0 sends nothing.
    /// </summary>
    private int explorationBits;

    private GridMap<short> explorationMap;

    private IGlobalPositionningService globalPositionningService;

    private IVisibilityRendererService visibilityRendererService;

    #endregion Private Variables

    #region Private Methods

    protected virtual void Awake()
    {
        // Invalid marks the tile unresolved, so UpdateWorldPosition computes it.
        this.WorldPosition = WorldPosition.Invalid;
    }

    protected virtual void OnDestroy()
    {
        // The handler is keyed by tile, so it is removed before WorldPosition is cleared.
        if (this.WorldPosition.IsValid)
        {
            this.visibilityRendererService.UnregisterPatchVisibilityChangedEventHandler(this.WorldPosition, this.CheckForExplorationChange);
        }

        this.Empire = null;
        this.PlayerControllerRepositoryService = null;
        this.WorldPosition = WorldPosition.Invalid;
        this.globalPositionningService = null;
        this.visibilityRendererService = null;
    }

    protected virtual void Start()
    {
        IGameService gameService = Services.GetService<IGameService>();
        if (gameService != null)
        {
            Game game = gameService.Game as Game;
            if (game != null)
            {
                if (game.World != null)
                {
                    if (game.World.Atlas != null)
                    {
                        this.explorationMap = (game.World.Atlas.GetMap(WorldAtlas.Maps.Exploration)) as GridMap<short>;
                    }
                }
            }

            if (gameService.Game != null)
            {
                this.PlayerControllerRepositoryService = gameService.Game.Services.GetService<IPlayerControllerRepositoryService>();
            }
        }

        if (this.explorationMap == null)
        {
            Destroy(this);
            return;
        }

        IViewService viewService = Services.GetService<IViewService>();
        if (viewService == null)
        {
            Destroy(this);
            return;
        }

        WorldView worldView = viewService.FindByType(typeof(WorldView)) as WorldView;
        if (worldView == null || worldView.CurrentWorldViewTechnique == null)
        {
            Destroy(this);
            return;
        }

        this.globalPositionningService = worldView.CurrentWorldViewTechnique.Services.GetService<IGlobalPositionningService>();
        this.visibilityRendererService = worldView.CurrentWorldViewTechnique.Services.GetService<IVisibilityRendererService>();

        this.UpdateWorldPosition();
    }

    private void CheckForExplorationChange()
    {
        // Only a MajorEmpire supplies Bits; a null or other empire skips the check.
        MajorEmpire empire = this.Empire as MajorEmpire;
        if (empire == null)
        {
            return;
        }

        this.UpdateWorldPosition();
        if (!this.WorldPosition.IsValid)
        {
            return;
        }

        if (this.explorationMap != null)
        {
            // Keeps this empire's bits of the tile's value: value 0b0101 with Bits 0b0100 gives
            // 0b0100. Only a change is sent.
            int bits = this.explorationMap.GetValue(this.WorldPosition) & empire.Bits;
            if (bits != this.explorationBits)
            {
                this.explorationBits = bits;
                // DontRequireReceiver keeps this quiet when no component handles the message.
                this.SendMessage("OnWorldPositionExplored", bits, SendMessageOptions.DontRequireReceiver);
            }
        }
    }

    private void Update()
    {
        bool checkNeeded = this.RefreshmentMethod == RefreshMethod.Pooling;
        // No active player controller gives a null empire.
        Empire empire = this.PlayerControllerRepositoryService.ActivePlayerController == null ? null : this.PlayerControllerRepositoryService.ActivePlayerController.Empire as Empire;

        if (this.Empire != empire)
        {
            this.Empire = empire;
            checkNeeded = true;
        }

        if (checkNeeded)
        {
            this.CheckForExplorationChange();
        }
    }

    private void UpdateWorldPosition()
    {
        // Resolved once from transform.position; later movement does not update it.
        if (this.WorldPosition.IsValid)
        {
            return;
        }

        this.WorldPosition = this.globalPositionningService.GetWorldPosition(transform.position);
        // Event mode registers only for a valid tile; an invalid one is retried on the next
        // CheckForExplorationChange.
        if (this.RefreshmentMethod == RefreshMethod.Event)
        {
            if (this.WorldPosition.IsValid)
            {
                this.visibilityRendererService.RegisterPatchVisibilityChangedEventHandler(this.WorldPosition, this.CheckForExplorationChange);
            }
        }
    }

    #endregion Private Methods

}
