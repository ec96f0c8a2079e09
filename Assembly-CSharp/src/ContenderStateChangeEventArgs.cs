/*
 * Event data naming a contender together with the contender state reported with the change.
 */
using System;

public class ContenderStateChangeEventArgs : EventArgs
{
    public ContenderStateChangeEventArgs(Contender contender, ContenderState contenderState)
    {
        this.Contender = contender;
        this.ContenderState = contenderState;
    }

    public Contender Contender { get; private set; }

    public ContenderState ContenderState { get; private set; }
}
