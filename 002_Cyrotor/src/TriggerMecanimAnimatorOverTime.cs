/*
 * Fires an Animator trigger over and over at random intervals between MinTimeBetweenEvent and
 * MaxTimeBetweenEvent seconds. Start checks the settings, disabling the component on bad values,
 * hashes the event name and gives the first event a random phase. Update fires the trigger when
 * the event time falls within the current frame and then schedules the next one. If the event time
 * is already past, Update reschedules without firing.
 */
using System;
using UnityEngine;
using Cyrotor;

[RequireComponent(typeof(Animator))]
public class TriggerMecanimAnimatorOverTime : MonoBehaviour
{
	public string EventName;

	public float MinTimeBetweenEvent = 5.0f;

	public float MaxTimeBetweenEvent = 25.0f;

	/// <summary>
	/// Shared by all instances and seeded once, from the frame count of the first Start that runs.
	/// </summary>
	private static System.Random random;

	private Animator animator;

	private int eventId;

	private float nextEventTime = -1.0f;

	public void Start()
	{

		this.animator = this.GetComponent<Animator>();
		if(this.animator == null)
		{
			Diagnostics.LogError("Unable to find a Animator component in {0}", new object[] { this.name });
			this.enabled = false;
		}

		if(this.EventName == string.Empty)
		{
			Diagnostics.LogError("EventName is not defined in {0}", new object[] { this.name });
			this.enabled = false;
		}

		if(this.MinTimeBetweenEvent <= 0.0f)
		{
			Diagnostics.LogError("MinTimeBetweenEvent = {0} should be > 0 in {1}", new object[] { this.MinTimeBetweenEvent, this.name });
			this.enabled = false;
		}

		if(this.MaxTimeBetweenEvent <= this.MinTimeBetweenEvent)
		{
			Diagnostics.LogError("MaxTimeBetweenEvent = {0} should be > MinTimeBetweenEvent = {1} in {2}", new object[] { this.MaxTimeBetweenEvent, this.MinTimeBetweenEvent, this.name });
			this.enabled = false;
		}

		if(random == null)
		{
			/// we should start at the loading time !!
			random = new System.Random(Time.frameCount);
		}

		this.eventId = Animator.StringToHash(this.EventName);

		var currentTime = Time.time;
		// Starting half an average interval in the past and stepping forward by random intervals
		// gives each instance a random phase. Example: with min 5 and max 25 at time 100, this
		// starts at 85 and adds steps of 5 to 25 seconds until reaching 100 or later.
		this.nextEventTime = currentTime - (this.MaxTimeBetweenEvent+this.MinTimeBetweenEvent)*0.5f;
		while (this.nextEventTime < currentTime)
		{
			this.nextEventTime += this.GetRandomTime();
		}
	}

	public void Update()
	{
		float currentTime = Time.time;
		float futurTime = currentTime + Time.deltaTime;
		if (futurTime > this.nextEventTime)
		{
			// The event time falls inside this frame, so the trigger fires once and the next event
			// is one random interval later.
			if (currentTime <= this.nextEventTime)
			{
				this.animator.SetTrigger(this.eventId);
				var randomTime = this.GetRandomTime();
				this.nextEventTime += randomTime;
			}
			else
			{
				/// Rather than iterating on multiple randomized time span integration
				/// we do a single deterministic primitive.
				float deltaTime = (this.MaxTimeBetweenEvent+this.MinTimeBetweenEvent)*0.5f;

				Diagnostics.Assert((deltaTime > 0.0f));
				// Reached when the event time is already in the past, for instance after a long
				// frame, and no trigger fires here. Example: with an average of 15, now 200 and
				// next 160, the distance is 40, k is 2 and the remainder is 10. The next time
				// restarts at 190 and then steps forward randomly past 200.
				float timeDistanceFromLastEvent = currentTime - nextEventTime;
				// according to i = timeDistanceFromLastEvent
				//            0 < i < deltatime -> return 0
				//      deltatime < i < 2*deltatime -> return 1
				//    2*deltatime < i < 3*deltatime -> return 2
				double k = Math.Floor(timeDistanceFromLastEvent/deltaTime);
				float kTime = timeDistanceFromLastEvent - (float)k * deltaTime; //modulo

				nextEventTime = currentTime - kTime;
				while (this.nextEventTime < currentTime)
				{
					this.nextEventTime += this.GetRandomTime();
				}
			}
		}
	}

	private float GetRandomTime()
	{
		// The result is uniform in [Min, Max); the while loops above rely on it being positive to
		// terminate.
		float result = (float)random.NextDouble()*Math.Max(0.0f, this.MaxTimeBetweenEvent - this.MinTimeBetweenEvent) + this.MinTimeBetweenEvent;

		// Avoid infinite loops
		Diagnostics.Assert((result > 0.0f));

		return result;
	}

}
