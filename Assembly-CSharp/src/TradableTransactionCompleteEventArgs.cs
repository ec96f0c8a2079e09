/*
 * Event data carrying the trade transaction that has completed, set once at construction.
 */
using System;

public class TradableTransactionCompleteEventArgs : EventArgs
{
    public TradableTransactionCompleteEventArgs(TradableTransaction tradableTransaction)
    {
        this.Transaction = tradableTransaction;
    }

    public TradableTransaction Transaction { get; private set; }
}
