/*
 * Looks up the WorldBattleUnit on this object's parent when the alteration is added, and passes
 * every event on unchanged.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using UnityEngine;

public class Alteration_Hit : Alteration
{
	protected WorldBattleUnit worldBattleUnit;

	private readonly StaticString name = new StaticString("Alteration_Hit");

	public override StaticString Name
	{
		get
		{
			return name;
		}
	}

	public override void OnAlterationAdded()
	{
		base.OnAlterationAdded();
		// Without a parent, the unit reference stays null.
		if (base.gameObject.transform.parent != null)
		{
			worldBattleUnit = base.gameObject.transform.parent.GetComponent<WorldBattleUnit>();
		}
	}

	public override Response HandleEvent(StaticString eventName, params object[] parameters)
	{
		return Response.Pass;
	}
}
