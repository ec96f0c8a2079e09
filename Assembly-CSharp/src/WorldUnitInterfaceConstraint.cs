/*
 * Shows a selection marker and a hover marker for a world unit. Start instantiates both from
 * prefabs under this object, places them at the Y offset and hides them. Cursor target state
 * changes drive RefreshSelector. While a barycenter dummy is set, LateUpdate keeps both markers
 * above it.
 */
using Cyrotor.Unity.Framework;
using System;
using System.Collections;
using UnityEngine;

public class WorldUnitInterfaceConstraint : Cyrotor.Unity.Framework.Behaviour
{
	public GameObject UnitSelectorPrefab;

	public GameObject UnitOverPrefab;

	public float SelectorYOffset = 0.1f;

	private GameObject unitSelector;

	private GameObject unitOver;

	private Vector3 localPosition;

	public Empire Empire
	{
		get;
		set;
	}

	public Vector3 AnchorPosition
	{
		get;
		set;
	}

	public Transform WorldPawnBarycenterDummy
	{
		get;
		set;
	}

	public void OnCusorTargetStateChange(CursorTarget cursorTarget)
	{
		this.RefreshSelector(cursorTarget);
	}

	protected override IEnumerator Start()
	{
		this.unitSelector = (UnityEngine.Object.Instantiate(this.UnitSelectorPrefab) as GameObject);
		if (this.unitSelector == null)
		{
			// If either prefab fails to instantiate, only this component is destroyed.
			UnityEngine.Object.Destroy(this);
		}
		else
		{
			this.unitOver = (UnityEngine.Object.Instantiate(this.UnitOverPrefab) as GameObject);
			if (this.unitOver == null)
			{
				UnityEngine.Object.Destroy(this);
			}
			else
			{
				this.unitSelector.transform.parent = base.transform;
				this.unitOver.transform.parent = base.transform;
				WorldPawnInterfaceConstraint componentInChildren = base.GetComponentInChildren<WorldPawnInterfaceConstraint>();
				if (componentInChildren != null)
				{
					// Taken from the pawn's selector FX height. Nothing in this class reads it.
					this.AnchorPosition = new Vector3(0f, componentInChildren.SelectorFXHeight, 0f);
				}
				// Holds only SelectorYOffset on y. It is a local offset here and a world offset in
				// LateUpdate.
				this.localPosition = default(Vector3);
				this.localPosition.y = this.SelectorYOffset;
				this.unitSelector.transform.localPosition = this.localPosition;
				this.unitOver.transform.localPosition = this.localPosition;
				this.unitSelector.SetActive(false);
				this.unitOver.SetActive(false);
				yield break;
			}
		}
	}

	private void RefreshSelector(CursorTarget cursorTarget)
	{
		// Needs Start to have created both markers. The hover marker is hidden while the unit is
		// selected.
		this.unitSelector.gameObject.SetActive(cursorTarget.Selected);
		this.unitOver.gameObject.SetActive(cursorTarget.Highlighted && !cursorTarget.Selected);
	}

	private void LateUpdate()
	{
		if (this.WorldPawnBarycenterDummy != null)
		{
			this.unitSelector.transform.position = this.WorldPawnBarycenterDummy.transform.position + this.localPosition;
			this.unitOver.transform.position = this.WorldPawnBarycenterDummy.transform.position + this.localPosition;
		}
	}
}
