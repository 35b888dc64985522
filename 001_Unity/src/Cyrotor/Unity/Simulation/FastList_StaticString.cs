/*
 * A growable array of StaticString. Data starts with four slots and doubles when full, and only
 * the first Count slots are live. Contains scans them in order, and Clear empties just those
 * slots.
 */
namespace Cyrotor.Unity.Simulation
{
	using System;

	public class FastList_StaticString
	{
		public StaticString[] Data = new StaticString[4];

		public int Count { get; private set; }

		public void Add(StaticString value)
		{
			if (this.Count == this.Data.Length)
			{
				Array.Resize(ref this.Data, this.Data.Length * 2);
			}

			this.Data[this.Count++] = value;
		}

		public bool Contains(StaticString value)
		{
			for (int index = 0; index < this.Count; index++)
			{
				if (this.Data[index] == value)
				{
					return true;
				}
			}

			return false;
		}

		public void Clear()
		{
			Array.Clear(this.Data, 0, this.Count);
			this.Count = 0;
		}
	}
}
