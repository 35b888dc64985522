namespace Cyrotor.Math
{
	using System.Collections.Generic;
	using UnityEngine;

	/// <summary>
	/// A curve through every one of its points: between two points it is a cubic Bezier piece
	/// whose handles follow the direction of the path at those points, so that it rounds the
	/// corners instead of making them (the way a unit follows its tile path).
	/// </summary>
	public class BezierPathDetailedInterpolation : BezierPathDetailed
	{
		/// <param name="smoothingFactor">The length of the handles, as a share of the length of their piece: 0 gives the straight path, larger values rounder corners.</param>
		public BezierPathDetailedInterpolation(Vector3[] waypoints, float arcLength, float speedReductionFactorMin, float speedReductionFactorMax, float accelerationDistance, float brakingDistance, float smoothingFactor) : base(waypoints, arcLength, speedReductionFactorMin, speedReductionFactorMax, accelerationDistance, brakingDistance)
		{
			this.SmoothingFactor = smoothingFactor;
		}

		public float SmoothingFactor { get; private set; }

		protected override void SampleCurve(List<Vector3> points)
		{
			Vector3[] waypoints = this.ControlPoints;
			if (waypoints.Length == 0)
			{
				return;
			}

			if (waypoints.Length == 1)
			{
				points.Add(waypoints[0]);
				return;
			}

			Vector3[] piece = new Vector3[4];
			for (int index = 0; index < waypoints.Length - 1; index++)
			{
				Vector3 start = waypoints[index];
				Vector3 end = waypoints[index + 1];
				float handle = (end - start).magnitude * this.SmoothingFactor;
				piece[0] = start;
				piece[1] = start + this.GetTangent(index) * handle;
				piece[2] = end - this.GetTangent(index + 1) * handle;
				piece[3] = end;
				this.SamplePiece(piece, points);
			}
		}

		/// <summary>
		/// The direction of the path at a waypoint: from the waypoint before it to the one after it
		/// (the first and last piece's own direction at the ends).
		/// </summary>
		private Vector3 GetTangent(int index)
		{
			Vector3[] waypoints = this.ControlPoints;
			Vector3 before = waypoints[Mathf.Max(index - 1, 0)];
			Vector3 after = waypoints[Mathf.Min(index + 1, waypoints.Length - 1)];
			return (after - before).normalized;
		}
	}
}
