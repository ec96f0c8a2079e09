/*
 * A world sector holding a column of world patches. Unloading unloads each patch, drops the array,
 * then runs the base sector unload.
 */
using System;
using UnityEngine;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;

public class WorldColumn : WorldSector
{
	public int Index { get; set; }

	public WorldPatch[] WorldPatches { get; set; }

	public bool LastFrameVisibility;
	public int WorldTranslationCount { get; set; }

	public override void Unload()
	{
		for (int i = 0; i < WorldPatches.Length; i++)
		{
			WorldPatches[i].Unload();
		}
		WorldPatches = null;
		base.Unload();
	}
}
