/*
 * Keeps the timed animation events that the MecanimEventData sources hold, by animator controller,
 * layer and state name hash, and hands each emitter the events that its animator's current states
 * passed since the emitter's last call.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The store of animation events and the per-animator progress that decides which of them are due.
/// </summary>
public static class MecanimEventManager
{
	private static Dictionary<int, Dictionary<int, Dictionary<int, List<MecanimEvent>>>> loadedData = new Dictionary<int, Dictionary<int, Dictionary<int, List<MecanimEvent>>>>();

	private static Dictionary<int, Dictionary<int, AnimatorStateInfo>> lastStates = new Dictionary<int, Dictionary<int, AnimatorStateInfo>>();

	/// <summary>
	/// Replaces the events by those of the sources (copies, so the sources stay as they are).
	/// </summary>
	public static void SetEventDataSource(MecanimEventData[] dataSources)
	{
		MecanimEventManager.loadedData = new Dictionary<int, Dictionary<int, Dictionary<int, List<MecanimEvent>>>>();
		MecanimEventManager.lastStates = new Dictionary<int, Dictionary<int, AnimatorStateInfo>>();
		for (int index = 0; index < dataSources.Length; index++)
		{
			if (dataSources[index] == null || dataSources[index].Data == null)
			{
				continue;
			}
			foreach (MecanimEventData.MecanimEventDataEntry entry in dataSources[index].Data)
			{
				if (entry == null || entry.AnimatorController == null)
				{
					continue;
				}
				int controllerId = entry.AnimatorController.GetInstanceID();
				Dictionary<int, Dictionary<int, List<MecanimEvent>>> layers;
				if (!MecanimEventManager.loadedData.TryGetValue(controllerId, out layers))
				{
					layers = new Dictionary<int, Dictionary<int, List<MecanimEvent>>>();
					MecanimEventManager.loadedData.Add(controllerId, layers);
				}
				Dictionary<int, List<MecanimEvent>> states;
				if (!layers.TryGetValue(entry.Layer, out states))
				{
					states = new Dictionary<int, List<MecanimEvent>>();
					layers.Add(entry.Layer, states);
				}
				List<MecanimEvent> events;
				if (!states.TryGetValue(entry.StateNameHash, out events))
				{
					events = new List<MecanimEvent>();
					states.Add(entry.StateNameHash, events);
				}
				events.AddRange(new MecanimEventData.MecanimEventDataEntry(entry).Events);
			}
		}
	}

	/// <summary>
	/// Adds to the list the events of each layer's current state whose time the state passed since the last call
	/// for this animator (from the state's start when it has just been entered), loops included, and whose
	/// condition holds; each event carries the context it was raised in.
	/// </summary>
	public static void GetEvents(List<MecanimEvent> events, int animatorControllerId, Animator animator)
	{
		Dictionary<int, Dictionary<int, List<MecanimEvent>>> layers;
		if (!MecanimEventManager.loadedData.TryGetValue(animatorControllerId, out layers))
		{
			return;
		}
		int animatorId = animator.GetInstanceID();
		Dictionary<int, AnimatorStateInfo> lastLayerStates;
		if (!MecanimEventManager.lastStates.TryGetValue(animatorId, out lastLayerStates))
		{
			lastLayerStates = new Dictionary<int, AnimatorStateInfo>();
			MecanimEventManager.lastStates.Add(animatorId, lastLayerStates);
		}
		for (int layer = 0; layer < animator.layerCount; layer++)
		{
			AnimatorStateInfo current = animator.GetCurrentAnimatorStateInfo(layer);
			AnimatorStateInfo last;
			// A state just entered counts from a hair before its start, so an event at time 0 is due too.
			float lastTime = (lastLayerStates.TryGetValue(layer, out last) && last.nameHash == current.nameHash) ? last.normalizedTime : -float.Epsilon;
			lastLayerStates[layer] = current;
			Dictionary<int, List<MecanimEvent>> states;
			List<MecanimEvent> stateEvents;
			if (!layers.TryGetValue(layer, out states) || !states.TryGetValue(current.nameHash, out stateEvents))
			{
				continue;
			}
			for (int index = 0; index < stateEvents.Count; index++)
			{
				MecanimEvent mecanimEvent = stateEvents[index];
				// Due when a loop of the state reached the event's time: some k with lastTime < k + time <= current.
				if (Mathf.FloorToInt(current.normalizedTime - mecanimEvent.NormalizedTime) <= Mathf.FloorToInt(lastTime - mecanimEvent.NormalizedTime))
				{
					continue;
				}
				if (mecanimEvent.Condition != null && !mecanimEvent.Condition.Test(animator))
				{
					continue;
				}
				MecanimEvent.EventContext context = new MecanimEvent.EventContext();
				context.ControllerId = animatorControllerId;
				context.Layer = layer;
				context.StateHash = current.nameHash;
				context.TagHash = current.tagHash;
				context.Current = mecanimEvent;
				mecanimEvent.SetContext(context);
				events.Add(mecanimEvent);
			}
		}
	}
}
