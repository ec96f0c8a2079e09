/*
 * Component holding two public settings for unit movement effects: EmiterCount and PlayFrequence.
 */
using System.Diagnostics;
using System.Runtime;
using UnityEngine;
using Debug = System.Diagnostics.Debug;

public class UnitMoveFxSettings : Cyrotor.Unity.Framework.Behaviour
{
	public int EmiterCount;

	public float PlayFrequence;
}
