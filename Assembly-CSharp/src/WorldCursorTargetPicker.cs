/*
 * Stands in for the engine's physics pick, which the engine stand-in does not have: the cursor targets under the mouse
 * are the world view's shown targets that stand on the tile that the world cursor's mouse pick highlights, where the
 * engine's ray would meet their colliders. The world view made in code (ViewManager.CreateView) carries it.
 */
using System;
using Cyrotor.Unity.Framework;
using UnityEngine;

/// <summary>
/// Hovers, through the cursor service, the world targets that stand on the tile the world cursor highlights.
/// </summary>
public class WorldCursorTargetPicker : MonoBehaviour
{
	private void Awake()
	{
		WorldCursor.HighlightedWorldPositionChange += this.WorldCursor_HighlightedWorldPositionChange;
	}

	private void OnDestroy()
	{
		WorldCursor.HighlightedWorldPositionChange -= this.WorldCursor_HighlightedWorldPositionChange;
	}

	private void WorldCursor_HighlightedWorldPositionChange(object sender, HighlightedWorldPositionChangeEventArgs e)
	{
		Cyrotor.Unity.View.CursorManager cursorManager = Services.GetService<Cyrotor.Unity.View.ICursorTargetService>() as Cyrotor.Unity.View.CursorManager;
		if (cursorManager != null)
		{
			cursorManager.Hover(Array.FindAll(base.GetComponentsInChildren<Cyrotor.Unity.View.CursorTarget>(false), target => target is IWorldPositionable && ((IWorldPositionable)target).WorldPosition == e.WorldPosition));
		}
	}
}
