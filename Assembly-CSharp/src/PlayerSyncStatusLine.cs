/*
 * Shows a player's name and tints the status image by synchronisation state: green when
 * synchronised, grey for unset or turn mismatch, red for checksum or player mismatch, yellow for
 * method mismatch.
 */
using Cyrotor.Unity.Framework;
using UnityEngine;

public class PlayerSyncStatusLine : MonoBehaviour
{
    public AgePrimitiveImage SyncStatusImage;
    public AgePrimitiveLabel PlayerNameLabel;

    public virtual void RefreshContent(string playerName, SynchronizationState status)
    {
        this.PlayerNameLabel.Text = playerName;

        // The name is written before the switch, so it is updated even when an unlisted state
        // throws ArgumentOutOfRangeException.
        switch (status)
        {
            case SynchronizationState.Synchronized:
                this.SyncStatusImage.TintColor = Color.green;
                break;
            case SynchronizationState.Unset:
            case SynchronizationState.TurnMismatch:
                this.SyncStatusImage.TintColor = Color.gray;
                break;
            case SynchronizationState.ChecksumMismatch:
            case SynchronizationState.PlayerMismatch:
                this.SyncStatusImage.TintColor = Color.red;
                break;
            case SynchronizationState.MethodMismatch:
                this.SyncStatusImage.TintColor = Color.yellow;
                break;
            default:
                throw new System.ArgumentOutOfRangeException("status");

        }
    }

}
