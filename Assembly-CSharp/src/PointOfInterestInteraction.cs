/*
 * Tracks interaction state for one point of interest: a bit field whose changes are announced
 * through an event, and per-empire counters that lock named interactions. Locks are
 * reference-counted, so each AddInteractionLock needs a matching RemoveInteractionLock before
 * IsLocked returns false again. The outer dictionary maps an empire index to a dictionary from
 * interaction name to lock count.
 */
using Cyrotor.Xml;
using Cyrotor.Xml.Serialization;
using System;
using System.Collections.Generic;

public class PointOfInterestInteraction
{
    private int bits;

    /// <summary>
    /// An inner dictionary may be null, so every method below checks for that before indexing into
    /// it.
    /// </summary>
    public Dictionary<int, Dictionary<string, int>> InteractionLockCount = new Dictionary<int, Dictionary<string, int>>();

    public event EventHandler<PointOfInterestInteractionChangeEventArgs> PointOfInterestInteractionChange;

    public int Bits
    {
        get
        {
            return this.bits;
        }
        set
        {
            // Assigning the value it already holds raises no event.
            if (this.bits != value)
            {
                this.bits = value;
                this.OnInteractionBitsChange(new PointOfInterestInteractionChangeEventArgs(this.bits));
            }
        }
    }

    public bool IsLocked(int empireIndex, string interactionName)
    {
        if (!this.InteractionLockCount.ContainsKey(empireIndex))
        {
            return false;
        }

        // A missing empire, a null inner dictionary or a missing name all count as unlocked.
        if (this.InteractionLockCount[empireIndex] == null || !this.InteractionLockCount[empireIndex].ContainsKey(interactionName))
        {
            return false;
        }

        return this.InteractionLockCount[empireIndex][interactionName] > 0;
    }

    public void AddInteractionLock(int empireIndex, string interactionName)
    {
        if (!this.InteractionLockCount.ContainsKey(empireIndex))
        {
            this.InteractionLockCount.Add(empireIndex, null);
        }

        if (this.InteractionLockCount[empireIndex] == null)
        {
            this.InteractionLockCount[empireIndex] = new Dictionary<string, int>();
        }

        if (!this.InteractionLockCount[empireIndex].ContainsKey(interactionName))
        {
            this.InteractionLockCount[empireIndex].Add(interactionName, 0);
        }

        // Two adds for empire 2 on the same name give a count of 2; after one remove the
        // interaction is still locked.
        this.InteractionLockCount[empireIndex][interactionName]++;
    }

    public void RemoveInteractionLock(int empireIndex, string interactionName)
    {
        if (!this.InteractionLockCount.ContainsKey(empireIndex))
        {
            return;
        }

        if (this.InteractionLockCount[empireIndex] == null)
        {
            return;
        }

        if (!this.InteractionLockCount[empireIndex].ContainsKey(interactionName))
        {
            return;
        }

        // The count never goes below zero, so extra removes are ignored rather than offsetting a
        // later add.
        if (this.InteractionLockCount[empireIndex][interactionName] <= 0)
        {
            return;
        }

        this.InteractionLockCount[empireIndex][interactionName]--;
    }

    protected virtual void OnInteractionBitsChange(PointOfInterestInteractionChangeEventArgs e)
    {
        if (this.PointOfInterestInteractionChange != null)
        {
            this.PointOfInterestInteractionChange(this, e);
        }
    }
}
