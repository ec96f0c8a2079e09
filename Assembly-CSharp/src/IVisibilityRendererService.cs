/*
 * Render-side visibility for the current player: a layer mask, explored checks for positions and
 * patches, and a reset of exploration change values. It also handles per-position handlers for
 * patch visibility changes, and add/remove pairs for winter protection, battle-zone and
 * FidsEnhanceVisibility hexes.
 */
using System;
using Cyrotor.Unity.Framework;

public interface IVisibilityRendererService : IService
{
    uint GetLayerMaskWithCurrentPlayerView();

    /// <summary>
    /// Reports through three ref flags whether the patch at that column and row is explored and
    /// whether its exploration or visibility changed.
    /// </summary>
    void PatchEploredByCurrentPlayer(int patchColumn, int patchRow, ref bool explored, ref bool explorationChanged, ref bool visibilityChanged);

    bool PositionExploredByCurrentPlayer(WorldPosition position);

    void ClearExplorationChangedValues();

    /// <summary>
    /// A handler is registered and unregistered with the same position and Action pair.
    /// </summary>
    void RegisterPatchVisibilityChangedEventHandler(WorldPosition position, Action action);

    void UnregisterPatchVisibilityChangedEventHandler(WorldPosition position, Action action);

    void AddWinterProtection(WorldPosition position);

    void RemoveWinterProtection(WorldPosition position);

    void AddBattleZoneHex(WorldPosition position);

    void RemoveBattleZoneHex(WorldPosition position);

    void AddFidsEnhanceVisibilityHex(WorldPosition position);

    void RemoveFidsEnhanceVisibilityHex(WorldPosition position);
}
