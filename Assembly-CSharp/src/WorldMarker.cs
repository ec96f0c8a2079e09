/*
 * Places a quest marker on the world map and shows it only while the active player's empire is the
 * one the quest belongs to. Ignite reads the entity's world position and parents the object under
 * the matching world patch. It then combines the object's meshes on the marker layer into helper
 * content and sets the first visibility. A subscription to active-player changes recomputes
 * visibility whenever the local player switches, and Release clears the helper content and drops
 * that subscription.
 */
using System;
using System.Collections;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using UnityEngine;

public class WorldMarker : WorldEntity
{
    protected IGameEntityWithWorldPosition gameEntityWithWorldPosition;
    /// <summary>
    /// Holds the combined marker meshes built in Ignite. UpdateVisibility toggles it and Release
    /// clears it, so it is null before Ignite reaches the mesh step and after Release.
    /// </summary>
    private WorldEntityHelper.WorldEntityHelperContent worldEntityHelperContent;

    private IPlayerControllerRepositoryService PlayerControllerRepositoryService { get; set; }

    #region IQuestRepositoryService

    /// <summary>
    /// Null when the ignited entity is not a QuestMarker, and then UpdateVisibility always hides
    /// the marker.
    /// </summary>
    private QuestMarker QuestMarker { get; set; }

    private IQuestRepositoryService QuestRepositoryService { get; set; }

    #endregion

    #region Framework implementation

    public override IEnumerator Ignite(IGameEntity gameEntity, Cyrotor.Unity.Framework.IServiceProvider serviceProvider)
    {
        yield return base.Ignite(gameEntity, serviceProvider);

        this.QuestMarker = gameEntity as QuestMarker;
        IGlobalPositionningService globalPositionningService = serviceProvider.GetService<IGlobalPositionningService>();

        this.gameEntityWithWorldPosition = gameEntity as IGameEntityWithWorldPosition;
        if (this.gameEntityWithWorldPosition == null)
        {
            throw new InvalidOperationException("The game entity is not a game entity with a world position.");
        }

        this.WorldPosition = this.gameEntityWithWorldPosition.WorldPosition;
        WorldPatch worldPatch = globalPositionningService.GetWorldPatch(this.WorldPosition);
        if (worldPatch == null)
        {
            // With no patch at this position the marker is left unparented, unsubscribed and
            // without helper content, and Release handles that through its null checks.
            yield break;
        }

        transform.parent = worldPatch.RootedTransform;
        Vector3 position = globalPositionningService.Get3DPosition(this.WorldPosition);
        transform.position = position;

        var game = Cyrotor.Unity.Framework.Services.GetService<Cyrotor.Unity.Game.IGameService>();
        this.PlayerControllerRepositoryService = game.Game.Services.GetService<IPlayerControllerRepositoryService>();
        this.PlayerControllerRepositoryService.ActivePlayerControllerChange += this.PlayerControllerRepositoryService_ActivePlayerControllerChange;

        this.QuestRepositoryService = game.Game.Services.GetService<IQuestRepositoryService>();

        this.worldEntityHelperContent = new WorldEntityHelper.WorldEntityHelperContent();
        WorldEntityHelper.CombinesMeshIFP(this, this.WorldPosition, PrimitiveLayerMask.Marker, PrimitiveLayerMask.Marker, this.worldEntityHelperContent);
        // This must come after the helper content is created, because UpdateVisibility calls
        // SetVisible on it.
        this.UpdateVisibility();
    }

    public override void Release()
    {
        base.Release();

        if (this.worldEntityHelperContent != null)
        {
            this.worldEntityHelperContent.Clear();
            this.worldEntityHelperContent = null;
        }

        if (this.PlayerControllerRepositoryService != null)
        {
            this.PlayerControllerRepositoryService.ActivePlayerControllerChange -= this.PlayerControllerRepositoryService_ActivePlayerControllerChange;
            this.PlayerControllerRepositoryService = null;
        }
    }

    #endregion

    protected virtual void PlayerControllerRepositoryService_ActivePlayerControllerChange(object sender, ActivePlayerControllerChangeEventArgs e)
    {
        this.UpdateVisibility();
    }

    private void UpdateVisibility()
    {
        Quest quest;
        if (this.QuestMarker != null && this.QuestRepositoryService.TryGetValue(this.QuestMarker.QuestGUID, out quest))
        {
            // The bit masks must be exactly equal: a quest with bits 4 is shown when the active
            // empire's bits are 4 and hidden when they are 2.
            if (this.PlayerControllerRepositoryService.ActivePlayerController != null && quest.EmpireBits == this.PlayerControllerRepositoryService.ActivePlayerController.Empire.Bits)
            {
                this.worldEntityHelperContent.SetVisible(true);
                return;
            }
        }

        this.worldEntityHelperContent.SetVisible(false);
    }
}
