/*
 * Makes an object sway and drift each frame: it turns at a speed that swings with a sine of game
 * time, and moves by offsets drawn from Perlin noise.
 */
using UnityEngine;

public class randomRotator : MonoBehaviour
{
	public bool RotateAroundOrigin = false;
	public Vector3 Axis = Vector3.up;
	public Vector3 Origin = Vector3.zero;


	public float AngularSpeed = 0.1f;
	public float AngularCyrotor = 1.2f;

	public float TranslateSpeed = 0.1f;
	public float TranslateAmplitud = 1.2f;

	// Update is called once per frame
	protected virtual void Update ()
	{
		// The sine makes the turn reverse direction periodically, with AngularCyrotor setting how
		// quickly it swings.
		float angle = Time.deltaTime * (this.AngularSpeed * (Mathf.Sin(this.AngularCyrotor * Time.time)));
		this.ApplyRotation(angle);

		// Perlin noise lies roughly between 0 and 1, so subtracting 0.5 and doubling centres each
		// offset on zero.
		float mx = Time.deltaTime * TranslateAmplitud * (Mathf.PerlinNoise(0.0f, Time.time * TranslateSpeed) - 0.5f)*2.0f;
		float my = Time.deltaTime * TranslateAmplitud * (Mathf.PerlinNoise(Time.time * TranslateSpeed, Time.time * TranslateSpeed) - 0.5f)*2.0f;
		float mz = Time.deltaTime * TranslateAmplitud * (Mathf.PerlinNoise(Time.time * TranslateSpeed, 0.0f) - 0.5f)*2.0f;

		this.transform.Translate(mx, my, mz);
	}

	private void ApplyRotation(float angle)
	{
		if (this.RotateAroundOrigin)
		{
			this.transform.RotateAround(this.Origin, this.Axis, angle);
		}
		else
		{
			this.transform.Rotate(this.Axis, angle);
		}
	}
}
