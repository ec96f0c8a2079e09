/*
 * Empire subtype for lesser factions: it reports 0 for Bits, takes its localized name from its
 * faction, and adds defense, treasury and transportation agencies after the ones the base Empire
 * creates.
 */
using System;
using Cyrotor;                                                                         // Line: 1
using Cyrotor.Unity.Framework;                                                         // Line: 2
using Cyrotor.Unity.Game;                                                              // Line: 3
using Cyrotor.Unity.Session;                                                           // Line: 4

public class LesserEmpire : Empire                                                       // Line: 6
{                                                                                        // Line: 7
	/// <summary>
	/// Always 0 for a lesser empire, whatever the base would return.
	/// </summary>
	public override int Bits                                                         // Line: 9
	{                                                                                // Line: 10
		get                                                                      // Line: 12
		{                                                                        // Line: 13
			return 0;                                                        // Line: 14
		}                                                                        // Line: 15
	}                                                                                // Line: 16

	public override string LocalizedName                                             // Line: 18
	{                                                                                // Line: 19
		get                                                                      // Line: 21
		{                                                                        // Line: 22
			// A faction is required; without one, the getter throws NullReferenceException with an
			// explanatory message instead of returning a name.
			if (this.Faction == null)                                        // Line: 23
			{                                                                // Line: 24
				throw new NullReferenceException("Faction must be set before getting the lesser empire's localized name.");
			}                                                                // Line: 26
			// The lesser empire has no name of its own here: it shows its faction's localized
			// name.
			return this.Faction.LocalizedName;                               // Line: 27
		}                                                                        // Line: 28
	}                                                                                // Line: 29

	/// <summary>
	/// Name, faction and color go straight to the base Empire constructor; nothing else is set
	/// here.
	/// </summary>
	public LesserEmpire(StaticString name, Faction faction, int color) : base(name, faction, color) // Line: 31
	{                                                                                // Line: 32
	}                                                                                // Line: 33

	/// <summary>
	/// Available only to this class and its subclasses; it sets nothing beyond what the base
	/// parameterless constructor sets.
	/// </summary>
	protected LesserEmpire()                                                         // Line: 35
	{                                                                                // Line: 36
	}                                                                                // Line: 37

	protected override void CreateAgencies()                                         // Line: 39
	{                                                                                // Line: 40
		// Base agencies are created first; the three added here follow them in this order.
		base.CreateAgencies();                                                   // Line: 41
		this.AddAgency(new DepartmentOfDefense(this));                           // Line: 42
		this.AddAgency(new DepartmentOfTheTreasury(this));                       // Line: 43
		// Each agency is constructed with this empire as its argument.
		this.AddAgency(new DepartmentOfTransportation(this));                    // Line: 44
	}                                                                                // Line: 45
}                                                                                        // Line: 46
