/*
 * Holds, on a component, the timed events for each animator controller, layer and state name hash.
 */
using System;
using UnityEngine;
public class MecanimEventData : MonoBehaviour
{
	[Serializable]
	public class MecanimEventDataEntry
	{
		public UnityEngine.Object AnimatorController;
		public int Layer;
		public int StateNameHash;
		public MecanimEvent[] Events;
		public MecanimEventDataEntry()
		{
			this.Events = new MecanimEvent[0];
		}
		/// <summary>
		/// Deep-copies an entry: each event is rebuilt with MecanimEvent's copy constructor, and a
		/// null event array becomes an empty one.
		/// </summary>
		public MecanimEventDataEntry(MecanimEventData.MecanimEventDataEntry other)
		{
			this.AnimatorController = other.AnimatorController;
			this.Layer = other.Layer;
			this.StateNameHash = other.StateNameHash;
			if (other.Events == null)
			{
				this.Events = new MecanimEvent[0];
				return;
			}
			this.Events = new MecanimEvent[other.Events.Length];
			for (int i = 0; i < this.Events.Length; i++)
			{
				this.Events[i] = new MecanimEvent(other.Events[i]);
			}
		}
	}
	public MecanimEventData.MecanimEventDataEntry[] Data;
	public UnityEngine.Object LastEdit;
	
}
