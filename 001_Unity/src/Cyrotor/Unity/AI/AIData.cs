using System;
using System.Collections.Generic;

namespace Cyrotor.Unity.AI
{
    /// <summary>
    /// Keeps the last values registered under each name, as many as the persistence duration
    /// (at least one), so that a decision follows the average of the recent values rather than the
    /// last one alone.
    /// </summary>
    public class AIData
    {
        private readonly Dictionary<StaticString, Queue<float>> valuesByName = new Dictionary<StaticString, Queue<float>>();

        private readonly List<StaticString> names = new List<StaticString>();

        public AIData(int persistenceDuration)
        {
            this.PersistenceDuration = System.Math.Max(1, persistenceDuration);
        }

        public int PersistenceDuration { get; private set; }

        /// <summary>
        /// Adds a value under the name; the oldest value is dropped once the name holds as many
        /// values as the persistence duration.
        /// </summary>
        public void RegisterValue(StaticString name, float value)
        {
            Queue<float> values;
            if (!this.valuesByName.TryGetValue(name, out values))
            {
                values = new Queue<float>();
                this.valuesByName.Add(name, values);
                this.names.Add(name);
            }

            values.Enqueue(value);
            while (values.Count > this.PersistenceDuration)
            {
                values.Dequeue();
            }
        }

        /// <summary>
        /// The average of the values kept under the name; 0 when there is none.
        /// </summary>
        public float GetAverageValue(StaticString name)
        {
            Queue<float> values;
            if (!this.valuesByName.TryGetValue(name, out values) || values.Count == 0)
            {
                return 0f;
            }

            float sum = 0f;
            foreach (float value in values)
            {
                sum += value;
            }

            return sum / values.Count;
        }

        /// <summary>
        /// The highest average among the names that match (every name with a null match), and the
        /// name that has it; the first registered name wins a tie. Without any name the result is 0
        /// and bestName is left as it was.
        /// </summary>
        public float GetBestAverageValue(Func<StaticString, bool> match, ref StaticString bestName)
        {
            float bestValue = 0f;
            bool found = false;
            for (int index = 0; index < this.names.Count; index++)
            {
                StaticString name = this.names[index];
                if (match != null && !match(name))
                {
                    continue;
                }

                float value = this.GetAverageValue(name);
                if (!found || value > bestValue)
                {
                    found = true;
                    bestValue = value;
                    bestName = name;
                }
            }

            return bestValue;
        }
    }
}
