namespace Cyrotor.Unity.Framework
{
	using System;
	using System.Xml.Serialization;

	/// <summary>
	/// A named curve of the database, made of keys (time, value) joined by straight segments and flat
	/// beyond its first and last keys: &lt;AnimationCurve Name="X"&gt;&lt;Key Time="0" Value="1"/&gt;...
	/// </summary>
	public class AnimationCurve : DatatableElement
	{
		private Key[] keys = new Key[0];

		public AnimationCurve()
		{
		}

		/// <summary>
		/// A named database curve made from an engine curve: its keys' times and values (the segments
		/// between them are straight).
		/// </summary>
		public AnimationCurve(string name, UnityEngine.AnimationCurve curve)
		{
			this.Name = name;
			UnityEngine.Keyframe[] keyframes = curve.keys;
			Key[] keys = new Key[keyframes.Length];
			for (int index = 0; index < keyframes.Length; index++)
			{
				keys[index] = new Key
				{
					Time = keyframes[index].time,
					Value = keyframes[index].value
				};
			}

			this.Keys = keys;
		}

		/// <summary>
		/// A named database curve made from an engine curve's keys: their times and values.
		/// </summary>
		public AnimationCurve(string name, UnityEngine.Keyframe[] keyframes) : this(name, new UnityEngine.AnimationCurve(keyframes))
		{
		}

		[XmlElement("Key")]
		public Key[] Keys
		{
			get
			{
				return this.keys;
			}

			set
			{
				this.keys = value ?? new Key[0];
				Array.Sort(this.keys, (left, right) => left.Time.CompareTo(right.Time));
			}
		}

		public float Evaluate(float time)
		{
			if (this.keys.Length == 0)
			{
				return 0f;
			}

			if (time <= this.keys[0].Time)
			{
				return this.keys[0].Value;
			}

			for (int index = 1; index < this.keys.Length; index++)
			{
				Key next = this.keys[index];
				if (time <= next.Time)
				{
					Key previous = this.keys[index - 1];
					float span = next.Time - previous.Time;
					if (span <= 0f)
					{
						return next.Value;
					}

					return previous.Value + ((next.Value - previous.Value) * (time - previous.Time) / span);
				}
			}

			return this.keys[this.keys.Length - 1].Value;
		}

		/// <summary>
		/// Evaluates a curve drawn on a 0..1 value axis, then brings the value back between the minimum and
		/// the maximum.
		/// </summary>
		public float EvaluateAndUnnormalize(float time, float minimumValue, float maximumValue)
		{
			return minimumValue + (this.Evaluate(time) * (maximumValue - minimumValue));
		}

		/// <summary>
		/// Evaluates the curve stretched by the scales: its times are multiplied by the first and its values
		/// by the second (e.g. a curve of turns on a game twice as long).
		/// </summary>
		public float EvaluateWithScaledAxis(float time, float timeScale, float valueScale)
		{
			if (timeScale == 0f)
			{
				return this.Evaluate(0f) * valueScale;
			}

			return this.Evaluate(time / timeScale) * valueScale;
		}

		/// <summary>
		/// Finds the time between the two bounds whose value is the nearest to <paramref name="value"/>,
		/// looking every <paramref name="precision"/>.
		/// </summary>
		public float FindNearestXValue(float value, float minimumTime, float maximumTime, float precision)
		{
			if (precision <= 0f)
			{
				throw new ArgumentOutOfRangeException("precision");
			}

			float bestTime = minimumTime;
			float bestDistance = Math.Abs(this.Evaluate(minimumTime) - value);
			for (float time = minimumTime + precision; time <= maximumTime; time += precision)
			{
				float distance = Math.Abs(this.Evaluate(time) - value);
				if (distance < bestDistance)
				{
					bestDistance = distance;
					bestTime = time;
				}
			}

			return bestTime;
		}

		public class Key
		{
			[XmlAttribute]
			public float Time { get; set; }

			[XmlAttribute]
			public float Value { get; set; }
		}
	}
}
