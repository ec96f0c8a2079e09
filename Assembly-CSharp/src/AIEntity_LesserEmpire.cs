/*
 * AI entity for a lesser empire: it adds an encounter layer and a quest manager layer on top of
 * the base entity's layers, and otherwise initializes exactly as the base does.
 */
using System.Collections;                                                // Line: 1
using Cyrotor.Unity.Framework;                                         // Line: 2
using Cyrotor.Unity.Game;                                              // Line: 3
using Cyrotor.Xml.Serialization;                                       // Line: 4

public class AIEntity_LesserEmpire : AIEntity                            // Line: 6
{                                                                        // Line: 7
	public AIEntity_LesserEmpire(LesserEmpire lesserEmpire) : base(lesserEmpire) // Line: 8
	{                                                                // Line: 9
	}                                                                // Line: 10

	public override IEnumerator Initialize()                         // Line: 12
	{                                                                // Line: 13
		// Only forwards the base coroutine; no lesser-empire setup happens here.
		yield return base.Initialize();
	}                                                                // Line: 34

	protected override void RegisterLayers()                         // Line: 36
	{                                                                // Line: 37
		base.RegisterLayers();                                   // Line: 38
		// Base layers are registered first, and the two lesser-empire layers follow in this order:
		// encounter, then quest manager.
		this.AddLayer(new AILayer_Encounter());                  // Line: 39
		this.AddLayer(new AILayer_QuestManager());               // Line: 40
	}                                                                // Line: 41
}                                                                        // Line: 42
