/*
 * Turns an object about its Y axis by an angle chosen from an integer that callers derive from a
 * grid position, either on its own transform or on a matrix. GetAngle maps that integer into the
 * span from MinimalRandomAngle to MaximalRandomAngle, snapped to AngleStep when one is set. The
 * nested class repeats the matrix path with copied settings, so it needs no component.
 */
using UnityEngine;
using Cyrotor.Unity.Framework;

public class StartWithRandomRotation : StartWithTransformation
{
	public float MinimalRandomAngle;
	public float AngleStep;

	public float MaximalRandomAngle = 360.0f;

	public override void ApplyTransformation(int randomValue, WorldPosition worldPosition)
	{
		float r = GetAngle(randomValue, this.MinimalRandomAngle, this.MaximalRandomAngle, this.AngleStep);

		Quaternion rotation = Quaternion.Euler(0.0f, r, 0.0f);
		
		// Multiplying keeps the rotation already on the object and adds the yaw on top of it.
		this.transform.localRotation *= rotation;
	}

	public override Matrix4x4 ApplyTransformationToMatrix(int randomValue, Matrix4x4 matrix)
	{
		float r = StartWithRandomRotation.GetAngle(randomValue, this.MinimalRandomAngle, this.MaximalRandomAngle, this.AngleStep);

		Vector3 scale = new Vector3(1.0f, 1.0f, 1.0f);
		Quaternion rotation = Quaternion.Euler(0.0f, r, 0.0f);

		// The rotation multiplies from the left, so it is applied after the given matrix and also
		// turns that matrix's translation about the origin.
		return Matrix4x4.TRS(Vector3.zero, rotation, scale) * matrix;
	}

	/// <summary>
	/// Retourne une rotation Y en fonction de paramètres fourni.
	/// </summary>
	/// <param name="randomValue">Une valeur généralement dépendante de la position.</param>
	/// <param name="minimalRandomAngle">l'angle minimal.</param>
	/// <param name="maximalRandomAngle">L'angle maximal.</param>
	/// <param name="angleStep">Step de l'angle max.</param>
	public static float GetAngle(int randomValue, float minimalRandomAngle, float maximalRandomAngle, float angleStep)
	{
		float diffAngle = maximalRandomAngle - minimalRandomAngle;

		// Equation classique modulo a+n*b
		float angle = 0.0f;
		if(angleStep == 0.0f) 
		{
			// Without a step the angle runs continuously: min 0, max 360, randomValue 400 gives 0
			// + 400 % 360 = 40.
			angle = minimalRandomAngle + (randomValue % diffAngle);
		}
		else
		{
			// With a step the span is cut into whole steps and the value picks one: min 0, max
			// 360, step 90 gives 4 steps, so randomValue 7 gives 0 + (7 % 4) * 90 = 270.
			int intAngleStep = Mathf.FloorToInt(diffAngle / angleStep);
			// ex: min = 100, incrément = 45, max = 550
			// diffAngle = 450
			// intAngleStep = floor(450/45) = 10

			// base100, incr45, min100
			// 100 + (randomValue % 10) * 45

			angle = minimalRandomAngle + (randomValue % intAngleStep) * angleStep;
		}

		return angle;
	}



	public override StartWithTransformation.StartWithTransformationNotABehaviour CreateStartWithTransformationNotABehaviourInstance()
	{
		return new StartWithRandomRotationNotABehaviour(this.MinimalRandomAngle, this.MaximalRandomAngle, this.AngleStep);
	}


	public class StartWithRandomRotationNotABehaviour : StartWithTransformation.StartWithTransformationNotABehaviour 
	{
		private float minimalRandomAngle;
		private float angleStep;
		private float maximalRandomAngle = 360.0f;

		public StartWithRandomRotationNotABehaviour(float minimalRandomAngle, float maximalRandomAngle, float angleStep)
		{
			this.minimalRandomAngle = minimalRandomAngle;
			this.maximalRandomAngle = maximalRandomAngle;
			this.angleStep = angleStep;
		}

		public override Matrix4x4 ApplyTransformationToMatrix(int randomValue, Matrix4x4 matrix, WorldPosition worldPosition)
		{
			float r = StartWithRandomRotation.GetAngle(randomValue, this.minimalRandomAngle, this.maximalRandomAngle, this.angleStep);

			Vector3 scale = new Vector3(1.0f, 1.0f, 1.0f);
			Quaternion rotation = Quaternion.Euler(0.0f, r, 0.0f);

			return Matrix4x4.TRS(Vector3.zero, rotation, scale) * matrix;
		}
	}
}
