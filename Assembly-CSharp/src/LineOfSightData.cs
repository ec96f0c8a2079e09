/*
 * Holds the visibility arcs used for line-of-sight checks.
 */
using Cyrotor.Unity.Math;
using System.Collections.Generic;

public class LineOfSightData
{
    public readonly LinkedList<Arc> Arcs = new LinkedList<Arc>();
}
