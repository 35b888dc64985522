namespace Cyrotor.Math
{
	using System.Collections.Generic;
	using UnityEngine;

	/// <summary>
	/// A Bezier curve cut into short straight arcs, to be followed at a speed that may vary along
	/// it: a mover asks for the position and rotation at a distance from the start
	/// (GetCurvePositionAndRotation) and scales its speed by the SpeedCoef of the arc it is on.
	/// The control points make one Bezier curve, which starts at the first point and ends at the
	/// last; the points in between only pull the curve toward them.
	/// </summary>
	public class BezierPathDetailed
	{
		/// <summary>
		/// Number of chords that measure a piece of curve before it is cut into arcs.
		/// </summary>
		private const int MeasureSteps = 32;

		private readonly List<ArcData> arcs = new List<ArcData>();

		/// <param name="controlPoints">The control points of the curve, at least one.</param>
		/// <param name="arcLength">The length of the arcs the curve is cut into.</param>
		/// <param name="speedReductionFactorMin">The share of the speed taken off away from both ends of the curve.</param>
		/// <param name="speedReductionFactorMax">The share of the speed taken off at the very start and end of the curve.</param>
		/// <param name="accelerationDistance">The distance over which the speed rises from its lowest to its cruising value; 0 for none.</param>
		/// <param name="brakingDistance">The distance before the end over which the speed falls back to its lowest value; 0 for none.</param>
		public BezierPathDetailed(Vector3[] controlPoints, float arcLength, float speedReductionFactorMin, float speedReductionFactorMax, float accelerationDistance, float brakingDistance)
		{
			if (controlPoints == null)
			{
				throw new System.ArgumentNullException("controlPoints");
			}

			if (arcLength <= 0f)
			{
				throw new System.ArgumentOutOfRangeException("arcLength");
			}

			this.ControlPoints = controlPoints;
			this.ArcLength = arcLength;
			this.SpeedReductionFactorMin = speedReductionFactorMin;
			this.SpeedReductionFactorMax = speedReductionFactorMax;
			this.AccelerationDistance = accelerationDistance;
			this.BrakingDistance = brakingDistance;
			this.RequestedTimeCoef = 1f;
		}

		public float AccelerationDistance { get; private set; }

		public float ArcLength { get; private set; }

		public float BrakingDistance { get; private set; }

		public Vector3[] ControlPoints { get; private set; }

		/// <summary>
		/// The length of the curve, once BuildCurve has run.
		/// </summary>
		public float CurveLength { get; private set; }

		/// <summary>
		/// How much longer the curve takes at its varying speed than at its top speed all along (1
		/// when the speed never drops): a mover that must arrive in a given time sets its top speed
		/// to CurveLength / time * RequestedTimeCoef.
		/// </summary>
		public float RequestedTimeCoef { get; private set; }

		public float SpeedReductionFactorMax { get; private set; }

		public float SpeedReductionFactorMin { get; private set; }

		/// <summary>
		/// Cuts the curve into arcs and measures it. Call it again after changing the control points.
		/// </summary>
		public void BuildCurve()
		{
			this.arcs.Clear();
			this.CurveLength = 0f;
			this.RequestedTimeCoef = 1f;

			List<Vector3> points = new List<Vector3>();
			this.SampleCurve(points);

			ArcData previous = null;
			for (int index = 1; index < points.Count; index++)
			{
				Vector3 chord = points[index] - points[index - 1];
				float length = chord.magnitude;
				if (length <= 1E-06f)
				{
					continue;
				}

				ArcData arc = new ArcData();
				arc.Index = this.arcs.Count;
				arc.Position = points[index - 1];
				arc.Direction = chord / length;
				arc.Rotation = Quaternion.LookRotation(arc.Direction);
				arc.Length = length;
				arc.Distance = this.CurveLength;
				arc.RelativeAngle = (previous != null) ? Vector3.Angle(previous.Direction, arc.Direction) : 0f;
				this.arcs.Add(arc);
				this.CurveLength += length;
				previous = arc;
			}

			if (this.CurveLength <= 0f)
			{
				return;
			}

			float timeAtVaryingSpeed = 0f;
			for (int index = 0; index < this.arcs.Count; index++)
			{
				ArcData arc = this.arcs[index];
				arc.SpeedCoef = this.GetSpeedCoef(arc.Distance + arc.Length * 0.5f);
				timeAtVaryingSpeed += arc.Length / arc.SpeedCoef;
			}

			this.RequestedTimeCoef = timeAtVaryingSpeed / this.CurveLength;
		}

		/// <summary>
		/// The arc at index, or null when there is none (index out of range, or a curve of no
		/// length).
		/// </summary>
		public ArcData GetArcByIndex(int index)
		{
			if (index < 0 || index >= this.arcs.Count)
			{
				return null;
			}

			return this.arcs[index];
		}

		public int GetArcsCount()
		{
			return this.arcs.Count;
		}

		/// <summary>
		/// Gives the position and rotation at distance from the start of the curve. arc is where the
		/// search starts (the arc of the previous call, or null for the first arc) and comes back
		/// as the arc that holds the distance. Returns false once distance has reached the end of
		/// the curve: position is then the end of the curve.
		/// </summary>
		public bool GetCurvePositionAndRotation(float distance, ref ArcData arc, ref Vector3 position, ref Quaternion rotation)
		{
			if (this.arcs.Count == 0)
			{
				if (this.ControlPoints.Length > 0)
				{
					position = this.ControlPoints[this.ControlPoints.Length - 1];
				}

				return false;
			}

			int index = (arc != null && arc.Index < this.arcs.Count && this.arcs[arc.Index] == arc) ? arc.Index : 0;
			while (index > 0 && distance < this.arcs[index].Distance)
			{
				index--;
			}

			while (index < this.arcs.Count - 1 && distance >= this.arcs[index].Distance + this.arcs[index].Length)
			{
				index++;
			}

			arc = this.arcs[index];
			float along = Mathf.Clamp(distance - arc.Distance, 0f, arc.Length);
			position = arc.Position + arc.Direction * along;
			rotation = arc.Rotation;
			return distance < this.CurveLength;
		}

		/// <summary>
		/// Fills points with the curve's points, one arc apart, from the start to the end.
		/// </summary>
		protected virtual void SampleCurve(List<Vector3> points)
		{
			if (this.ControlPoints.Length == 0)
			{
				return;
			}

			this.SamplePiece(this.ControlPoints, points);
		}

		/// <summary>
		/// Adds the points of one Bezier curve, one arc apart, to points (the start point only when
		/// points is empty, since it ends the piece before).
		/// </summary>
		protected void SamplePiece(Vector3[] piece, List<Vector3> points)
		{
			float length = 0f;
			Vector3 previous = BezierPathDetailed.Evaluate(piece, 0f);
			for (int step = 1; step <= BezierPathDetailed.MeasureSteps; step++)
			{
				Vector3 point = BezierPathDetailed.Evaluate(piece, (float)step / BezierPathDetailed.MeasureSteps);
				length += (point - previous).magnitude;
				previous = point;
			}

			if (points.Count == 0)
			{
				points.Add(piece[0]);
			}

			int count = Mathf.Max(1, Mathf.CeilToInt(length / this.ArcLength));
			for (int step = 1; step <= count; step++)
			{
				points.Add(BezierPathDetailed.Evaluate(piece, (float)step / count));
			}
		}

		/// <summary>
		/// The point of the Bezier curve of these control points at t in [0, 1] (de Casteljau).
		/// </summary>
		private static Vector3 Evaluate(Vector3[] piece, float t)
		{
			if (piece.Length == 1)
			{
				return piece[0];
			}

			Vector3[] points = (Vector3[])piece.Clone();
			for (int level = points.Length - 1; level > 0; level--)
			{
				for (int index = 0; index < level; index++)
				{
					points[index] = Vector3.LerpUnclamped(points[index], points[index + 1], t);
				}
			}

			return points[0];
		}

		/// <summary>
		/// The share of the top speed at distance from the start: 1 - SpeedReductionFactorMax at
		/// both ends, rising to 1 - SpeedReductionFactorMin over AccelerationDistance and falling
		/// back over BrakingDistance.
		/// </summary>
		private float GetSpeedCoef(float distance)
		{
			float reduction = this.SpeedReductionFactorMin;
			if (this.AccelerationDistance > 0f && distance < this.AccelerationDistance)
			{
				reduction = Mathf.Max(reduction, Mathf.Lerp(this.SpeedReductionFactorMax, this.SpeedReductionFactorMin, distance / this.AccelerationDistance));
			}

			float distanceToEnd = this.CurveLength - distance;
			if (this.BrakingDistance > 0f && distanceToEnd < this.BrakingDistance)
			{
				reduction = Mathf.Max(reduction, Mathf.Lerp(this.SpeedReductionFactorMax, this.SpeedReductionFactorMin, distanceToEnd / this.BrakingDistance));
			}

			return Mathf.Max(1f - reduction, 0.01f);
		}

		/// <summary>
		/// One straight arc of the curve.
		/// </summary>
		public class ArcData
		{
			/// <summary>
			/// Unit vector from the start of the arc to its end.
			/// </summary>
			public Vector3 Direction { get; set; }

			/// <summary>
			/// Distance from the start of the curve to the start of the arc.
			/// </summary>
			public float Distance { get; set; }

			public int Index { get; set; }

			public float Length { get; set; }

			/// <summary>
			/// Start of the arc; moving it moves where the curve's positions are given on this arc.
			/// </summary>
			public Vector3 Position { get; set; }

			/// <summary>
			/// Angle, in degrees, between the previous arc's direction and this one's (0 for the
			/// first arc).
			/// </summary>
			public float RelativeAngle { get; set; }

			/// <summary>
			/// Rotation that looks along Direction.
			/// </summary>
			public Quaternion Rotation { get; set; }

			/// <summary>
			/// Share of the top speed to move at on this arc, in (0, 1].
			/// </summary>
			public float SpeedCoef { get; set; }
		}
	}
}
