/*
 * AI player for a lesser empire. It keeps the empire given to its constructor. Its initialization
 * coroutine creates one AIEntity_LesserEmpire bound to this player and that empire, yields the
 * entity's own initialization and then adds it to AIEntities. When saving, the empire index is
 * written as an attribute, and on release the empire reference is dropped before the base release
 * runs.
 */
using System.Collections;                                                                         // Line: 1
using System.Collections.Generic;                                                                 // Line: 2
using Cyrotor.Xml;                                                                              // Line: 3
using UnityEngine;                                                                                // Line: 4

public class AIPlayer_LesserEmpire : AIPlayer                                                     // Line: 6
{                                                                                                 // Line: 7
	/// <summary>
	/// Set by the constructor and cleared in OnRelease; ToString, WriteXml and PlayerController all
	/// dereference it.
	/// </summary>
	public LesserEmpire LesserEmpire                                                          // Line: 9
	{                                                                                         // Line: 10
		get;                                                                              // Line: 11
		set;                                                                              // Line: 12
	}                                                                                         // Line: 13

	public PlayerController PlayerController                                                  // Line: 15
	{                                                                                         // Line: 16
		get                                                                               // Line: 17
		{                                                                                 // Line: 18
			// Returns the empire's AI player controller; throws NullReferenceException once
			// LesserEmpire has been cleared.
			return this.LesserEmpire.PlayerControllers.AI;                            // Line: 19
		}                                                                                 // Line: 20
	}                                                                                         // Line: 21

	public AIPlayer_LesserEmpire(LesserEmpire lesserEmpire)                                   // Line: 23
	{                                                                                         // Line: 24
		this.LesserEmpire = lesserEmpire;                                                 // Line: 25
	}                                                                                         // Line: 26

	public override string ToString()                                                         // Line: 28
	{                                                                                         // Line: 29
		// Used for text output, for example "AIPlayer: Lesser Empire 3" for an empire with Index
		// 3.
		return string.Format("AIPlayer: Lesser Empire {0}", this.LesserEmpire.Index);     // Line: 30
	}                                                                                         // Line: 31

	public override void WriteXml(XmlWriter writer)                                           // Line: 33
	{                                                                                         // Line: 34
		// Written before base.WriteXml so the attribute lands on this player's element ahead of
		// any child content the base writes.
		writer.WriteAttributeString<int>("EmpireIndex", this.LesserEmpire.Index);         // Line: 35
		base.WriteXml(writer);                                                            // Line: 36
	}                                                                                         // Line: 37

	protected override IEnumerator OnInitialize()                                             // Line: 39
	{                                                                                         // Line: 40
		// Base initialization is yielded first, before the entity is created.
		yield return base.OnInitialize();
		// The object initializer sets AIPlayer and Empire before Initialize runs, so both are
		// already in place during the entity's initialization.
		AIEntity_LesserEmpire aiEntity = new AIEntity_LesserEmpire(this.LesserEmpire)
		{
			AIPlayer = this,
			Empire = this.LesserEmpire
		};
		// The entity is added to AIEntities only after its Initialize coroutine has been yielded.
		yield return aiEntity.Initialize();
		this.AIEntities.Add(aiEntity);
	}                                                                                         // Line: 53

	protected override void OnRelease()                                                       // Line: 55
	{                                                                                         // Line: 56
		// The null check only avoids a redundant assignment; either way LesserEmpire is null when
		// base.OnRelease runs.
		if (this.LesserEmpire != null)                                                    // Line: 57
		{                                                                                 // Line: 58
			this.LesserEmpire = null;                                                 // Line: 59
		}                                                                                 // Line: 60
		// Base release runs after the empire reference is gone, so nothing it calls may use
		// LesserEmpire or PlayerController.
		base.OnRelease();                                                                 // Line: 61
	}                                                                                         // Line: 62

	protected override void OnRun()                                                           // Line: 64
	{                                                                                         // Line: 65
		// Adds nothing to the base run step.
		base.OnRun();                                                                     // Line: 66
	}                                                                                         // Line: 67
}                                                                                                 // Line: 68
