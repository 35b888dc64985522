using UnityEngine;

/// <summary>
/// Base of the GUI's animations: over Duration seconds (after Delay) a modifier moves a value of
/// its element from its start to its end, or back from the end to the start when started in
/// reverse. Reset and ResetToEnd stop it at either end.
/// </summary>
[RequireComponent(typeof(AgeTransform))]
public abstract class AgeModifier : MonoBehaviour
{
	public float Duration = 0.25f;

	public float Delay;

	/// <summary>
	/// Time spent in the animation, in seconds, the delay included.
	/// </summary>
	public float CurrentTime;

	private AgeTransform ageTransform;

	public AgeTransform AgeTransform
	{
		get
		{
			if (this.ageTransform == null)
			{
				this.ageTransform = this.GetComponent<AgeTransform>();
			}

			return this.ageTransform;
		}
	}

	public bool IsRunning { get; private set; }

	/// <summary>
	/// Whether the animation runs from the end to the start.
	/// </summary>
	public bool IsReversed { get; private set; }

	public virtual void StartAnimation()
	{
		this.IsReversed = false;
		this.CurrentTime = 0f;
		this.IsRunning = true;
		this.Apply(0f);
	}

	public virtual void StartAnimationReverse()
	{
		this.IsReversed = true;
		this.CurrentTime = 0f;
		this.IsRunning = true;
		this.Apply(1f);
	}

	public virtual void Reset()
	{
		this.IsRunning = false;
		this.CurrentTime = 0f;
		this.Apply(0f);
	}

	public virtual void ResetToEnd()
	{
		this.IsRunning = false;
		this.CurrentTime = this.Delay + this.Duration;
		this.Apply(1f);
	}

	/// <summary>
	/// The control of the element changed its interaction state.
	/// </summary>
	public virtual void OnInteractionChange(AgeControl.AgeControlInteractionState interactionState)
	{
	}

	/// <summary>
	/// Sets the animated value at the ratio (0 the start, 1 the end).
	/// </summary>
	protected abstract void Apply(float ratio);

	/// <summary>
	/// Moves the animation on by the frame's time.
	/// </summary>
	protected virtual void Update()
	{
		if (!this.IsRunning)
		{
			return;
		}

		this.CurrentTime += Time.deltaTime;
		float time = this.CurrentTime - this.Delay;
		if (time < 0f)
		{
			return;
		}

		float ratio = (this.Duration > 0f) ? Mathf.Clamp01(time / this.Duration) : 1f;
		this.Apply(this.IsReversed ? (1f - ratio) : ratio);
		if (ratio >= 1f)
		{
			this.IsRunning = false;
		}
	}
}
