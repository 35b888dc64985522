/*
 * Plays a particle effect with matching start and end audio events on a repeating schedule, with
 * random gaps between runs. A state machine driven from Update stays Invalid until Init finds
 * three things: a ParticleSystem on this object, an AudioEmitter on it or a parent, and that
 * emitter ready. It then alternates between waiting a random gap and running an event for
 * EventDuration seconds. OnDisable parks the state at Paused, and OnEnable resumes it with a fresh
 * gap.
 */
using Cyrotor.Unity.Audio;
using UnityEngine;
using UnityEngine.Serialization;

using Diagnostics = Cyrotor.Diagnostics;

public class FxAndAudioSynchroniser : MonoBehaviour
{
	private enum FxAndAudioSynchroniserState
	{
		Invalid,
		Paused,
		WaitingForNextEvent,
		WaitingEndOfEvent
	}

	[FormerlySerializedAs("AudioEventName")]
	public string StartAudioEventName = string.Empty;

	public string EndAudioEventName = string.Empty;

	/// <summary>
	/// Upper bound passed to Random.Range for the gap between events, in seconds. With the defaults
	/// 0 and 1, a gap falls anywhere from 0 to 1.
	/// </summary>
	public float MaxTimeBetweenEvent = 1f;

	public float MinTimeBetweenEvent;

	public float EventDuration = 1f;

	private float nextEventTime = -1f;

	private ParticleSystem particleSystemFx;

	private AudioEmitter audioEmitter;

	private FxAndAudioSynchroniserState state;

    protected void Update()
    {
		// Init is retried every frame until it succeeds, so an emitter that is not ready yet only
		// delays the schedule.
		if (state == FxAndAudioSynchroniserState.Invalid && !Init())
		{
			return;
		}
		float time = Time.time;
		if (state == FxAndAudioSynchroniserState.WaitingForNextEvent)
		{
			if (time > nextEventTime)
			{
				state = FxAndAudioSynchroniserState.WaitingEndOfEvent;
				// With EventDuration 1, an event started at time 10.4 is stopped on the first
				// frame after 11.4. The next gap is then drawn from that frame's time.
				nextEventTime = time + EventDuration;
				SendStartAudioEventAndStartFx();
			}
		}
		else if (state == FxAndAudioSynchroniserState.WaitingEndOfEvent && time > nextEventTime)
		{
			SendEndAudioEventAndStopFx();
			state = FxAndAudioSynchroniserState.WaitingForNextEvent;
			nextEventTime = time + GetTimeBetweenEvent();
		}
	}

    protected void OnEnable()
    {
        nextEventTime = Time.time + GetTimeBetweenEvent();
		if (state == FxAndAudioSynchroniserState.Paused)
		{
			state = FxAndAudioSynchroniserState.WaitingForNextEvent;
		}
	}

    protected void OnDisable()
    {
        nextEventTime = -1f;
		if (state != FxAndAudioSynchroniserState.Invalid)
		{
			state = FxAndAudioSynchroniserState.Paused;
		}
	}

    private void SendStartAudioEventAndStartFx()
	{
		if (particleSystemFx != null)
		{
            // Rewinds to zero so each event replays the effect from its start.
            particleSystemFx.time = 0f;
			particleSystemFx.Play(withChildren: false);
		}
		if (StartAudioEventName != string.Empty)
		{
			audioEmitter.PlayEvent((Cyrotor.StaticString)StartAudioEventName, null);
		}
	}

	private void SendEndAudioEventAndStopFx()
	{
		if (particleSystemFx != null)
		{
			particleSystemFx.Stop(withChildren: false);
		}
		if (EndAudioEventName != string.Empty)
		{
			audioEmitter.PlayEvent((Cyrotor.StaticString)EndAudioEventName, null);
		}
	}

	private float GetTimeBetweenEvent()
	{
		float result = Random.Range(MinTimeBetweenEvent, MaxTimeBetweenEvent);
		return result;
	}

	private bool Init()
	{
		Diagnostics.Assert(state == FxAndAudioSynchroniserState.Invalid);
		if (particleSystemFx == null)
		{
			particleSystemFx = GetComponent<ParticleSystem>();
			if (particleSystemFx == null)
			{
				base.enabled = false;
				return false;
			}
			// Stops an effect that is already playing, so it emits only when the schedule starts
			// it.
			if (!particleSystemFx.isStopped)
            {
                particleSystemFx.Stop(withChildren: false);
			}
        }
		if (audioEmitter == null)
		{
			audioEmitter = GetComponent<AudioEmitter>();
			if (audioEmitter == null)
			{
				audioEmitter = GetComponentInParent<AudioEmitter>();
			}
			if (audioEmitter == null)
			{
				Diagnostics.Assert(false);
				base.enabled = false;
				return false;
			}
		}
		if (!audioEmitter.IsReady)
		{
			return false;
		}
		nextEventTime = Time.time + GetTimeBetweenEvent();
		state = FxAndAudioSynchroniserState.WaitingForNextEvent;
		return true;
	}
}
