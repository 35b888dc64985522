/*
 * Stores, per animator controller, layer and state, the list of MecanimEvent objects serialized on
 * a component. The entry copy constructor produces a deep copy of those events.
 */
using System;
using UnityEngine;

public class MecanimEventData : MonoBehaviour
{
    [Serializable]
    public class MecanimEventDataEntry
    {
        public UnityEngine.Object AnimatorController;

        public Int32 Layer;

        /// <summary>
        /// FormerlySerializedAs lets data saved under the older lower-case field names still load
        /// into these fields.
        /// </summary>
        [UnityEngine.Serialization.FormerlySerializedAs("uniqueName")]
        public String UniqueName;

        [UnityEngine.Serialization.FormerlySerializedAs("nameHash")]
        public Int32 NameHash;

        public MecanimEvent[] Events;

        public MecanimEventDataEntry()
        {
            this.Events = new MecanimEvent[0];
        }

        public MecanimEventDataEntry(MecanimEventDataEntry other)
        {
            this.AnimatorController = other.AnimatorController;
            this.Layer = other.Layer;
            this.UniqueName = other.UniqueName;
            this.NameHash = other.NameHash;
            // A null event array in the source becomes an empty one, and each event is copied
            // through its own copy constructor.
            if (other.Events == null)
            {
                this.Events = new MecanimEvent[0];
            }
            else
            {
                this.Events = new MecanimEvent[other.Events.Length];
                for (int i = 0; i < this.Events.Length; i++)
                {
                    this.Events[i] = new MecanimEvent(other.Events[i]);
                }
            }
        }
    }

    public MecanimEventDataEntry[] Data;

    public UnityEngine.Object LastEdit;
}
