/*
 * Builds a fading ribbon mesh behind a weapon by sampling the world positions of two child
 * transforms named WeaponTrail.Base and WeaponTrail.Tip. Start and stop events only toggle Emit;
 * Update finds the transforms, then adds a sample when the blade direction turns by more than
 * DeltaRotation degrees or when the DeltaTime timer runs out, drops expired samples and rebuilds
 * the mesh as a strip of quads. After Emit turns off, the existing samples keep fading until fewer
 * than two remain, which ends Emitting. The mesh comes from the graphic object pool when one
 * exists and goes back to it on destroy.
 */
using Cyrotor;
using System;
using UnityEngine;
using System.Collections.Generic;
using Cyrotor.Extensions;
using Cyrotor.Graphics.Profiling;
using System.Collections;

public class Alteration_WeaponTrail : Alteration
{
	public static Cyrotor.StaticString EventStart = new Cyrotor.StaticString("Alteration_WeaponTrail_Start");
	public static Cyrotor.StaticString EventStop = new Cyrotor.StaticString("Alteration_WeaponTrail_Stop");

	private readonly Cyrotor.StaticString name = new Cyrotor.StaticString("Alteration_WeaponTrail");

	public bool Emitting { get; private set; }

	/// <summary>
	/// Seconds between timed samples while the direction has not turned enough to force one.
	/// </summary>
	public float DeltaTime = 0.2f;
	public float DeltaPosition = 1.0f;
	/// <summary>
	/// Angle in degrees, as returned by Vector3.Angle, that the base-to-tip direction must turn to
	/// force a sample.
	/// </summary>
	public float DeltaRotation = 1.0f;
	/// <summary>
	/// Seconds a sample lives; it also sets the pace of the fade from white to clear.
	/// </summary>
	public float LifeTime = 1.0f;
	public UnityEngine.Material WeaponTrailMaterial;
	public bool Emit;
	/// <summary>
	/// Base-to-tip direction at the last direction-triggered sample.
	/// </summary>
	private Vector3 lastSamplingDirection = Vector3.zero;

	private Transform weaponTrailBase;

	private Transform weaponTrailTip;

	/// <summary>
	/// Countdown in seconds to the next timed sample.
	/// </summary>
	private float lastSamplingTime;

	/// <summary>
	/// Kept oldest first, which both the expiry loop and the strip layout rely on.
	/// </summary>
	private List<Sample> samples = new List<Sample>();

	public override Cyrotor.StaticString Name { get { return this.name; } }

	private Mesh WeaponTrailMesh { get; set; }

	private GameObject WeaponTrail { get; set; }

	public override Response HandleEvent(Cyrotor.StaticString eventName, params object[] parameters)
	{
		if (eventName == EventStart)
		{
			this.Emit = true;
		}
		else if (eventName == EventStop)
		{
			this.Emit = false;
		}

		return Response.Pass;
	}

	protected override IEnumerator Start()
	{
		yield return base.Start();

		this.WeaponTrail = new GameObject("WeaponTrail");
		this.WeaponTrail.transform.localScale = Vector3.one;
		// The trail object sits at identity under this transform, and samples are stored in its
		// local space.
		this.WeaponTrail.transform.parent = base.transform;
		this.WeaponTrail.transform.localPosition = Vector3.zero;
		this.WeaponTrail.transform.localRotation = Quaternion.identity;
		MeshFilter meshFilter = this.WeaponTrail.AddComponent<MeshFilter>();
		MeshRenderer meshRenderer = this.WeaponTrail.AddComponent<MeshRenderer>();
		meshRenderer.material = this.WeaponTrailMaterial;
		// A pooled mesh is taken from the pool when the pool singleton exists, otherwise a new
		// Mesh is created; OnDestroy makes the matching choice.
		this.WeaponTrailMesh = (UnityGraphicObjectPool.Singleton == null) ? new Mesh() : UnityGraphicObjectPool.Singleton.GetOrCreateMesh(PrimitiveLayerMask.WeaponTrail);
		this.WeaponTrailMesh.name = (string)this.name + ".WeaponTrailMesh";
		meshFilter.mesh = this.WeaponTrailMesh;
	}

	protected override void OnDestroy()
	{
		if (this.WeaponTrailMesh != null)
		{
			if (UnityGraphicObjectPool.Singleton != null)
			{
				UnityGraphicObjectPool.Singleton.Release(this.WeaponTrailMesh, PrimitiveLayerMask.WeaponTrail);
			}
			else
			{
				UnityEngine.Object.DestroyImmediate(this.WeaponTrailMesh, true);
			}

			this.WeaponTrailMesh = null;
		}
	}

