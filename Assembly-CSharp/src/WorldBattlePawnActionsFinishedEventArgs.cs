using System;

/// <summary>
/// Defines a structure containing the information of the war actions finished.
/// </summary>
public class WorldBattlePawnActionsFinishedEventArgs : EventArgs
{

    #region Constructors and Finalizers
    /// <summary>
    /// Carries the pawn whose queued actions finished; handlers use it to unsubscribe from that
    /// pawn.
    /// </summary>
    public WorldBattlePawnActionsFinishedEventArgs(WorldBattlePawn pawn)
    {
        this.BattlePawn = pawn;
    }
    #endregion

    #region Properties
    public WorldBattlePawn BattlePawn { get; protected set; }
    #endregion
}
