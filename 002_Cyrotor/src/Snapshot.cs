using Cyrotor;
using Cyrotor.Xml;
using Cyrotor.Xml.Serialization;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

/// <summary>
/// Named tree of float properties and child snapshots, serialized recursively to XML.
/// </summary>
public class Snapshot : IXmlSerializable
{
    /// <summary> The method used when <see cref="Snapshot.Write"/> encounters an already stored key to overwrite the associated value. </summary>
    public enum WriteMode
    {
        /// <summary> Overwrite the value stored for key. </summary>
        Overwrite,

        /// <summary> Accumulate the value. </summary>
        Accumulate
    }

    /// <summary>
    /// Both dictionaries stay null until first written, so empty snapshots cost nothing and
    /// serialize with Count 0.
    /// </summary>
    private Dictionary<string, float> properties;

    private Dictionary<string, Snapshot> snapshots;

    /// <summary> Initializes a new instance of the <see cref="Snapshot"/> class. </summary>
    /// <param name="name"> The name. </param>
    public Snapshot(string name)
    {
        this.Name = name;
        this.Tags = new Tags();
    }

    /// <summary>
    /// Must mirror WriteXml: Name and Tags attributes, then Properties and Snapshots, each with a
    /// Count attribute.
    /// </summary>
    public void ReadXml(XmlReader reader)
    {
        this.Name = reader.GetAttribute("Name");
        this.Tags = new Tags();
        string tags = reader.GetAttribute("Tags");
        if (string.IsNullOrEmpty(tags) == false)
        {
            this.Tags.ParseTags(tags);
        }

        reader.ReadStartElement();

        // Read the properties.
        int count = reader.GetAttribute<int>("Count");
        reader.ReadStartElement("Properties");
        this.properties = null;
        if (count > 0)
        {
            this.properties = new Dictionary<string, float>();
            for (int i = 0; i < count; i++)
            {
                var key = reader.GetAttribute("Key");
                var value = reader.GetAttribute<float>("Value");
                // A duplicate Key in the file throws here, since Add rejects repeated keys.
                this.properties.Add(key, value);
                reader.ReadStartElement("Property");
            }
        }

        reader.ReadEndElement("Properties");

        // Read the sub snapshots.
        count = reader.GetAttribute<int>("Count");
        reader.ReadStartElement("Snapshots");
        this.snapshots = null;
        if (count > 0)
        {
            this.snapshots = new Dictionary<string, Snapshot>();
            for (int i = 0; i < count; i++)
            {
                Snapshot snapshot = reader.ReadElementSerializable<Snapshot>();
                // Children that fail to deserialize are skipped, so fewer than Count may be
                // stored.
                if (snapshot != null)
                {
                    // Duplicate child names throw on Add.
                    this.snapshots.Add(snapshot.Name, snapshot);
                }
            }
        }
        reader.ReadEndElement("Snapshots");
    }

    public void WriteXml(XmlWriter writer)
    {
        writer.WriteAttributeString("Name", this.Name);
        if (this.Tags != null)
        {
            string tags = this.Tags.ToString();
            if (string.IsNullOrEmpty(tags) == false)
            {
                writer.WriteAttributeString("Tags", tags);
            }
        }

        // Write the properties.
        writer.WriteStartElement("Properties");
        if (this.properties != null)
        {
            writer.WriteAttributeString("Count", this.properties.Count);
            foreach (KeyValuePair<string, float> pair in this.properties)
            {
                writer.WriteStartElement("Property");
                writer.WriteAttributeString("Key", pair.Key);
                // Uses the invariant culture, so the stored text does not depend on the machine's
                // decimal separator.
                writer.WriteAttributeString("Value", pair.Value.ToString(CultureInfo.InvariantCulture));
                writer.WriteEndElement();
            }
        }
        else
        {
            writer.WriteAttributeString("Count", 0);
        }
        writer.WriteEndElement();

        // Write the sub snapshots.
        writer.WriteStartElement("Snapshots");
        // Snapshots builds a new array on each access; order follows dictionary enumeration.
        if (this.Snapshots == null || this.Snapshots.Length == 0)
        {
            writer.WriteAttributeString("Count", 0);
        }
        else
        {
            writer.WriteAttributeString("Count", this.Snapshots.Length);
            for (int i = 0; i < this.Snapshots.Length; i++)
            {
                IXmlSerializable snapshot = this.Snapshots[i];
                writer.WriteElementSerializable(ref snapshot);
            }
        }
        writer.WriteEndElement();
    }
    /// <summary> Gets the name of this snapshot. </summary>
    public string Name { get; private set; }

