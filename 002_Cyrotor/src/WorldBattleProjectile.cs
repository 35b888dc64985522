/*
 * Moves a projectile effect along a Bezier path at a speed scaled per arc and fades its tinted
 * particle materials over the last part of the path. At the end it raises ProjectileHit and
 * destroys itself. Init must run before the first Update, because Update reads the spline, the arc
 * and the materials that Init sets up. Start caches the transform used for positioning.
 */
using System;
using Cyrotor;
using Cyrotor.Math;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class WorldBattleProjectile : Cyrotor.Unity.Framework.Behaviour
{
	public event EventHandler ProjectileHit;


	public float ProgressionRatioBeforeFadeOut { get; private set; }
	public float SpeedMax { get; private set; }

	private BezierPathDetailed MotionSpline { get; set; }
	private float DistanceOnMotionSpline { get; set; }
	private BezierPathDetailed.ArcData CurrentMotionSplineArc { get; set; }

	private List<Material> projectileMaterials;
	private Transform projectileTransform;
	private bool isMoving;


	/// <summary>
	/// Keeps only materials that have _TintColor, since SetFadingValue changes that colour;
	/// particleSpeedFactor sets the playback speed of every child particle system.
	/// </summary>
	public void Init(BezierPathDetailed path, float speedMax, float progressionRatioBeforeFadeOut, float particleSpeedFactor = 1f)
	{
		SpeedMax = speedMax;
		MotionSpline = path;
		ProgressionRatioBeforeFadeOut = progressionRatioBeforeFadeOut;
		DistanceOnMotionSpline = 0f;
		CurrentMotionSplineArc = MotionSpline.GetArcByIndex(0);
		isMoving = true;

		ParticleSystem[] particlesSystems = GetComponentsInChildren<ParticleSystem>();

		projectileMaterials = new List<Material>();
		for (int i = 0; i < particlesSystems.Length; i++)
		{
			particlesSystems[i].playbackSpeed = particleSpeedFactor;
			Material[] materials = particlesSystems[i].GetComponent<Renderer>().materials;
			for (int j = 0; j < materials.Length; j++)
			{
				if (materials[j].HasProperty("_TintColor"))
				{
					projectileMaterials.Add(materials[j]);
				}
			}
		}
	}

	public void ForceDestruction()
	{
		Destroy(gameObject);
	}

	protected override IEnumerator Start()
	{
		projectileTransform = this.transform;
		yield return base.Start();
	}

	private void Update()
	{
		if (!isMoving)
		{
			return;
		}

		float combatArcRatio = 1f;
		if (CurrentMotionSplineArc != null)
		{
			combatArcRatio = CurrentMotionSplineArc.SpeedCoef;
		}

		float speed = SpeedMax * combatArcRatio;

		// Each frame adds SpeedMax times the arc's speed coefficient times the frame time, e.g. 10
		// × 0.5 × 0.02 s adds 0.1.
		DistanceOnMotionSpline += speed * Time.deltaTime;

		Vector3 currentPosition = Vector3.zero;
		Quaternion currentRotation = Quaternion.identity;

		BezierPathDetailed.ArcData arc = CurrentMotionSplineArc;
		bool endOfCurve = false;
		// The arc is passed by reference so the path can report which arc the new distance falls
		// in; a false result means the end of the curve was passed.
		endOfCurve = !MotionSpline.GetCurvePositionAndRotation(DistanceOnMotionSpline, ref arc, ref currentPosition, ref currentRotation);

		projectileTransform.position = currentPosition;
		projectileTransform.rotation = currentRotation;
		CurrentMotionSplineArc = arc;

		if (MotionSpline.CurveLength > Mathf.Epsilon)
		{
			float ratio = DistanceOnMotionSpline / MotionSpline.CurveLength;
			if (ratio >= ProgressionRatioBeforeFadeOut)
			{
				// Alpha falls linearly from 1 after the fade start, e.g. with a 0.8 start, ratio
				// 0.9 gives 1 - 0.1/0.2 = 0.5.
				float fadingValue = 1f - (ratio - ProgressionRatioBeforeFadeOut) / (1f - ProgressionRatioBeforeFadeOut);
				SetFadingValue(fadingValue);
			}
		}

		if (endOfCurve)
		{
			// Stops movement before notifying listeners and destroying the object, so later
			// Updates return at once.
			this.isMoving = false;
			if (this.ProjectileHit != null)
			{
				this.ProjectileHit(this, new EventArgs());
			}

			Destroy(gameObject);
		}
	}

	private void SetFadingValue(float fadingValue)
	{
		for (int i = 0; i < projectileMaterials.Count; i++)
		{
			Color color = projectileMaterials[i].GetColor("_TintColor");
			color.a = fadingValue;
			projectileMaterials[i].SetColor("_TintColor", color);
		}
	}
}
