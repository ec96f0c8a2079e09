/*
 * Creates and initializes one AIEntity_MinorEmpire for each registered minor empire when the
 * player initializes, so every RegisterMinorEmpire call must come before OnInitialize; release
 * clears the list.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using System.Collections;
using System.Collections.Generic;

public class AIPlayer_MinorEmpire : AIPlayer
{
#region private fields

	List<MinorEmpire> minorEmpires = new List<MinorEmpire>();

#endregion
	public AIPlayer_MinorEmpire()
	{

	}

	public void RegisterMinorEmpire(MinorEmpire minorEmpire)
	{
		this.minorEmpires.Add(minorEmpire);
	}

	protected override IEnumerator OnInitialize()
	{
		yield return base.OnInitialize();

		for (int index = 0; index < this.minorEmpires.Count; index++)
		{
			var roaming = new AIEntity_MinorEmpire(this.minorEmpires[index])
						  {
					AIPlayer = this
				};
			// Each entity finishes initializing before it is added to AIEntities.
			yield return roaming.Initialize();
			this.AIEntities.Add(roaming);
		}
	}

	protected override void OnRelease()
	{
		base.OnRelease();
		this.minorEmpires.Clear();
	}
}