    /// <summary> Gets or sets a value indicating whether this snapshot is read only. </summary>
    public bool IsReadOnly { get; set; }

    /// <summary> Gets an enumerable of <see cref="KeyValuePair{TKey,TValue}"/> that represents the elements stored within this snapshot. </summary>
    public IEnumerable<KeyValuePair<string, float>> KeyValuePairs
    {
        get
        {
            if (this.properties != null)
            {
                foreach (KeyValuePair<string, float> keyValuePair in this.properties)
                {
                    yield return keyValuePair;
                }
            }

            yield break;
        }
    }

    /// <summary> Gets the snapshots stored in this snapshot. </summary>
    public Snapshot[] Snapshots
    {
        // Returns a copy, so changing the array does not change this snapshot; null when there are
        // no children.
        get { if (this.snapshots != null) { return this.snapshots.Values.ToArray(); } return null; }
    }

    /// <summary> Gets or sets the tags attached to this snapshot. </summary>
    public Tags Tags { get; set; }

    /// <summary> Takes a new snapshot with the specified name. </summary>
    public Snapshot TakeSnapshot(string name)
    {
        Snapshot snapshot = null;
        if (string.IsNullOrEmpty(name) == false)
        {
            if (this.snapshots != null)
            {
                if (this.snapshots.TryGetValue(name, out snapshot))
                {
                    return snapshot;
                }
            }
            else
            {
                this.snapshots = new Dictionary<string, Snapshot>();
            }

            snapshot = new Snapshot(name);
            this.snapshots.Add(name, snapshot);
        }

        return snapshot;
    }

    /// <summary> Tries to get the snapshot stored with the given name. </summary>
    /// <param name="name"> The name of the snapshot to get. </param>
    /// <param name="snapshot"> The snapshot. </param>
    /// <returns> <b>True</b> if there is a snapshot stored with specified key and it is recoverable, otherwise <b>false</b>. </returns>
    public bool TryGetSnapshot(string name, out Snapshot snapshot)
    {
        if (string.IsNullOrEmpty(name) == false && this.snapshots != null)
        {
            return this.snapshots.TryGetValue(name, out snapshot);
        }

        snapshot = null;
        return false;
    }

    /// <summary> Tries to read the specified value in the snapshot. </summary>
    /// <param name="localName"> The name of the value in the snapshot. </param>
    /// <param name="value"> The value. </param>
    /// <returns> <b>True</b> if there is a value stored with specified key and it is recoverable, otherwise <b>false</b>. </returns>
    public bool TryRead(string localName, out float value)
    {
        // An empty name is not rejected here; a null name throws in TryGetValue when properties
        // exist.
        if (string.IsNullOrEmpty(localName))
        { }

        if (this.properties != null)
        {
            return this.properties.TryGetValue(localName, out value);
        }

        value = 0;
        return false;
    }

    /// <summary> Writes a the specified value in the snapshot. </summary>
    /// <param name="localName"> The name of the value in the snapshot. </param>
    /// <param name="value"> The value. </param>
    public void Write(string localName, float value, WriteMode writeMode = WriteMode.Overwrite)
    {
        // Check input.
        if (string.IsNullOrEmpty(localName))
        {
            return;
        }

        if (this.IsReadOnly)
        {
            return;
        }

        if (this.properties == null)
        {
            this.properties = new Dictionary<string, float>();
        }

        // And then store the element.
        if (this.properties.ContainsKey(localName))
        {
            float storedValue;
            switch (writeMode)
            {
                // Accumulate adds to the stored value: 3 stored, writing 2 leaves 5. A missing key
                // stores the value as given.
                case WriteMode.Accumulate:
                    {
                        if (this.TryRead(localName, out storedValue))
                        {
                            value += storedValue;
                        }
                    }
                    break;

                case WriteMode.Overwrite:
                default:
                    break;
            }

            this.properties[localName] = value;
        }
        else
        {
            this.properties.Add(localName, value);
        }
    }
}