	protected virtual void Update()
	{
		if (this.Emit)
		{
			// Missing transforms are logged and switch emission off instead of throwing each
			// frame.
			if (this.weaponTrailBase == null)
			{
				this.weaponTrailBase = base.transform.Search("WeaponTrail.Base");
				if (this.weaponTrailBase == null)
				{
					Diagnostics.LogWarning("Unable to find transform 'WeaponTrail.Base' in {0}'s hierarchy.", this.gameObject.name);
					this.Emit = false;
					this.Emitting = false;
					return;
				}
			}

			if (this.weaponTrailTip == null)
			{
				this.weaponTrailTip = base.transform.Search("WeaponTrail.Tip");
				if (this.weaponTrailTip == null)
				{
					Diagnostics.LogWarning("Unable to find transform 'WeaponTrail.Tip' in {0}'s hierarchy.", this.gameObject.name);
					this.Emit = false;
					this.Emitting = false;
					return;
				}
			}

			if (!this.Emitting)
			{
				// The material is reassigned whenever emission starts again, so a
				// WeaponTrailMaterial changed in between takes effect.
				this.Emitting = true;
				MeshRenderer meshRenderer = this.WeaponTrail.GetComponent<MeshRenderer>();
				meshRenderer.material = this.WeaponTrailMaterial;
			}
		}

		if (Emitting)
		{
			bool emitSample = false;
			bool updateMesh = false;

			Vector3 direction = (this.weaponTrailTip.position - this.weaponTrailBase.position);
			if (Vector3.Angle(direction, this.lastSamplingDirection) > this.DeltaRotation)
			{
				this.lastSamplingDirection = direction;

				// When Emit is off a turn still refreshes the mesh but adds no sample, so a
				// stopping trail only fades.
				emitSample = this.Emit;
				updateMesh = true;
			}

			if (!emitSample)
			{
				this.lastSamplingTime -= Time.deltaTime;
				if (this.lastSamplingTime < 0)
				{
					// Wrapping keeps the timer in (0, DeltaTime]; e.g. DeltaTime 0.2 and a timer
					// at -0.05 give -0.05 % 0.2 = -0.05, plus 0.2 = 0.15.
					this.lastSamplingTime %= this.DeltaTime;
					this.lastSamplingTime += this.DeltaTime;

					emitSample = this.Emit;
					updateMesh = true;
				}
			}

			if (emitSample)
			{
				Sample sample = default(Sample);
				// Samples are stored in the trail object's local space, because the mesh is
				// drawn in its local space.
				sample.Base = this.WeaponTrail.transform.InverseTransformPoint(this.weaponTrailBase.position);
				sample.Tip = this.WeaponTrail.transform.InverseTransformPoint(this.weaponTrailTip.position);
				sample.Time = Time.time;

				samples.Add(sample);
			}

			if (this.samples.Count == 0)
			{
				return;
			}

			// Remove the old samples.
			int removeCount = this.samples.Count - 1;
			for (int i = 0; i < this.samples.Count; i++)
			{
				float currentTime = Time.time;
				float lifeTime = currentTime - this.samples[i].Time;
				if (lifeTime < this.LifeTime)
				{
					removeCount = i - 1;
					break;
				}
			}

			// removeCount ends one below the index of the first live sample, so the newest expired
			// sample stays as the tail; e.g. ages 1.5, 1.2 and 0.4 with LifeTime 1 remove one
			// sample and keep the 1.2 one. If all have expired, all but the newest are removed.
			if (removeCount > 0)
			{
				this.samples.RemoveRange(0, removeCount);
			}

			if (updateMesh)
			{
				this.WeaponTrailMesh.Clear();

				// At least two samples are needed to form one quad.
				if (this.samples.Count > 1)
				{
					Vector3[] vertices = new Vector3[this.samples.Count * 2];
					Vector2[] uvs = new Vector2[this.samples.Count * 2];
					int[] triangles = new int[(this.samples.Count - 1) * 6];
					Color[] colors = new Color[this.samples.Count * 2];

					for (int i = 0; i < this.samples.Count; i++)
					{
						Sample sample = this.samples[i];
						// Normalized age, 0 when new and 1 at LifeTime; Color.Lerp clamps it, so
						// samples past LifeTime are fully clear.
						float lifeTime = (Time.time - sample.Time) / this.LifeTime;

						vertices[i << 1] = sample.Base;
						vertices[(i << 1) + 1] = sample.Tip;

						Color color = Color.Lerp(Color.white, Color.clear, lifeTime);
						colors[i << 1] = color;
						colors[(i << 1) + 1] = color;

						// The first UV coordinate runs from 0 up to (Count-1)/Count along the
						// strip, e.g. 0, 0.25, 0.5 and 0.75 for four samples; the second is 0 at
						// the base and 1 at the tip.
						float texCoordV = i / (float)this.samples.Count;
						uvs[i << 1] = new Vector2(texCoordV, 0);
						uvs[(i << 1) + 1] = new Vector2(texCoordV, 1);

						if (i > 0)
						{
							// Vertex 2i is sample i's base and 2i+1 its tip, so the quad to the
							// previous sample is two triangles; e.g. i = 1 gives (0, 1, 2) and (3,
							// 2, 1).
							triangles[(i - 1) * 6 + 0] = i * 2 - 2;
							triangles[(i - 1) * 6 + 1] = i * 2 - 1;
							triangles[(i - 1) * 6 + 2] = i * 2;

							triangles[(i - 1) * 6 + 3] = i * 2 + 1;
							triangles[(i - 1) * 6 + 4] = i * 2;
							triangles[(i - 1) * 6 + 5] = i * 2 - 1;
						}
					}

					this.WeaponTrailMesh.Clear();
					this.WeaponTrailMesh.vertices = vertices;
					this.WeaponTrailMesh.colors = colors;
					this.WeaponTrailMesh.uv = uvs;
					this.WeaponTrailMesh.triangles = triangles;
				}
				else
				{
					// With fewer than two samples, emission ends here unless Emit is still on.
					this.Emitting = this.Emit;
				}
			}
		}
	}

	private struct Sample
	{
		public Vector3 Base;
		public Vector3 Tip;
		public float Time;
	}
}
