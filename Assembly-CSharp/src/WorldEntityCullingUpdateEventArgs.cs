/*
 * Carries no data. Listeners read visible entities from the sender instead.
 */
using System;

public class WorldEntityCullingUpdateEventArgs : EventArgs
{
}
