/*
 * Marks the tile a selected battle unit is targeting during an encounter. On activation a marker
 * is instantiated, hidden, from a Resources prefab. It is moved under the tile's world patch and
 * shown whenever the selection has a valid targeted position, and it is destroyed on deactivation.
 */
using Cyrotor;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.View;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
public class EncounterBattleWorldCursor : EncounterWorldCursor
{
	private GameObject unitSelectionGameObject;//一般的选择游戏体

	public EncounterBattleWorldCursor()
	{
	}

	protected override void OnCursorActivate(params object[] parameters)
	{
		base.OnCursorActivate(parameters);
		GameObject original = Resources.Load("Prefabs/Encounters/EncounterBattleWorldCursor_UnitTarget") as GameObject;
		this.unitSelectionGameObject = (UnityEngine.Object.Instantiate(original) as GameObject);
		if (this.unitSelectionGameObject == null)
		{
			return;
		}
		this.unitSelectionGameObject.SetActive(false);
	}

	protected override void OnCursorDeactivate()
	{
		if (this.unitSelectionGameObject != null)
		{
			UnityEngine.Object.Destroy(this.unitSelectionGameObject);
		}
		// Selection and the target service's selection are cleared before the base deactivation
		// runs.
		base.Selection = null;
		base.CursorTargetService.Select(null);
		base.OnCursorDeactivate();
	}

	protected override void OnSelectionChanged(Cyrotor.Unity.View.CursorTarget[] cursorTargets, List<Cyrotor.Unity.View.CursorTarget> selectedCursorTarget)
	{
		// The marker is shown only when a positioning service exists, the selection carries a
		// WorldBattleUnit and its targeted position is valid; in every other case it is detached
		// and hidden.
		base.OnSelectionChanged(cursorTargets, selectedCursorTarget);
		if (this.unitSelectionGameObject != null)
		{
			WorldBattleUnit worldBattleUnit = null;
			if (base.Selection != null)
			{
                worldBattleUnit = base.Selection.GetComponent<WorldBattleUnit>();
			}
			if (base.GlobalPositionningService != null && worldBattleUnit != null && worldBattleUnit.EncounterUnit.TargetedPosition.IsValid)
			{
				WorldPatch worldPatch = base.GlobalPositionningService.GetWorldPatch(worldBattleUnit.EncounterUnit.TargetedPosition);
				Vector3 position = base.GlobalPositionningService.Get3DPosition(worldBattleUnit.EncounterUnit.TargetedPosition);
				this.unitSelectionGameObject.transform.parent = worldPatch.transform;
				this.unitSelectionGameObject.transform.position = position;
				this.unitSelectionGameObject.SetActive(true);
                return;
			}
            this.unitSelectionGameObject.transform.parent = null;
			this.unitSelectionGameObject.SetActive(false);
		}
	}
}
