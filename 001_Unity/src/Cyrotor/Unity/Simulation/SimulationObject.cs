/*
 * Maintains a tree of simulation objects, each holding name-sorted float properties, descriptors
 * that create those properties and contribute modifiers, and tags taken from descriptor names.
 * Public methods take one static lock and forward to Unsafe_ counterparts, which assume the lock
 * is held and call each other freely. Most mutations only record work: they set per-property dirty
 * bits and object-level dirty flags that bubble up to every ancestor. Refresh then visits dirty
 * children first, rebuilds the property evaluation order when asked, and recomputes dirty
 * properties in that order. Modifier providers are pushed or withdrawn through pooled path
 * contexts whenever descriptors, children or tags change, and cross-object bindings are kept as
 * reference-counted dependencies so dirtiness reaches the objects that read them.
 */
#define ENABLE_DIAGNOSTICS
#define UNITY_EDITOR
namespace Cyrotor.Unity.Simulation
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Text;
    using Cyrotor;
    using Cyrotor.Extensions;
    using Cyrotor.Path;
    using Cyrotor.Unity.Framework;
    using Cyrotor.Unity.Simulation.Advanced;
    using Cyrotor.Xml;
    using Cyrotor.Xml.Serialization;
    using UnityEngine;
    /// <summary>
    /// Supplies the text and binary dumps through DumpAsText and DumpAsBytes, and XML persistence
    /// through ReadXml and WriteXml.
    /// </summary>
    public class SimulationObject : IDisposable, IDumpable, IPathCompliant<SimulationObject>, IXmlSerializable
    {
        /// <summary>
        /// Passed to ForEachPropertyOperand when a local provider is added, once per operand
        /// property name, and reports whether the current evaluation order already puts that
        /// operand before the provider's target property. It scans orderedPropertyIndexes from the
        /// front: meeting the target first returns false, meeting the operand first returns true.
        /// Example: order [2, 0, 1], target index 0, operand index 1 gives j=1 hitting the target,
        /// so false and the caller flags ModifierOrders; operand index 2 is met at j=0, so true and
        /// the order is kept.
        /// </summary>
        private static SimulationModifierDescriptor.ForEachPropertyOperandFunction checkDependancies = (StaticString dependancy, SimulationObject context, SimulationModifierProvider provider) =>
        {
            int targetIndex = (ushort)context.Unsafe_GetPropertyIndex(provider.InternalModifierDescriptor.TargetPropertyName);
            int currentIndex = (ushort)context.Unsafe_GetPropertyIndex(dependancy);
            // If neither index appears in the order, the loop runs to the end and the operand
            // counts as correctly placed.
            for (int i = context.orderedPropertyIndexes.Length, j = 0; j < i; j++)
            {
                if (context.orderedPropertyIndexes[j] == targetIndex)
                {
                    return false;
                }
                if (context.orderedPropertyIndexes[j] == currentIndex)
                {
                    break;
                }
            }
            return true;
        };

        /// <summary>
        /// Object-level flags that Unsafe_Refresh consumes. Children means a descendant has pending
        /// work, ModifierOrders asks for the evaluation order to be rebuilt, Properties means at
        /// least one property bit may be set, and AllPropertiesDirty records that every bit was
        /// already set since the last Refresh so the mass marking is not repeated.
        /// </summary>
        public enum DirtyFlags : uint
        {
            None = 0u,
            ModifierOrders = 1u,
            Properties = 2u,
            Children = 4u,
            Tags = 8u,
            ChildrenOrder = 16u,
            AllPropertiesDirty = 32u,
            All = 0xFFFFFFFF
        }

        /// <summary>
        /// One static lock shared by all objects, because a single operation can touch a parent,
        /// its children and dependent objects at once. Monitor locks are reentrant, so a locked
        /// method that ends up calling another public method on the same thread does not block
        /// itself.
        /// </summary>
        public static object SyncObject = new object();
        private const int ModuloMask = 7;
        /// <summary>
        /// Starting at All means the first Refresh visits children, builds the evaluation order and
        /// recomputes every property.
        /// </summary>
        private uint dirty = uint.MaxValue;
        /// <summary>
        /// Maps evaluation position to index in properties, with operand properties placed before
        /// the properties that use them. PropertiesRefresh reads it for every position below
        /// properties.Count, so Unsafe_AddProperty and RemovePropertyAt keep its length equal to
        /// the property count.
        /// </summary>
        private ushort[] orderedPropertyIndexes = new ushort[0];
        /// <summary>
        /// One dirty bit per property index: byte index &gt;&gt; 3, bit index &amp; 7. A set bit
        /// means the cached Value must be recomputed. One byte covers eight properties and the
        /// array grows a byte at a time as properties are added.
        /// </summary>
        private byte[] propertyBits = new byte[1];
        /// <summary>
        /// Scratch list used only while UpdatePropertiesOrder builds the dependency order; its
        /// contents are translated into orderedPropertyIndexes at the end.
        /// </summary>
        private FastList_SortedProperty orderedProperties = new FastList_SortedProperty();
        /// <summary>
        /// Objects whose properties read this object's properties through bind-on-source modifiers,
        /// each with a count of live bindings. The source object owns the entry: AddDependency is
        /// called on the provider's context with the reading object as argument, and
        /// PropagateDirtyProperty uses the list to dirty those readers.
        /// </summary>
        private List<SimulationObjectDependency> dependencies = new List<SimulationObjectDependency>();
        private List<SimulationObject> children = new List<SimulationObject>();
        /// <summary>
        /// Providers this object pushes upward: when it is attached to a parent they are traversed
        /// from the parent, and when it is detached they are withdrawn there.
        /// </summary>
        private List<SimulationModifierProvider> ascendantProviders = new List<SimulationModifierProvider>();
        /// <summary>
        /// Providers this object pushes downward: each child attached to it has them traversed from
        /// that child, unless this object is ParentOnly.
        /// </summary>
        private List<SimulationModifierProvider> descendantProviders = new List<SimulationModifierProvider>();
        /// <summary>
        /// Kept in insertion order and may contain several holders for descriptors with the same
        /// name, which is why tag removal checks for remaining holders.
        /// </summary>
        private List<SimulationDescriptorHolder> descriptorHolders = new List<SimulationDescriptorHolder>();
        private SimulationObject parent;
        /// <summary>
        /// Kept sorted by name; BinarySearch returns the bitwise complement of the insertion point
        /// when a name is missing, and the resulting index also addresses propertyBits and
        /// orderedPropertyIndexes.
        /// </summary>
        private FastList_SortedProperty properties = new FastList_SortedProperty();
        private Tags tags;

        /// <summary>
        /// A new object has no parent, so it is registered as a root; AddChild unregisters a child
        /// and RemoveChild registers it again.
        /// </summary>
        public SimulationObject(StaticString name)
        {
            Name = name;
            tags = new Tags();
            dirty = uint.MaxValue;
            SimulationGlobal.AddRoot(this);
        }

        public List<SimulationObject> Children => children;

        public List<SimulationDescriptorHolder> DescriptorHolders => descriptorHolders;

        public uint Dirty => dirty;

        public SimulationObjectDebugInfo DebugInfo { get; set; }

        public bool IsPropertiesDirty => Dirty != 0u;

        public ModifierForwardType ModifierForward { get; set; }

        public StaticString Name { get; private set; }

        public SimulationObject Parent => parent;

        public FastList_SortedProperty Properties => properties;

        public Tags Tags => tags;

        /// <summary>
        /// Writes a recursive, human-readable dump: the object's name and slash path, then its
        /// descriptor names, properties and children, each section sorted by name so the output
        /// does not depend on insertion order. Member headers get two extra spaces of indent, their
        /// entries and the nested children four.
        /// </summary>
        public void DumpAsText(StringBuilder content, string indent = "")
        {
            string memberIndent = string.Intern(indent + "  ");
            string descriptorIndex = string.Intern(indent + "    ");
            string path = BuildPath(this);
            content.AppendFormat("{0}[{1}] {2}\r\n", indent, Name, path);
            content.AppendFormat("{0}DESCRIPTORS ({1})\r\n", memberIndent, DescriptorHolders.Count);
            List<SimulationDescriptorHolder> descriptorHolders = new List<SimulationDescriptorHolder>(DescriptorHolders);
            descriptorHolders.Sort(delegate (SimulationDescriptorHolder a, SimulationDescriptorHolder b)
            {
                return a.Descriptor.Name.CompareTo(b.Descriptor.Name);
            });
            for (int i = 0; i < descriptorHolders.Count; i++)
            {
                SimulationDescriptorHolder descriptorHolder = descriptorHolders[i];
                content.AppendFormat("{0}{1}\r\n", descriptorIndex, descriptorHolder.Descriptor.Name);
            }
            content.AppendFormat("{0}PROPERTIES ({1})\r\n", memberIndent, this.properties.Count);
            List<SimulationProperty> properties = new List<SimulationProperty>();
            this.properties.Fill(ref properties);
            properties.Sort(delegate (SimulationProperty a, SimulationProperty b)
            {
                return a.Name.CompareTo(b.Name);
            });
            for (int i = 0; i < properties.Count; i++)
            {
                SimulationProperty property = properties[i];
                // Each property line shows the round-trip "R" text of the value and the hyphenated
                // hex of its four float bytes; values with magnitude below float.Epsilon are
                // written as 0.0f first, so positive zero, negative zero and tiny values print
                // identical bytes.
                content.AppendFormat("{0} {1} {2}\r\n", descriptorIndex + (string)property.Name, property.Value.ToString("R"), BitConverter.ToString(BitConverter.GetBytes(Math.Abs(property.Value) < float.Epsilon ? 0.0f : property.Value)));
            }
            // ChildrenOnly children are left out of both the count and the recursion.
            List<SimulationObject> childrenList = new List<SimulationObject>(this.children.Where(so => so.ModifierForward != ModifierForwardType.ChildrenOnly));
            content.AppendFormat("{0}CHILDREN ({1})\r\n", memberIndent, childrenList.Count);
            childrenList.Sort(delegate (SimulationObject a, SimulationObject b)
            {
                return a.Name.CompareTo(b.Name);
            });
            for (int i = 0; i < childrenList.Count; i++)
            {
                SimulationObject child = childrenList[i];
                child.DumpAsText(content, descriptorIndex);
            }
        }

        /// <summary>
        /// Produces a binary fingerprint of the object and its subtree: length-prefixed name
        /// strings from BinaryWriter, descriptor names and name/value pairs sorted by name, then
        /// each child's own bytes. No counts or separators are written, and float values are stored
        /// with their exact bits, unlike the text dump.
        /// </summary>
        public byte[] DumpAsBytes()
        {
            MemoryStream memoryStream = new MemoryStream();
            using (BinaryWriter writer = new BinaryWriter(memoryStream))
            {
                writer.Write((string)Name);
                List<SimulationDescriptorHolder> descriptorHolders = new List<SimulationDescriptorHolder>(DescriptorHolders);
                descriptorHolders.Sort(delegate (SimulationDescriptorHolder a, SimulationDescriptorHolder b)
                {
                    return a.Descriptor.Name.CompareTo(b.Descriptor.Name);
                });
                for (int i = 0; i < descriptorHolders.Count; i++)
                {
                    SimulationDescriptorHolder descriptorHolder = descriptorHolders[i];
                    writer.Write((string)descriptorHolder.Descriptor.Name);
                }
                List<SimulationProperty> properties = new List<SimulationProperty>();
                this.properties.Fill(ref properties);
                properties.Sort(delegate (SimulationProperty a, SimulationProperty b)
                {
                    return a.Name.CompareTo(b.Name);
                });
                for (int i = 0; i < properties.Count; i++)
                {
                    SimulationProperty property = properties[i];
                    writer.Write((string)property.Name);
                    writer.Write(property.Value);
                }
                List<SimulationObject> childrenList = new List<SimulationObject>(this.children);
                childrenList.Sort(delegate (SimulationObject a, SimulationObject b)
                {
                    return a.Name.CompareTo(b.Name);
                });
                for (int i = 0; i < childrenList.Count; i++)
                {
                    SimulationObject child = childrenList[i];
                    // ChildrenOnly children are skipped, matching the text dump; the child's bytes
                    // are appended raw with no length prefix.
                    if (child.ModifierForward != ModifierForwardType.ChildrenOnly)
                    {
                        writer.Write(child.DumpAsBytes());
                    }
                }
            }
            // Disposing the writer has already closed the stream, but MemoryStream.ToArray still
            // returns the buffered bytes after close.
            byte[] bytes = memoryStream.ToArray();
            memoryStream.Close();
            return bytes;
        }

        /// <summary>
        /// Builds the slash path from the root down by recursing through parents; a root named A
        /// with a child B gives "/A/B".
        /// </summary>
        private static string BuildPath(SimulationObject simulationObject)
        {
            if (simulationObject.parent == null)
            {
                return "/" + (string)simulationObject.Name;
            }
            return BuildPath(simulationObject.parent) + "/" + (string)simulationObject.Name;
        }

        /// <summary>
        /// Restores name, descriptors, property base values and tags in that order. Descriptors
        /// come first because they create the properties; a Property element whose name matches no
        /// existing property is read and discarded, and a descriptor name missing from the
        /// database, or a missing database, is silently skipped.
        /// </summary>
        public virtual void ReadXml(XmlReader reader)
        {
            Name = (StaticString)reader.GetAttribute("Name");
            reader.ReadStartElement();
            IDatabase<SimulationDescriptor> simulationDescriptorDatabase = Databases.GetDatabase<SimulationDescriptor>(false);
            SimulationDescriptor simulationDescriptor = null;
            reader.ReadStartElement("Descriptors");
            while (reader.IsStartElement("Descriptor"))
            {
                string descriptorName = reader.GetAttribute("Name");
                // The Descriptor elements written by WriteXml carry only a Name attribute and no
                // content, so only the start element is consumed here.
                reader.ReadStartElement("Descriptor");
                if (simulationDescriptorDatabase != null && simulationDescriptorDatabase.TryGetValue((StaticString)descriptorName, out simulationDescriptor))
                {
                    Unsafe_AddDescriptor(simulationDescriptor);
                }
            }
            reader.ReadEndElement("Descriptors");
            reader.ReadStartElement("Properties");
            while (reader.IsStartElement("Property"))
            {
                string name = reader.GetAttribute("Name");
                reader.ReadStartElement("Property");
                // The value is read before the name check so the reader always advances past the
                // element, even when the name is empty.
                float value = reader.ReadString<float>();
                if (!string.IsNullOrEmpty(name))
                {
                    SimulationProperty simulationProperty = Unsafe_GetProperty((StaticString)name);
                    if (simulationProperty != null)
                    {
                        simulationProperty.SetSerializedBaseValue(value);
                    }
                }
                reader.ReadEndElement("Property");
            }
            reader.ReadEndElement("Properties");
            // Tags are parsed into the existing tag set; tags the added descriptors already put
            // there are kept.
            string tags = reader.ReadElementString("Tags");
            if (!string.IsNullOrEmpty(tags))
            {
                Tags.ParseTags(tags);
            }
        }

        /// <summary>
        /// Writes only what ReadXml reads back: the name as an attribute on the element the caller
        /// opened, descriptor names, serializable properties and the tag string. Descriptors
        /// flagged not serializable are omitted, so reading the XML back will not restore the
        /// properties or modifiers they would have created.
        /// </summary>
        public virtual void WriteXml(XmlWriter writer)
        {
            writer.WriteAttributeString("Name", this.Name);
            writer.WriteStartElement("Descriptors");
            for (int i = 0; i < DescriptorHolders.Count; ++i)
            {
                SimulationDescriptorHolder holder = DescriptorHolders[i];
                if (holder.Descriptor.IsSerializable == false)
                {
                    continue;
                }
                writer.WriteStartElement("Descriptor");
                writer.WriteAttributeString("Name", holder.Descriptor.Name);
                writer.WriteEndElement();
            }
            writer.WriteEndElement();
            writer.WriteStartElement("Properties");
            for (int i = 0; i < this.properties.Count; ++i)
            {
                // Get the property
                SimulationProperty simulationProperty = this.properties.Data[i];
                // Serialize properties only if it is required to do so
                if (simulationProperty.IsSerializable == false)
                {
                    continue;
                }
                writer.WriteStartElement("Property");
                writer.WriteAttributeString("Name", simulationProperty.Name);
                writer.WriteString(simulationProperty.GetSerializedValue());
                writer.WriteEndElement();
            }
            writer.WriteEndElement();
            writer.WriteElementString("Tags", this.Tags.ToString());
        }

        /// <summary>
        /// Each public method below takes SyncObject and delegates to the Unsafe_ method of the
        /// same name; call the Unsafe_ forms only while already holding the lock.
        /// </summary>
        public void AddChild(SimulationObject child)
        {
            lock (SyncObject)
            {
                this.Unsafe_AddChild(child);
            }
        }

        public void AddChild_ModifierForwardType_ChildrenOnly(SimulationObject child)
        {
            lock (SyncObject)
            {
                this.Unsafe_AddChild_ModifierForwardType_ChildrenOnly(child);
            }
        }

        public void AddDescriptor(SimulationDescriptor descriptor)
        {
            lock (SyncObject)
            {
                this.Unsafe_AddDescriptor(descriptor);
            }
        }

        public void CloneProperty(SimulationProperty propertyToClone)
        {
            lock (SyncObject)
            {
                this.Unsafe_CloneProperty(propertyToClone);
            }
        }

        public bool ContainsProperty(StaticString propertyName)
        {
            lock (SyncObject)
            {
                return this.Unsafe_ContainsProperty(propertyName);
            }
        }

        public void Dispose()
        {
            lock (SyncObject)
            {
                this.Dispose(true);
            }
        }

        public SimulationDescriptor GetDescriptorFromType(StaticString type)
        {
            lock (SyncObject)
            {
                return this.Unsafe_GetDescriptorFromType(type);
            }
        }

        /// <summary>
        /// Appends every descriptor whose Type equals the given type; the list is not cleared
        /// first, so repeated calls accumulate.
        /// </summary>
        public void FillDescriptorListFromType(StaticString type, ref List<SimulationDescriptor> descriptors)
        {
            lock (SyncObject)
            {
                for (int i = 0; i < this.descriptorHolders.Count; i++)
                {
                    if (this.descriptorHolders[i].Descriptor.Type == type)
                    {
                        descriptors.Add(this.descriptorHolders[i].Descriptor);
                    }
                }
            }
        }

        public StaticString GetDescriptorNameFromType(StaticString type)
        {
            lock (SyncObject)
            {
                return this.Unsafe_GetDescriptorNameFromType(type);
            }
        }

        public SimulationProperty GetProperty(StaticString name)
        {
            lock (SyncObject)
            {
                return this.Unsafe_GetProperty(name);
            }
        }

        public float GetPropertyBaseValue(StaticString name)
        {
            lock (SyncObject)
            {
                return this.Unsafe_GetPropertyBaseValue(name);
            }
        }

        public int GetPropertyIndex(StaticString name)
        {
            lock (SyncObject)
            {
                return this.Unsafe_GetPropertyIndex(name);
            }
        }

        /// <summary>
        /// Returns the cached Value, which may be stale until Refresh has recomputed dirty
        /// properties; a missing property yields 0.
        /// </summary>
        public float GetPropertyValue(StaticString name)
        {
            lock (SyncObject)
            {
                return this.Unsafe_GetPropertyValue(name);
            }
        }

        public bool IsPropertyDirty(StaticString propertyName)
        {
            lock (SyncObject)
            {
                return this.Unsafe_IsPropertyDirty(propertyName);
            }
        }

        public void Refresh()
        {
            lock (SyncObject)
            {
                this.Unsafe_Refresh();
            }
        }

        public void RemoveAllDescriptors()
        {
            lock (SyncObject)
            {
                this.Unsafe_RemoveAllDescriptors();
            }
        }

        public void RemoveAllDescriptors_ModifierForwardType_ChildrenOnly()
        {
            lock (SyncObject)
            {
                this.Unsafe_RemoveAllDescriptors_ModifierForwardType_ChildrenOnly();
            }
        }

        public void RemoveChild(SimulationObject child)
        {
            lock (SyncObject)
            {
                this.Unsafe_RemoveChild(child);
            }
        }

        public void RemoveChild_ModifierForwardType_ChildrenOnly(SimulationObject child)
        {
            lock (SyncObject)
            {
                this.Unsafe_RemoveChild_ModifierForwardType_ChildrenOnly(child);
            }
        }

        public bool RemoveDescriptor(SimulationDescriptor descriptor)
        {
            lock (SyncObject)
            {
                return this.Unsafe_RemoveDescriptor(descriptor);
            }
        }

        public bool RemoveDescriptorByName(StaticString descriptorName)
        {
            lock (SyncObject)
            {
                return this.Unsafe_RemoveDescriptorByName(descriptorName);
            }
        }

        public bool RemoveDescriptorsByType(StaticString descriptorType)
        {
            lock (SyncObject)
            {
                return this.Unsafe_RemoveDescriptorsByType(descriptorType);
            }
        }

        public void Rename(StaticString newName)
        {
            lock (SyncObject)
            {
                this.Unsafe_Rename(newName);
            }
        }

        public void SetPropertyBaseValue(StaticString propertyName, float value)
        {
            lock (SyncObject)
            {
                this.Unsafe_SetPropertyBaseValue(propertyName, value);
            }
        }

        /// <summary>
        /// Matches by modifier descriptor and holder context rather than by reference, because
        /// removals often arrive as newly built provider instances; only the first match is
        /// removed, so a provider added twice needs two removals.
        /// </summary>
        internal void Unsafe_ApplyAscendantProvider(SimulationModifierProvider provider, bool removing)
        {
            if (removing)
            {
                for (int i = 0; i < this.ascendantProviders.Count; i++)
                {
                    if (this.ascendantProviders[i].InternalModifierDescriptor == provider.InternalModifierDescriptor && this.ascendantProviders[i].InternalDescriptorHolder.Context == provider.InternalDescriptorHolder.Context)
                    {
                        this.ascendantProviders.RemoveAt(i);
                        break;
                    }
                }
            }
            else
            {
                this.ascendantProviders.Add(provider);
            }
        }

        /// <summary>
        /// Same matching and single-removal rule as the ascendant list.
        /// </summary>
        internal void Unsafe_ApplyDescendantProvider(SimulationModifierProvider provider, bool removing)
        {
            if (removing)
            {
                for (int i = 0; i < this.descendantProviders.Count; i++)
                {
                    if (this.descendantProviders[i].InternalModifierDescriptor == provider.InternalModifierDescriptor && this.descendantProviders[i].InternalDescriptorHolder.Context == provider.InternalDescriptorHolder.Context)
                    {
                        this.descendantProviders.RemoveAt(i);
                        break;
                    }
                }
            }
            else
            {
                this.descendantProviders.Add(provider);
            }
        }

        /// <summary>
        /// Attaches or detaches one provider on the property named by its modifier descriptor. A
        /// missing or sealed target property makes both directions do nothing. Bind-on-source
        /// providers from another object also add or release a dependency entry on that source, so
        /// the source's dirtiness reaches this object.
        /// </summary>
        internal void Unsafe_ApplyModifierProvider(SimulationModifierProvider provider, bool removing)
        {
            if (removing)
            {
                int propertyIndex = this.properties.BinarySearch(provider.InternalModifierDescriptor.TargetPropertyName);
                if (propertyIndex < 0)
                {
                    return;
                }
                SimulationProperty property = this.properties.Data[propertyIndex];
                if (property.InternalPropertyDescriptor.IsSealed)
                {
                    return;
                }
                for (int i = property.InternalModifierProviders.Count, j = 0; j < i; j++)
                {
                    // As with the provider lists, identity is descriptor plus context, since the
                    // provider being removed may be a fresh instance built from the same holder.
                    if (property.InternalModifierProviders.Data[j].InternalModifierDescriptor == provider.InternalModifierDescriptor && property.InternalModifierProviders.Data[j].InternalDescriptorHolder.Context == provider.InternalDescriptorHolder.Context)
                    {
                        property.InternalModifierProviders.RemoveAt(j);
                        // Marking dirty before the operands are removed still propagates through
                        // the old operand relationships.
                        this.SetPropertyDirty(propertyIndex);
                        if (provider.InternalModifierDescriptor.IsBindOnSource && provider.InternalDescriptorHolder.Context != this)
                        {
                            provider.InternalDescriptorHolder.Context.RemoveDependency(this);
                            property.RemoveProviderOperands(provider, true);
                        }
                        else
                        {
                            property.RemoveProviderOperands(provider, false);
                        }
                        break;
                    }
                }
            }
            else
            {
                int propertyIndex = this.properties.BinarySearch(provider.InternalModifierDescriptor.TargetPropertyName);
                if (propertyIndex < 0)
                {
                    return;
                }
                SimulationProperty property = this.properties.Data[propertyIndex];
                if (property.InternalPropertyDescriptor.IsSealed)
                {
                    return;
                }
                if (provider.InternalModifierDescriptor.IsBindOnSource && provider.InternalDescriptorHolder.Context != this)
                {
                    provider.InternalDescriptorHolder.Context.AddDependency(this);
                    property.AddProviderOperands(provider, true);
                }
                else
                {
                    property.AddProviderOperands(provider, false);
                    // Local operands can change the order in which this object's properties must
                    // be evaluated, so when checkDependancies finds an operand not placed before
                    // the target, the order is flagged for a rebuild on the next Refresh.
                    if (this.orderedPropertyIndexes != null && !provider.InternalModifierDescriptor.ForEachPropertyOperand(checkDependancies, this, provider))
                    {
                        this.SetDirtyFlags(DirtyFlags.ModifierOrders);
                    }
                }
                // The provider is stored on the property after operands and dependency are in
                // place, then the property is dirtied so Refresh picks up its new contribution.
                property.InternalModifierProviders.Insert(provider);
                this.SetPropertyDirty(propertyIndex);
            }
        }

        /// <summary>
        /// Attaches a child under its name. Null, unnamed and same-named children are rejected with
        /// a warning. A child that already has a parent is detached first, then provider flows are
        /// set up in both directions, and finally dirtiness is raised so parent properties composed
        /// from children are recomputed.
        /// </summary>
        internal void Unsafe_AddChild(SimulationObject child)
        {
            if (child == null)
            {
                Diagnostics.LogWarning("Cannot add a null simulation object, ignoring...");
                return;
            }
            if (StaticString.IsNullOrEmpty(child.Name))
            {
                Diagnostics.LogWarning("Cannot add a simulation object with an empty name, ignoring...");
                return;
            }
            // children is kept sorted by name; a non-negative result means a child with that name
            // is already present, otherwise ~targetIndex is the insertion point used below.
            int targetIndex = children.BinarySearch(match => match.Name.CompareTo(child.Name));
            if (targetIndex >= 0)
            {
                Diagnostics.LogWarning("Cannot add a simulation object twice to the same parent, ignoring...");
                return;
            }
            if (child.parent != null)
            {
                Diagnostics.Assert(child.parent != this);
                child.parent.Unsafe_RemoveChild(child);
            }
            // While the child was a root, its ascendant providers whose path has Root at their
            // current index applied to the child itself; it is about to stop being a root, so
            // those are withdrawn. Unsafe_RemoveChild reapplies them when the child becomes a root
            // again.
            SimulationModifierProvider provider = null;
            int count = child.ascendantProviders.Count;
            for (int i = 0; i < count; i++)
            {
                provider = child.ascendantProviders[i];
                if (provider.InternalModifierDescriptor.Path.ContainsAt(Path<SimulationObject>.Root, provider.PathIndex))
                {
                    child.Unsafe_ApplyModifierProvider(provider, true);
                }
            }

            // The parent link is set before the traversals below so paths can walk between parent
            // and child.
            child.parent = this;
            children.Insert(~targetIndex, child);
            SimulationGlobal.Unsafe_RemoveRoot(child);

            SimulationPathContext pathContext = SimulationPathContext.GetPathContext();
            // A ParentOnly object does not forward its descendant providers to new children.
            if (ModifierForward != ModifierForwardType.ParentOnly)
            {
                for (int i = descendantProviders.Count, j = 0; j < i; j++)
                {
                    pathContext.Reset(descendantProviders[j], false);
                    pathContext.Traverse(child);
                }
            }
            // A ChildrenOnly child does not push its ascendant providers to this object.
            if (child.ModifierForward != ModifierForwardType.ChildrenOnly)
            {
                count = child.ascendantProviders.Count;
                for (int i = 0; i < count; i++)
                {
                    pathContext.Reset(child.ascendantProviders[i], false);
                    pathContext.Traverse(this);
                }
            }
            SimulationPathContext.ReleasePathContext(pathContext);
            // Only children that take part in upward forwarding make this object dirty;
            // ChildrenOnly children leave its flags and properties untouched.
            if (child.ModifierForward != ModifierForwardType.ChildrenOnly)
            {
                this.SetDirtyFlags(DirtyFlags.Children);
                this.PropagateChildrenChanged(child);
                this.PropagateDirtyTags();
            }
        }

        /// <summary>
        /// Attaches a child that only receives providers from above. A child not marked
        /// ChildrenOnly is routed to the full Unsafe_AddChild. Otherwise the same name checks
        /// apply, descendant providers are pushed into the child, and no dirty flags or tag
        /// propagation are raised on this object.
        /// </summary>
        internal void Unsafe_AddChild_ModifierForwardType_ChildrenOnly(SimulationObject child)
        {
            if (child == null)
            {
                Diagnostics.LogWarning("Cannot add a null simulation object, ignoring...");
                return;
            }
            if (StaticString.IsNullOrEmpty(child.Name))
            {
                Diagnostics.LogWarning("Cannot add a simulation object with an empty name, ignoring...");
                return;
            }
            if (child.ModifierForward != ModifierForwardType.ChildrenOnly)
            {
                Unsafe_AddChild(child);
                return;
            }
            int targetIndex = children.BinarySearch(match => match.Name.CompareTo(child.Name));
            if (targetIndex >= 0)
            {
                Diagnostics.LogWarning("Cannot add a simulation object twice to the same parent, ignoring...");
                return;
            }
            if (child.parent != null)
            {
                Diagnostics.Assert(child.parent != this);
                // The old parent is left with the matching removal, which falls back to the full
                // removal if the child's forward type no longer matches.
                child.parent.Unsafe_RemoveChild_ModifierForwardType_ChildrenOnly(child);
            }
            child.parent = this;
            children.Insert(~targetIndex, child);
            SimulationGlobal.Unsafe_RemoveRoot(child);

            SimulationPathContext pathContext = SimulationPathContext.GetPathContext();
            if (ModifierForward != ModifierForwardType.ParentOnly)
            {
                for (int i = 0; i < this.descendantProviders.Count; i++)
                {
                    pathContext.Reset(this.descendantProviders[i], false);
                    pathContext.Traverse(child);
                }
            }
            SimulationPathContext.ReleasePathContext(pathContext);
        }

        /// <summary>
        /// Adds the descriptor's missing properties, its name as a tag and its modifiers.
        /// Properties that already exist are kept as they are, including base values and providers.
        /// The descriptor is not checked for duplicates; adding it twice creates a second holder.
        /// </summary>
        internal void Unsafe_AddDescriptor(SimulationDescriptor descriptor)
        {
            if (descriptor == null)
            {
                return;
            }
            for (int i = 0; descriptor.SimulationPropertyDescriptors != null && i < descriptor.SimulationPropertyDescriptors.Length; i++)
            {
                int propertyIndex = this.properties.BinarySearch(descriptor.SimulationPropertyDescriptors[i].Name);
                if (propertyIndex >= 0)
                {
                    continue;
                }
                // ~propertyIndex is the insertion point, so the name order of properties is
                // preserved.
                this.Unsafe_AddProperty(~propertyIndex, SimulationHelpers.CreateSimulationProperty(descriptor.SimulationPropertyDescriptors[i], this));
            }

            // Providers matching the tag are withdrawn before the tag is added and traversed again
            // after, so each ends up applied according to the updated tag set.
            this.CheckProvidersAgainstRemovingTag(descriptor.Name);
            this.Tags.AddTag(descriptor.Name);
            SimulationPathContext pathContext = SimulationPathContext.GetPathContext();
            SimulationDescriptorHolder descriptorHolder = new SimulationDescriptorHolder(this, descriptor);
            if (descriptor.SimulationModifierDescriptors != null)
            {
                for (int i = 0; i < descriptor.SimulationModifierDescriptors.Length; i++)
                {
                    pathContext.Reset(new SimulationModifierProvider(descriptorHolder, descriptor.SimulationModifierDescriptors[i], 0), false);
                    pathContext.Traverse(this);
                }
            }
            SimulationPathContext.ReleasePathContext(pathContext);
            // The new holder is added only after CheckProvidersAgainstNewTag, because that method
            // walks descriptorHolders and would otherwise traverse the new descriptor's modifiers
            // a second time.
            this.CheckProvidersAgainstNewTag(descriptor.Name);
            this.DescriptorHolders.Add(descriptorHolder);
            this.SetDirtyFlags(DirtyFlags.Tags);
            this.PropagateDirtyTags();
        }

        /// <summary>
        /// Copies state from a property with the same name onto this object's property and dirties
        /// it; a name this object lacks is ignored.
        /// </summary>
        internal void Unsafe_CloneProperty(SimulationProperty propertyToClone)
        {
            Diagnostics.Assert(propertyToClone != null);
            Diagnostics.Assert(!StaticString.IsNullOrEmpty(propertyToClone.InternalPropertyName));
            int propertyIndex = this.Unsafe_GetPropertyIndex(propertyToClone.InternalPropertyName);
            if (propertyIndex < 0)
            {
                return;
            }
            SimulationProperty property = this.properties.Data[propertyIndex];
            Diagnostics.Assert(property != null);
            property.CloneProperty(propertyToClone);
            this.SetPropertyDirty(propertyIndex);
        }

        internal bool Unsafe_ContainsProperty(StaticString propertyName)
        {
            int propertyIndex = this.Unsafe_GetPropertyIndex(propertyName);
            return propertyIndex >= 0;
        }

        /// <summary>
        /// Returns the first holder whose descriptor Type handle matches, or null when none does;
        /// the name variant below returns StaticString.Empty instead.
        /// </summary>
        internal SimulationDescriptor Unsafe_GetDescriptorFromType(StaticString type)
        {
            for (int i = DescriptorHolders.Count, j = 0; j < i; j++)
            {
                if (DescriptorHolders[j].Descriptor.Type.Handle == type.Handle)
                {
                    return DescriptorHolders[j].Descriptor;
                }
            }
            return null;
        }

        internal StaticString Unsafe_GetDescriptorNameFromType(StaticString type)
        {
            for (int i = this.DescriptorHolders.Count, j = 0; j < i; j++)
            {
                if (this.DescriptorHolders[j].Descriptor.Type.Handle == type.Handle)
                {
                    return this.DescriptorHolders[j].Descriptor.Name;
                }
            }
            return StaticString.Empty;
        }

        internal SimulationProperty Unsafe_GetProperty(StaticString name)
        {
            return this.properties.BinaryFind(name);
        }

        internal SimulationProperty Unsafe_GetPropertyByHandle(int handle)
        {
            return this.properties.BinaryFind(handle);
        }

        /// <summary>
        /// Computes the property's value on demand through a refresh context with the third
        /// argument true and returns the context's result without storing it in Value or clearing
        /// the dirty bit; a missing property yields 0.
        /// </summary>
        internal float Unsafe_GetPropertyBaseValue(StaticString name)
        {
            SimulationProperty property = this.properties.BinaryFind(name);
            if (property == null)
            {
                return 0f;
            }
            SimulationPropertyRefreshContext context = SimulationPropertyRefreshContext.GetContext(-1);
            context.Process(property, this, true, null);
            return context.InternalCurrentValue;
        }

        internal int Unsafe_GetPropertyIndex(StaticString name)
        {
            return this.properties.BinarySearch(name);
        }

        internal float Unsafe_GetPropertyValue(StaticString name)
        {
            SimulationProperty property = this.properties.BinaryFind(name);
            if (property == null)
            {
                return 0f;
            }
            return property.Value;
        }

        internal bool Unsafe_IsPropertyDirty(StaticString propertyName)
        {
            int propertyIndex = this.properties.BinarySearch(propertyName);
            return propertyIndex >= 0 && this.Unsafe_IsPropertyDirty(propertyIndex);
        }

        /// <summary>
        /// Children are refreshed first so that same-named child properties, which feed parent
        /// properties through PropagateDirtyProperty and PropagateChildrenChanged, already hold
        /// current values. The order is rebuilt before properties are recomputed because
        /// PropertiesRefresh walks orderedPropertyIndexes.
        /// </summary>
        internal void Unsafe_Refresh()
        {
            if ((this.dirty & (uint)DirtyFlags.Children) > 0u)
            {
                for (int i = this.children.Count, j = 0; j < i; j++)
                {
                    this.children[j].Unsafe_Refresh();
                }
            }
            if ((this.dirty & (uint)DirtyFlags.ModifierOrders) > 0u)
            {
                this.UpdatePropertiesOrder();
            }
            if ((this.dirty & (uint)DirtyFlags.Properties) > 0u)
            {
                this.PropertiesRefresh();
            }
            // Clearing every flag, AllPropertiesDirty included, lets later changes set them again;
            // property bits are cleared one by one as each property is recomputed.
            this.dirty = 0u;
        }

        /// <summary>
        /// Removes holders from the end until none remain, each through the full removal path, then
        /// zeroes the base value of any property still present and marks the object dirty.
        /// </summary>
        internal void Unsafe_RemoveAllDescriptors()
        {
            while (this.DescriptorHolders.Count > 0)
            {
                SimulationDescriptorHolder descriptorHolder = this.DescriptorHolders[this.DescriptorHolders.Count - 1];
                this.RemoveDescriptor(descriptorHolder);
            }
            for (int i = 0; i < this.properties.Count; i++)
            {
                this.properties.Data[i].BaseValue = 0f;
            }
            this.SetDirtyFlags(DirtyFlags.Properties);
            this.PropagateDirtyTags();
        }

        /// <summary>
        /// Clears everything without path traversal: dependencies, holders, tags and every
        /// property's providers and operands. Before clearing, each bind-on-source provider from
        /// another object releases its dependency count on that source. Properties themselves
        /// remain, with base value 0.
        /// </summary>
        internal void Unsafe_RemoveAllDescriptors_ModifierForwardType_ChildrenOnly()
        {
            this.dependencies.Clear();
            this.DescriptorHolders.Clear();
            this.tags.Clear();
            if (this.properties != null)
            {
                for (int i = 0; i < this.properties.Count; i++)
                {
                    for (int j = 0; j < this.Properties.Data[i].InternalModifierProviders.Count; j++)
                    {
                        SimulationModifierProvider modifierProvider = this.properties.Data[i].InternalModifierProviders.Data[j];
                        if (modifierProvider.InternalModifierDescriptor.IsBindOnSource && modifierProvider.InternalDescriptorHolder.Context != this)
                        {
                            modifierProvider.InternalDescriptorHolder.Context.RemoveDependency(this);
                        }
                    }
                    this.properties.Data[i].BaseValue = 0f;
                    this.properties.Data[i].InternalModifierProviders.Clear();
                    this.properties.Data[i].InternalOtherObjectOperands.Clear();
                    this.properties.Data[i].InternalOperands.Clear();
                }
                // All bits, including spare ones past the last property, are set directly, so no
                // propagation to the parent or dependents happens here.
                for (int i = 0; i < this.propertyBits.Length; i++)
                {
                    this.propertyBits[i] = 0xFF;
                }
                this.SetDirtyFlags(DirtyFlags.Properties);
            }
        }

        /// <summary>
        /// Detaches a child, mirroring Unsafe_AddChild. Providers are withdrawn in both directions
        /// while the parent link still exists so paths can walk between the two, then the child is
        /// unlinked, becomes a root again and gets back its root-path providers. A child that is
        /// not in the list is ignored.
        /// </summary>
        internal void Unsafe_RemoveChild(SimulationObject child)
        {
            if (child == null)
            {
                return;
            }
            if (!this.children.Contains(child))
            {
                return;
            }

            SimulationPathContext pathContext = SimulationPathContext.GetPathContext();
            if (child.ModifierForward != ModifierForwardType.ChildrenOnly)
            {
                // Only non-ChildrenOnly children pushed ascendant providers to this object, so
                // only they are withdrawn here.
                for (int i = 0; i < child.ascendantProviders.Count; i++)
                {
                    pathContext.Reset(child.ascendantProviders[i], true);
                    pathContext.Traverse(this);
                }
            }
            if (ModifierForward != ModifierForwardType.ParentOnly)
            {
                for (int i = 0; i < this.descendantProviders.Count; i++)
                {
                    pathContext.Reset(this.descendantProviders[i], true);
                    pathContext.Traverse(child);
                }
            }
            SimulationPathContext.ReleasePathContext(pathContext);
            child.parent = null;
            children.Remove(child);
            SimulationGlobal.Unsafe_AddRoot(child);
            // Now a root again, the child reapplies ascendant providers whose path has Root at
            // their index, undoing the withdrawal done in Unsafe_AddChild.
            for (int i = 0; i < child.ascendantProviders.Count; i++)
            {
                if (child.ascendantProviders[i].InternalModifierDescriptor.Path.ContainsAt(Path<SimulationObject>.Root, child.ascendantProviders[i].PathIndex))
                {
                    child.Unsafe_ApplyModifierProvider(child.ascendantProviders[i], false);
                }
            }
            // Dirtiness is raised so parent properties composed from children are recomputed
            // without this child.
            this.SetDirtyFlags(DirtyFlags.Children);
            this.PropagateChildrenChanged(child);
            this.PropagateDirtyTags();
        }

        /// <summary>
        /// Unlinks a ChildrenOnly child without withdrawing providers or raising dirtiness; other
        /// children go through the locked RemoveChild, which the reentrant lock allows. The
        /// unlinked child is not registered as a root here.
        /// </summary>
        internal void Unsafe_RemoveChild_ModifierForwardType_ChildrenOnly(SimulationObject child)
        {
            if (child == null)
            {
                return;
            }
            if (!this.children.Contains(child))
            {
                return;
            }
            if (child.ModifierForward != ModifierForwardType.ChildrenOnly)
            {
                this.RemoveChild(child);
                return;
            }
            child.parent = null;
            this.children.Remove(child);
        }

        /// <summary>
        /// The holder is found by descriptor name, not by reference, so any descriptor instance
        /// with the same name removes the first matching holder.
        /// </summary>
        internal bool Unsafe_RemoveDescriptor(SimulationDescriptor descriptor)
        {
            if (descriptor == null)
            {
                return false;
            }
            SimulationDescriptorHolder descriptorHolder = DescriptorHolders.Find(match => match.Descriptor.Name == descriptor.Name);
            if (descriptorHolder == null)
            {
                return false;
            }
            this.RemoveDescriptor(descriptorHolder);
            this.PropagateDirtyTags();
            return true;
        }

        internal bool Unsafe_RemoveDescriptorByName(StaticString descriptorName)
        {
            SimulationDescriptorHolder descriptorHolder = this.DescriptorHolders.Find(match => match.Descriptor.Name == descriptorName);
            if (descriptorHolder == null)
            {
                return false;
            }
            this.RemoveDescriptor(descriptorHolder);
            this.PropagateDirtyTags();
            return true;
        }

        internal bool Unsafe_RemoveDescriptorsByType(StaticString descriptorType)
        {
            bool hasRemoved = false;
            // Walking backwards keeps the remaining indexes valid while RemoveDescriptor removes
            // holders from the list.
            for (int i = DescriptorHolders.Count - 1; i >= 0; i--)
            {
                if (DescriptorHolders[i].Descriptor.Type == descriptorType)
                {
                    hasRemoved = true;
                    RemoveDescriptor(DescriptorHolders[i]);
                }
            }
            if (hasRemoved)
            {
                PropagateDirtyTags();
            }
            return hasRemoved;
        }

        /// <summary>
        /// Renaming is refused while parented because the parent's children list is kept sorted by
        /// name and located by BinarySearch; a rename in place would break that order.
        /// </summary>
        internal void Unsafe_Rename(StaticString newName)
        {
            if (this.parent != null)
            {
                Diagnostics.LogWarning("Cannot rename the object as it already has a parent.");
                return;
            }
            this.Name = newName;
        }

        internal void Unsafe_SetPropertyBaseValue(StaticString propertyName, float value)
        {
            int propertyIndex = this.Unsafe_GetPropertyIndex(propertyName);
            if (propertyIndex < 0)
            {
                return;
            }
            SimulationProperty property = this.properties.Data[propertyIndex];
            // Writing the same value again leaves the dirty bit and flags untouched, so no refresh
            // work is queued.
            if (property.BaseValue != value)
            {
                property.BaseValue = value;
                this.SetPropertyDirty(propertyIndex);
            }
        }

        /// <summary>
        /// Inserts a property at its sorted index while keeping the per-index side data aligned:
        /// dirty bits above the insertion point shift up one place, ordered entries at or above it
        /// are incremented, and the new property is appended at the end of the evaluation order
        /// until the next rebuild.
        /// </summary>
        internal void Unsafe_AddProperty(int propertyIndex, SimulationProperty property)
        {
            // Example: with 8 properties and one byte of bits, inserting the ninth grows the array
            // to two bytes.
            if (this.properties.Count >= this.propertyBits.Length * 8)
            {
                Array.Resize(ref this.propertyBits, this.propertyBits.Length + 1);
            }
            // Appending at the end needs no shift. Example, insert at 3 into byte 0x8A (bits 1, 3,
            // 7): carry takes bit 7, upperMask is 0x7F8, upperBits is 0x110, and the byte becomes
            // 0x12 (bits 1 and 4); the new bit 3 is clear, and the next byte shifts left taking
            // the carry into bit 0.
            if (propertyIndex != this.properties.Count)
            {
                const byte highBit = 0x80;
                int byteIndex = propertyIndex >> 3;
                int bitIndex = propertyIndex & 7;
                int carry = this.propertyBits[byteIndex] & highBit;
                int upperMask = 0xFF << bitIndex;
                int upperBits = (this.propertyBits[byteIndex] & upperMask) << 1;
                this.propertyBits[byteIndex] = (byte)((this.propertyBits[byteIndex] & ~upperMask) | upperBits);
                for (int i = byteIndex + 1; i < this.propertyBits.Length; i++)
                {
                    int nextCarry = this.propertyBits[i] & highBit;
                    this.propertyBits[i] = (byte)(this.propertyBits[i] << 1);
                    if (carry > 0)
                    {
                        this.propertyBits[i]++;
                    }
                    carry = nextCarry;
                }
            }
            this.properties.Insert(propertyIndex, property);
            // Ordered entries pointing at or above the insertion index now refer to properties one
            // slot further on.
            if (this.orderedPropertyIndexes != null)
            {
                ushort insertedIndex = (ushort)propertyIndex;
                for (int i = 0; i < this.orderedPropertyIndexes.Length; i++)
                {
                    if (this.orderedPropertyIndexes[i] >= insertedIndex)
                    {
                        this.orderedPropertyIndexes[i]++;
                    }
                }
                Array.Resize(ref this.orderedPropertyIndexes, this.orderedPropertyIndexes.Length + 1);
                this.orderedPropertyIndexes[this.orderedPropertyIndexes.Length - 1] = insertedIndex;
            }
            // The new bit is clear after the shift, so SetPropertyDirty sets it and propagates to
            // the parent and dependents.
            this.SetPropertyDirty(propertyIndex);
            this.SetDirtyFlags(DirtyFlags.Properties);
            // Proportional properties change the evaluation order, so the order is flagged for a
            // rebuild.
            if (property is SimulationProperty_Proportional)
            {
                this.SetDirtyFlags(DirtyFlags.ModifierOrders);
            }
            if (this.DebugInfo != null)
            {
                this.DebugInfo.AddProperty(propertyIndex);
            }
        }

        /// <summary>
        /// Re-checks providers against a tag applied across a subtree and flags Tags on this object
        /// and every descendant; the tag set itself is not changed here.
        /// </summary>
        internal void Unsafe_AddGlobalTag(StaticString tag)
        {
            this.CheckProvidersAgainstNewTag(tag);
            this.SetDirtyFlags(DirtyFlags.Tags);
            for (int i = this.children.Count, j = 0; j < i; j++)
            {
                this.children[j].Unsafe_AddGlobalTag(tag);
            }
        }

        /// <summary>
        /// Example: index 10 reads bit 2 of byte 1.
        /// </summary>
        internal bool Unsafe_IsPropertyDirty(int propertyIndex)
        {
            int byteIndex = propertyIndex >> 3;
            int bitIndex = propertyIndex & 7;
            byte sectorByte = this.propertyBits[byteIndex];
            return (sectorByte & (1 << bitIndex)) > 0;
        }

        /// <summary>
        /// Recomputes one property if its bit is set, stores the result in Value and clears the
        /// bit; clean properties are skipped, so repeated calls cost nothing until something
        /// dirties the property again.
        /// </summary>
        internal void Unsafe_PropertyRefresh(int propertyIndex, int propertyContextRequestId = -1)
        {
            if (!this.Unsafe_IsPropertyDirty(propertyIndex))
            {
                return;
            }
            SimulationPropertyRefreshContext context = SimulationPropertyRefreshContext.GetContext(propertyContextRequestId);
            SimulationProperty property = this.properties.Data[propertyIndex];
            context.Process(property, this, false, null);
            property.Value = context.InternalCurrentValue;
            this.SetPropertyBitRefreshed(propertyIndex);
        }

        internal void Unsafe_PropertyRefresh(StaticString propertyName, int propertyContextRequestId = -1)
        {
            int propertyIndex = this.properties.BinarySearch(propertyName);
            if (propertyIndex >= 0)
            {
                this.Unsafe_PropertyRefresh(propertyIndex, propertyContextRequestId);
            }
        }

        internal void Unsafe_RemoveGlobalTag(StaticString tag)
        {
            this.CheckProvidersAgainstRemovingTag(tag);
            this.SetDirtyFlags(DirtyFlags.Tags);
            for (int i = this.children.Count, j = 0; j < i; j++)
            {
                this.children[j].Unsafe_RemoveGlobalTag(tag);
            }
        }

        /// <summary>
        /// The finalizer passes false, which releases nothing; cleanup of links and providers
        /// happens only through Dispose.
        /// </summary>
        ~SimulationObject()
        {
            this.Dispose(false);
        }

        /// <summary>
        /// Tears the object down in order: leave the parent and the root registry, detach and
        /// dispose each child, remove every descriptor through the full path so providers and
        /// dependencies are released, then dispose and clear properties and empty the provider
        /// lists and tags.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (this.parent != null)
                {
                    this.parent.Unsafe_RemoveChild(this);
                    this.parent = null;
                }
                SimulationGlobal.RemoveRoot(this);
                if (this.children != null)
                {
                    // Unsafe_RemoveChild removes the first child from the list on each pass, so
                    // taking index 0 empties it; the detached child is briefly registered as a
                    // root before its own Dispose removes it again.
                    while (this.children.Count > 0)
                    {
                        SimulationObject child = this.children[0];
                        this.Unsafe_RemoveChild(child);
                        child.Dispose();
                    }
                }
                if (this.DescriptorHolders != null)
                {
                    while (this.DescriptorHolders.Count > 0)
                    {
                        this.RemoveDescriptor(this.DescriptorHolders[0]);
                    }
                    this.DescriptorHolders.Clear();
                }
                if (this.properties != null)
                {
                    for (int i = 0; i < this.properties.Count; i++)
                    {
                        this.properties.Data[i].Dispose();
                    }
                    this.properties.Clear();
                    this.orderedPropertyIndexes = new ushort[0];
                }
                if (this.ascendantProviders != null)
                {
                    this.ascendantProviders.Clear();
                }
                if (this.descendantProviders != null)
                {
                    this.descendantProviders.Clear();
                }
                if (this.tags != null)
                {
                    this.tags.Clear();
                }
            }
        }

        /// <summary>
        /// A repeated dependency bumps the reference count instead of adding an entry. Example:
        /// adding X twice leaves one entry with count 2, and RemoveDependency must then be called
        /// twice before X is dropped.
        /// </summary>
        private void AddDependency(SimulationObject dependency)
        {
            for (int i = 0; i < dependencies.Count; i++)
            {
                if (dependencies[i].Dependency == dependency)
                {
                    dependencies[i] = new SimulationObjectDependency(dependency, dependencies[i].ReferenceCount + 1);
                    return;
                }
            }
            dependencies.Add(new SimulationObjectDependency(dependency, 1));
            dependencies.TrimExcess();
        }

        /// <summary>
        /// Traverses every provider that could now match because this object gained the tag: the
        /// parent's descendant providers with the tag at their path index, each child's ascendant
        /// providers with the tag at their next step, and this object's own modifier descriptors
        /// whose path starts with the tag.
        /// </summary>
        private void CheckProvidersAgainstNewTag(StaticString tag)
        {
            SimulationPathContext pathContext = SimulationPathContext.GetPathContext();
            if (parent != null)
            {
                for (int i = parent.descendantProviders.Count, j = 0; j < i; j++)
                {
                    if (parent.descendantProviders[j].InternalModifierDescriptor.Path.ContainsAt(tag, parent.descendantProviders[j].PathIndex))
                    {
                        pathContext.Reset(parent.descendantProviders[j], false);
                        pathContext.Traverse(this);
                    }
                }
            }
            int nextPathIndex = 0;
            for (int i = children.Count, j = 0; j < i; j++)
            {
                for (int k = children[j].ascendantProviders.Count, l = 0; l < k; l++)
                {
                    SimulationModifierProvider provider = children[j].ascendantProviders[l];
                    // An ascendant provider's next step may be FirstParent, in which case the tag
                    // is checked one step later. Example: PathIndex 2 with FirstParent at step 2
                    // checks the tag at step 3.
                    nextPathIndex = provider.PathIndex;
                    if (provider.InternalModifierDescriptor.Path.ContainsAt(Path<SimulationObject>.FirstParent, nextPathIndex))
                    {
                        nextPathIndex += 1;
                    }
                    if (provider.InternalModifierDescriptor.Path.ContainsAt(tag, nextPathIndex))
                    {
                        pathContext.Reset(provider, false);
                        pathContext.Traverse(this);
                    }
                }
            }
            for (int i = descriptorHolders.Count, j = 0; j < i; j++)
            {
                SimulationDescriptorHolder descriptorHolder = descriptorHolders[j];
                if (descriptorHolder.Descriptor.SimulationModifierDescriptors == null)
                {
                    continue;
                }
                for (int k = descriptorHolder.Descriptor.SimulationModifierDescriptors.Length, l = 0; l < k; l++)
                {
                    SimulationModifierDescriptor modifierDescriptor = descriptorHolder.Descriptor.SimulationModifierDescriptors[l];
                    if (modifierDescriptor.Path.ContainsAt(tag, 0))
                    {
                        // Own modifiers start from path index 0 and get new provider instances,
                        // which match existing ones through descriptor and context.
                        pathContext.Reset(new SimulationModifierProvider(descriptorHolder, modifierDescriptor, 0), false);
                        pathContext.Traverse(this);
                    }
                }
            }
            SimulationPathContext.ReleasePathContext(pathContext);
        }

        /// <summary>
        /// Withdraws the same three groups of providers as CheckProvidersAgainstNewTag, in reverse
        /// order: own modifiers, children's ascendant providers, then the parent's descendant
        /// providers.
        /// </summary>
        private void CheckProvidersAgainstRemovingTag(StaticString tag)
        {
            SimulationPathContext pathContext = SimulationPathContext.GetPathContext();
            for (int i = descriptorHolders.Count, j = 0; j < i; j++)
            {
                SimulationDescriptorHolder descriptorHolder = descriptorHolders[j];
                if (descriptorHolder.Descriptor.SimulationModifierDescriptors == null)
                {
                    continue;
                }
                for (int k = descriptorHolder.Descriptor.SimulationModifierDescriptors.Length, l = 0; l < k; l++)
                {
                    SimulationModifierDescriptor modifierDescriptor = descriptorHolder.Descriptor.SimulationModifierDescriptors[l];
                    if (modifierDescriptor.Path.ContainsAt(tag, 0))
                    {
                        pathContext.Reset(new SimulationModifierProvider(descriptorHolder, modifierDescriptor, 0), true);
                        pathContext.Traverse(this);
                    }
                }
            }
            int nextPathIndex = 0;
            for (int i = children.Count, j = 0; j < i; j++)
            {
                SimulationObject child = children[j];
                for (int k = child.ascendantProviders.Count, l = 0; l < k; l++)
                {
                    SimulationModifierProvider provider = child.ascendantProviders[l];
                    nextPathIndex = provider.PathIndex;
                    if (provider.InternalModifierDescriptor.Path.ContainsAt(Path<SimulationObject>.FirstParent, nextPathIndex))
                    {
                        nextPathIndex += 1;
                    }

                    if (provider.InternalModifierDescriptor.Path.ContainsAt(tag, nextPathIndex))
                    {
                        pathContext.Reset(provider, true);
                        pathContext.Traverse(this);
                    }
                }
            }
            if (parent != null)
            {
                for (int i = parent.descendantProviders.Count, j = 0; j < i; j++)
                {
                    SimulationModifierProvider provider = parent.descendantProviders[j];
                    if (provider.InternalModifierDescriptor.Path.ContainsAt(tag, provider.PathIndex))
                    {
                        pathContext.Reset(provider, true);
                        pathContext.Traverse(this);
                    }
                }
            }
            SimulationPathContext.ReleasePathContext(pathContext);
        }

        /// <summary>
        /// Places every operand of the property before it in orderedProperties; the first failure
        /// logs a warning and stops. A failure is returned both for a cycle and for an operand
        /// handle that matches no property on this object.
        /// </summary>
        private bool InsertDependencies(int propertyIndex, SimulationProperty property)
        {
            for (int i = 0; i < property.InternalOperands.Count; i++)
            {
                if (this.InsertDependancy(ref propertyIndex, property, property.InternalOperands.Data[i].StaticStringHandle) == false)
                {
                    Diagnostics.LogWarning("A cylic reference have been found in the modifiers of the properties {0}.", property.InternalPropertyName);
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Ensures one operand property sits before the property at propertyIndex. An operand
        /// already placed earlier is accepted and one placed at or after is a cycle. Otherwise the
        /// operand is inserted just before the property, its own operands are placed recursively,
        /// and propertyIndex is updated because those insertions pushed the property later.
        /// </summary>
        private bool InsertDependancy(ref int propertyIndex, SimulationProperty property, int dependancyPropertyNameHandle)
        {
            SimulationProperty dependancyProperty = this.Unsafe_GetPropertyByHandle(dependancyPropertyNameHandle);
            if (dependancyProperty == null)
            {
                return false;
            }
            int indexOfDependancy = this.orderedProperties.IndexOf(dependancyProperty);
            if (indexOfDependancy >= 0)
            {
                // found, compare index with current property index...
                if (indexOfDependancy >= propertyIndex)
                {
                    // cyclic reference !
                    return false;
                }
                return true;
            }
            this.orderedProperties.Insert(propertyIndex, dependancyProperty);
            if (this.InsertDependencies(propertyIndex, dependancyProperty) == false)
            {
                return false;
            }
            // Example with A using B and B using C: [A] becomes [B, A], then [C, B, A]; B is found
            // again at 1 and A at 2, so later operands of A are inserted before it.
            propertyIndex = this.orderedProperties.IndexOf(property, propertyIndex + 1);
            return true;
        }

        /// <summary>
        /// Relies on orderedPropertyIndexes having one entry per property; each entry refreshes
        /// only if its bit is set.
        /// </summary>
        private void PropertiesRefresh()
        {
            for (int i = 0; i < this.properties.Count; i++)
            {
                this.Unsafe_PropertyRefresh(this.orderedPropertyIndexes[i]);
            }
        }

        /// <summary>
        /// Decrements the reference count and drops the entry when it reaches zero; an unknown
        /// dependency is ignored.
        /// </summary>
        private void RemoveDependency(SimulationObject dependency)
        {
            for (int i = 0; i < dependencies.Count; i++)
            {
                if (dependencies[i].Dependency == dependency)
                {
                    if (dependencies[i].ReferenceCount == 1)
                    {
                        dependencies.RemoveAt(i);
                    }
                    else
                    {
                        dependencies[i] = new SimulationObjectDependency(dependency, dependencies[i].ReferenceCount - 1);
                    }
                    break;
                }
            }
        }

        /// <summary>
        /// Withdraws the holder's modifiers while it is still listed, removes it, deletes
        /// properties no remaining holder declares, and updates the tag only when no other holder
        /// with the same name is left.
        /// </summary>
        private void RemoveDescriptor(SimulationDescriptorHolder descriptorHolder)
        {
            if (descriptorHolder == null)
            {
                return;
            }
            if (descriptorHolder.Descriptor == null)
            {
                return;
            }
            SimulationPathContext pathContext = SimulationPathContext.GetPathContext();
            if (descriptorHolder.Descriptor.SimulationModifierDescriptors != null)
            {
                for (int j = 0; j < descriptorHolder.Descriptor.SimulationModifierDescriptors.Length; j++)
                {
                    pathContext.Reset(new SimulationModifierProvider(descriptorHolder, descriptorHolder.Descriptor.SimulationModifierDescriptors[j], 0), true);
                    pathContext.Traverse(this);
                }
            }
            SimulationPathContext.ReleasePathContext(pathContext);
            Diagnostics.Assert(this.DescriptorHolders != null);
            // The holder leaves the list before the tag checks below, so
            // CheckProvidersAgainstRemovingTag does not walk its modifiers a second time.
            this.DescriptorHolders.Remove(descriptorHolder);
            if (descriptorHolder.Descriptor.SimulationPropertyDescriptors != null)
            {
                for (int i = 0; i < descriptorHolder.Descriptor.SimulationPropertyDescriptors.Length; i++)
                {
                    int propertyIndex = this.properties.BinarySearch(descriptorHolder.Descriptor.SimulationPropertyDescriptors[i].Name);
                    if (propertyIndex < 0)
                    {
                        continue;
                    }
                    // A property declared by another remaining holder is kept, because removing it
                    // would take it from that descriptor too.
                    bool found = false;
                    for (int j = 0; j < this.DescriptorHolders.Count; j++)
                    {
                        if (this.DescriptorHolders[j].Descriptor.SimulationPropertyDescriptors == null)
                        {
                            continue;
                        }
                        for (int k = 0; k < this.DescriptorHolders[j].Descriptor.SimulationPropertyDescriptors.Length; k++)
                        {
                            if (this.DescriptorHolders[j].Descriptor.SimulationPropertyDescriptors[k].Name == descriptorHolder.Descriptor.SimulationPropertyDescriptors[i].Name)
                            {
                                found = true;
                                break;
                            }
                        }
                    }
                    if (found)
                    {
                        continue;
                    }
                    this.RemovePropertyAt(propertyIndex);
                }
            }
            // Holders can share a descriptor name, so the tag stays while any of them remains;
            // otherwise providers matching the tag are withdrawn, the tag removed, and the rest
            // traversed again against the new tag set.
            bool descriptorNameStillHeld = false;
            for (int j = 0; j < this.DescriptorHolders.Count; j++)
            {
                if (this.DescriptorHolders[j].Descriptor.Name == descriptorHolder.Descriptor.Name)
                {
                    descriptorNameStillHeld = true;
                    break;
                }
            }
            if (!descriptorNameStillHeld)
            {
                this.CheckProvidersAgainstRemovingTag(descriptorHolder.Descriptor.Name);
                this.Tags.RemoveTag(descriptorHolder.Descriptor.Name);
                this.CheckProvidersAgainstNewTag(descriptorHolder.Descriptor.Name);
                this.SetDirtyFlags(DirtyFlags.Tags);
            }
        }

        /// <summary>
        /// Deletes one property and keeps bits and order aligned: the property is dirtied first so
        /// its readers learn of the change, then bits above the index shift down, dependency
        /// references are released, providers and operands are cleared, and order entries are
        /// renumbered before the property leaves the list.
        /// </summary>
        private void RemovePropertyAt(int propertyIndex)
        {
            SimulationProperty property = this.properties.Data[propertyIndex];
            this.SetPropertyDirty(propertyIndex);
            // Example, remove index 3 from byte 0x1A (bits 1, 3, 4): lowerMask is 0x07, upperBits
            // is 0x08, and the byte becomes 0x0A (bits 1 and 3); bit 0 of each following byte
            // moves into bit 7 of the byte before it.
            int byteIndex = propertyIndex >> 3;
            int lowerMask = (1 << (propertyIndex & 7)) - 1;
            int upperBits = (this.propertyBits[byteIndex] >> 1) & ~lowerMask;
            this.propertyBits[byteIndex] = (byte)((this.propertyBits[byteIndex] & lowerMask) | upperBits);
            for (int i = byteIndex + 1; i < this.propertyBits.Length; i++)
            {
                if ((this.propertyBits[i] & 1) != 0)
                {
                    this.propertyBits[i - 1] = (byte)(this.propertyBits[i - 1] | 0x80);
                }
                this.propertyBits[i] = (byte)(this.propertyBits[i] >> 1);
            }
            // Every bind-on-source provider from another object held a dependency reference on
            // this object, so each releases one before the provider list is cleared.
            for (int j = 0; j < property.InternalModifierProviders.Count; j++)
            {
                if (property.InternalModifierProviders.Data[j].InternalModifierDescriptor.IsBindOnSource && property.InternalModifierProviders.Data[j].InternalDescriptorHolder.Context != this)
                {
                    property.InternalModifierProviders.Data[j].InternalDescriptorHolder.Context.RemoveDependency(this);
                }
            }
            property.InternalModifierProviders.Clear();
            property.InternalOtherObjectOperands.Clear();
            property.InternalOperands.Clear();

            // Drops the removed index and pulls later entries left, decrementing those above it.
            // Example: removing 0 from [2, 0, 3, 1] gives [1, 2, 0].
            if (this.orderedPropertyIndexes != null)
            {
                ushort propertyIndexToRemove = (ushort)propertyIndex;
                bool found = false;
                for (int i = 0; i < this.orderedPropertyIndexes.Length; i++)
                {
                    if (this.orderedPropertyIndexes[i] > propertyIndexToRemove)
                    {
                        this.orderedPropertyIndexes[i] -= 1;
                    }
                    else if (this.orderedPropertyIndexes[i] == propertyIndexToRemove)
                    {
                        found = true;
                        continue;
                    }
                    if (found)
                    {
                        this.orderedPropertyIndexes[i - 1] = this.orderedPropertyIndexes[i];
                    }
                }
                Array.Resize(ref this.orderedPropertyIndexes, this.orderedPropertyIndexes.Length - 1);
            }
            // Removal can change operand relations, so the order is rebuilt on the next Refresh.
            this.SetDirtyFlags(DirtyFlags.Properties | DirtyFlags.ModifierOrders);
            this.properties.RemoveAt(propertyIndex);
            if (this.DebugInfo != null)
            {
                this.DebugInfo.RemovePropertyAt(propertyIndex);
            }
        }

        /// <summary>
        /// Marks every property dirty once between refreshes; the AllPropertiesDirty flag
        /// short-circuits repeated calls until Unsafe_Refresh clears it.
        /// </summary>
        private void SetAllPropertyBitsDirty()
        {
            if ((this.dirty & (uint)DirtyFlags.AllPropertiesDirty) != 0)
            {
                return;
            }
            // Propagation must run before the bits are set, because PropagateAllDirty skips
            // properties whose bit is already set and would otherwise skip them all.
            this.PropagateAllDirty();
            for (int i = this.propertyBits.Length, j = 0; j < i; j++)
            {
                this.propertyBits[j] = 0xFF;
            }
            this.SetDirtyFlags(DirtyFlags.Properties);
            this.SetDirtyFlags(DirtyFlags.AllPropertiesDirty);
        }

        /// <summary>
        /// Sets Children on the parent and, recursively, on each ancestor, stopping at the first
        /// one already flagged; a root's Refresh therefore reaches every dirty descendant.
        /// </summary>
        private void SetDirtyFlags(DirtyFlags newFlag)
        {
            this.dirty |= (uint)newFlag;
            if (this.parent != null && (this.parent.dirty & (uint)DirtyFlags.Children) == 0u)
            {
                this.parent.SetDirtyFlags(DirtyFlags.Children);
            }
        }

        /// <summary>
        /// The clean-bit guard both avoids repeated work and ends propagation through cycles, since
        /// a property already dirty is never propagated again.
        /// </summary>
        private void SetPropertyDirty(int propertyIndex)
        {
            if (!this.Unsafe_IsPropertyDirty(propertyIndex))
            {
                this.SetPropertyBitDirty(propertyIndex);
                this.SetDirtyFlags(DirtyFlags.Properties);
                this.PropagateDirtyProperty(propertyIndex);
            }
        }

        /// <summary>
        /// Spreads dirtiness from one property: the parent's same-named property, properties in
        /// dependent objects that read this name as an other-object operand, and later properties
        /// in this object's evaluation order that use it as an operand.
        /// </summary>
        private void PropagateDirtyProperty(int propertyIndex)
        {
            StaticString propertyName = this.properties.Data[propertyIndex].InternalPropertyName;
            if (this.parent != null)
            {
                int parentPropertyIndex = this.parent.properties.BinarySearch(propertyName);
                if (parentPropertyIndex >= 0)
                {
                    this.parent.SetPropertyDirty(parentPropertyIndex);
                }
            }
            for (int i = this.dependencies.Count, j = 0; j < i; j++)
            {
                SimulationObject other = this.dependencies[j].Dependency;
                for (int k = other.properties.Count, l = 0; l < k; l++)
                {
                    if (other.Unsafe_IsPropertyDirty(l))
                    {
                        continue;
                    }
                    if (other.properties.Data[l].InternalOtherObjectOperands.BinaryExist(propertyName))
                    {
                        other.SetPropertyDirty(l);
                    }
                }
            }
            // Only positions after the property are scanned, since operands come earlier in a
            // valid order. If the index is absent, IndexOf gives -1 and the scan starts at
            // position 0.
            if (this.orderedPropertyIndexes != null)
            {
                int orderedPropertyIndex = Array.IndexOf(this.orderedPropertyIndexes, (ushort)propertyIndex);
                for (int i = this.properties.Count, j = orderedPropertyIndex + 1; j < i; j++)
                {
                    int otherPropertyIndex = this.orderedPropertyIndexes[j];
                    if (this.Unsafe_IsPropertyDirty(otherPropertyIndex))
                    {
                        continue;
                    }
                    if (this.properties.Data[otherPropertyIndex].InternalOperands.BinaryExist(propertyName))
                    {
                        this.SetPropertyDirty(otherPropertyIndex);
                    }
                }
            }
        }

        /// <summary>
        /// Dirties properties that report they need a refresh for the current tags, then repeats on
        /// each ancestor up to the root.
        /// </summary>
        private void PropagateDirtyTags()
        {
            for (int i = 0; i < this.properties.Count; i++)
            {
                if (this.Unsafe_IsPropertyDirty(i))
                {
                    continue;
                }
                if (this.properties.Data[i].NeedTagRefresh(this))
                {
                    this.SetPropertyDirty(i);
                }
            }
            if (this.parent != null)
            {
                this.parent.PropagateDirtyTags();
            }
        }

        /// <summary>
        /// After a child is attached or detached, properties with a composition are dirtied when
        /// the child has a property of the same name.
        /// </summary>
        private void PropagateChildrenChanged(SimulationObject child)
        {
            for (int i = this.properties.Count, j = 0; j < i; j++)
            {
                if (this.Unsafe_IsPropertyDirty(j))
                {
                    continue;
                }
                if (this.properties.Data[j].InternalPropertyDescriptor.InternalComposition != SimulationPropertyComposition.None && child.properties.BinarySearch(this.properties.Data[j].InternalPropertyName) >= 0)
                {
                    this.SetPropertyDirty(j);
                }
            }
        }

        /// <summary>
        /// Performs the cross-object part of PropagateDirtyProperty for every still-clean property:
        /// the parent's same-named property and the dependent objects' readers. Propagation inside
        /// this object is skipped because SetAllPropertyBitsDirty sets all bits next.
        /// </summary>
        private void PropagateAllDirty()
        {
            for (int i = this.properties.Count, j = 0; j < i; j++)
            {
                if (this.Unsafe_IsPropertyDirty(j))
                {
                    continue;
                }
                StaticString propertyName = this.properties.Data[j].InternalPropertyName;
                if (this.parent != null)
                {
                    int parentPropertyIndex = this.parent.properties.BinarySearch(propertyName);
                    if (parentPropertyIndex >= 0)
                    {
                        this.parent.SetPropertyDirty(parentPropertyIndex);
                    }
                }
                for (int k = this.dependencies.Count, l = 0; l < k; l++)
                {
                    SimulationObject other = this.dependencies[l].Dependency;
                    for (int m = other.properties.Count, n = 0; n < m; n++)
                    {
                        if (other.Unsafe_IsPropertyDirty(n))
                        {
                            continue;
                        }
                        if (other.properties.Data[n].InternalOtherObjectOperands.BinaryExist(propertyName))
                        {
                            other.SetPropertyDirty(n);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Sets the bit only; raising flags and propagation are left to SetPropertyDirty.
        /// </summary>
        private void SetPropertyBitDirty(int propertyIndex)
        {
            int byteIndex = propertyIndex >> 3;
            int bitIndex = propertyIndex & 7;
            byte sectorByte = this.propertyBits[byteIndex];
            this.propertyBits[byteIndex] = (byte)(sectorByte | (1 << bitIndex));
        }

        /// <summary>
        /// Clears the bit after a recompute; nothing is propagated, since the value is now current.
        /// </summary>
        private void SetPropertyBitRefreshed(int propertyIndex)
        {
            int byteIndex = propertyIndex >> 3;
            int bitIndex = propertyIndex & 7;
            byte sectorByte = this.propertyBits[byteIndex];
            this.propertyBits[byteIndex] = (byte)(sectorByte & ~(1 << bitIndex));
        }

        /// <summary>
        /// Rebuilds the evaluation order by placing every property after its operands, then maps
        /// the ordered properties back to their sorted indexes. On a cycle or missing operand it
        /// returns before orderedPropertyIndexes is rewritten and before properties are marked
        /// dirty.
        /// </summary>
        private void UpdatePropertiesOrder()
        {
            if (this.orderedPropertyIndexes == null || this.orderedPropertyIndexes.Length != this.properties.Count)
            {
                this.orderedPropertyIndexes = new ushort[this.properties.Count];
            }
            int propertyIndex = 0;
            this.orderedProperties.Clear();
            for (int i = 0; i < this.properties.Count; i++)
            {
                SimulationProperty property = this.properties.Data[i];
                // is it already inserted?
                if (this.orderedProperties.IndexOf(property) >= 0)
                {
                    continue;
                }
                // Each property not placed yet starts at the end of the list; InsertDependencies
                // then puts its operands before it.
                propertyIndex = this.orderedProperties.Count;
                this.orderedProperties.Add(property);
                if (this.InsertDependencies(propertyIndex, property) == false)
                {
                    // cyclic reference found.
                    return;
                }
            }
            for (int i = orderedProperties.Count, j = 0; j < i; j++)
            {
                ushort sortedPropertyIndex = (ushort)this.Unsafe_GetPropertyIndex(this.orderedProperties.Data[j].InternalPropertyName);
                this.orderedPropertyIndexes[j] = sortedPropertyIndex;
            }
            // A new order can change every result, so all properties are marked dirty and
            // PropertiesRefresh recomputes them in the new order.
            this.SetAllPropertyBitsDirty();
        }
    }
}
