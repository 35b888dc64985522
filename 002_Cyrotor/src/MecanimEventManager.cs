using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

/// <summary>
/// Holds the animation events set up in the scene (the MecanimEventData components that the setup helper
/// hands over) and tells each emitter, frame after frame, which of them its animator has just passed:
/// an event of a state fires when the state's normalized time reaches the event's time (once a loop), if
/// its condition holds on the animator's parameters.
/// </summary>
public static class MecanimEventManager
{
	/// <summary>
	/// The events by animator controller (instance id), then layer, then state (name hash).
	/// </summary>
	private static Dictionary<int, Dictionary<int, Dictionary<int, List<MecanimEvent>>>> eventsByController = new Dictionary<int, Dictionary<int, Dictionary<int, List<MecanimEvent>>>>();

	/// <summary>
	/// The state each layer of an animator was in, and its normalized time, when its events were last read.
	/// </summary>
	private static ConditionalWeakTable<Animator, Dictionary<int, LayerState>> lastLayerStates = new ConditionalWeakTable<Animator, Dictionary<int, LayerState>>();

	/// <summary>
	/// Replaces the events known with those of the data sources; entries without a controller are skipped.
	/// </summary>
	public static void SetEventDataSource(MecanimEventData[] dataSources)
	{
		Dictionary<int, Dictionary<int, Dictionary<int, List<MecanimEvent>>>> table = new Dictionary<int, Dictionary<int, Dictionary<int, List<MecanimEvent>>>>();
		foreach (MecanimEventData dataSource in dataSources)
		{
			if (dataSource == null || dataSource.Data == null)
			{
				continue;
			}

			foreach (MecanimEventData.MecanimEventDataEntry entry in dataSource.Data)
			{
				if (entry == null || entry.AnimatorController == null || entry.Events == null)
				{
					continue;
				}

				Dictionary<int, Dictionary<int, List<MecanimEvent>>> layers;
				int controllerId = entry.AnimatorController.GetInstanceID();
				if (!table.TryGetValue(controllerId, out layers))
				{
					layers = new Dictionary<int, Dictionary<int, List<MecanimEvent>>>();
					table.Add(controllerId, layers);
				}

				Dictionary<int, List<MecanimEvent>> states;
				if (!layers.TryGetValue(entry.Layer, out states))
				{
					states = new Dictionary<int, List<MecanimEvent>>();
					layers.Add(entry.Layer, states);
				}

				List<MecanimEvent> stateEvents;
				if (!states.TryGetValue(entry.NameHash, out stateEvents))
				{
					stateEvents = new List<MecanimEvent>();
					states.Add(entry.NameHash, stateEvents);
				}

				stateEvents.AddRange(entry.Events);
			}
		}

		MecanimEventManager.eventsByController = table;
		MecanimEventManager.lastLayerStates = new ConditionalWeakTable<Animator, Dictionary<int, LayerState>>();
	}

	/// <summary>
	/// Adds to the list the events that the animator (playing the controller) has passed since the last
	/// call: each a copy holding its context (controller, layer, state).
	/// </summary>
	public static void GetEvents(List<MecanimEvent> events, int animatorControllerId, Animator animator)
	{
		Dictionary<int, Dictionary<int, List<MecanimEvent>>> layers;
		if (animator == null || !MecanimEventManager.eventsByController.TryGetValue(animatorControllerId, out layers))
		{
			return;
		}

		Dictionary<int, LayerState> lastStates = MecanimEventManager.lastLayerStates.GetValue(animator, key => new Dictionary<int, LayerState>());
		for (int layer = 0; layer < animator.layerCount; layer++)
		{
			AnimatorStateInfo stateInfo = animator.GetCurrentAnimatorStateInfo(layer);
			LayerState current = new LayerState(stateInfo.nameHash, stateInfo.normalizedTime);
			LayerState last;
			bool entered = !lastStates.TryGetValue(layer, out last) || last.StateHash != current.StateHash || current.NormalizedTime < last.NormalizedTime;
			lastStates[layer] = current;

			Dictionary<int, List<MecanimEvent>> states;
			List<MecanimEvent> stateEvents;
			if (!layers.TryGetValue(layer, out states) || !states.TryGetValue(current.StateHash, out stateEvents))
			{
				continue;
			}

			float from = entered ? 0f : last.NormalizedTime;
			for (int index = 0; index < stateEvents.Count; index++)
			{
				MecanimEvent stateEvent = stateEvents[index];
				if (!MecanimEventManager.IsPassed(stateEvent.NormalizedTime, from, entered, current.NormalizedTime) || !stateEvent.Condition.Test(animator))
				{
					continue;
				}

				MecanimEvent passedEvent = new MecanimEvent(stateEvent);
				passedEvent.SetContext(new MecanimEvent.EventContext
				{
					ControllerId = animatorControllerId,
					Layer = layer,
					StateHash = current.StateHash
				});
				events.Add(passedEvent);
			}
		}
	}

	/// <summary>
	/// Whether the event's time, in some loop of the state (time + loop count), lies after the time
	/// reached before (or at it, when the state has just been entered) and up to the time reached now.
	/// </summary>
	private static bool IsPassed(float eventTime, float from, bool includeFrom, float to)
	{
		float loop = Math.Max(0f, (float)Math.Floor(from - eventTime));
		float time = loop + eventTime;
		if (time < from || (time == from && !includeFrom))
		{
			time += 1f;
		}

		return time <= to;
	}

	private struct LayerState
	{
		public LayerState(int stateHash, float normalizedTime)
		{
			this.StateHash = stateHash;
			this.NormalizedTime = normalizedTime;
		}

		public int StateHash { get; private set; }

		public float NormalizedTime { get; private set; }
	}
}
