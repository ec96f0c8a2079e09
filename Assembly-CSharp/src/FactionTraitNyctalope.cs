/*
 * Start runs as a Unity coroutine that checks every empire of the current game for one trait tag,
 * then destroys either this component or its whole game object.
 */
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Simulation;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class FactionTraitNyctalope : MonoBehaviour
{
	public IEnumerator Start()
	{
		IGameService gameService = Services.GetService<IGameService>();
		if (gameService != null)
		{
			Game game = gameService.Game as Game;
			if (game != null && game.Empires != null)
			{
				for (int index = 0; index < game.Empires.Length; index++)
				{
					SimulationObjectWrapper simulationObjectWrapper = game.Empires[index];
					if (simulationObjectWrapper.SimulationObject.Tags.Contains("FactionTraitMadFairiesTheSharing"))
					{
						// An empire has the tag, so only this component is removed.
						UnityEngine.Object.DestroyImmediate(this);
						yield break;
					}
				}
			}
		}
		// Reached when no empire has the tag, or when no game service or game is available.
		UnityEngine.Object.DestroyImmediate(base.gameObject);
	}
}
