/*
 * Immutable event data naming a tradable category and the tradables in a collection change; the
 * enumerable is stored as given.
 */
using System;
using System.Collections.Generic;

public class TradableCollectionChangeEventArgs : EventArgs
{
    public TradableCollectionChangeEventArgs(string tradableCategory, IEnumerable<ITradable> tradables)
    {
        this.TradableCategory = tradableCategory;
        this.Tradables = tradables;
    }

    public string TradableCategory { get; private set; }

    public IEnumerable<ITradable> Tradables { get; private set; }
}
