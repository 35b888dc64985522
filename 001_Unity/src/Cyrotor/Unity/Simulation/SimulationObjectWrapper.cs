namespace Cyrotor.Unity.Simulation
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using Cyrotor.Xml;
    using Cyrotor.Xml.Serialization;
    using UnityEngine;

    /// <summary>
    /// Wraps a SimulationObject, forwards property and descriptor calls to it, and raises events
    /// when descriptors change or properties refresh. Most forwarding methods log an error and
    /// return a default value when the object is null, which happens after disposal or after the
    /// protected constructor, instead of throwing.
    /// </summary>
    public class SimulationObjectWrapper : IDisposable, IXmlSerializable
    {
        #region Fields

        protected bool disposed;

        /// <summary>
        /// Unity serializes this private field directly. The SimulationObject property only wraps
        /// it.
        /// </summary>
        [HideInInspector]
        [SerializeField] // Here so it is aware when we serialize/deserialize the instance.
        private SimulationObject simulationObject;

        #endregion

        #region Constructors/Destructors

        /// <summary>
        /// Initializes a new instance of the <see cref="SimulationObjectWrapper"/> class.
        /// </summary>
        /// <param name="simulationObject">
        /// The simulation object to wrap.
        /// </param>
        public SimulationObjectWrapper(SimulationObject simulationObject)
        {
            if (simulationObject == null)
            {
                throw new ArgumentNullException("simulationObject");
            }

            this.SimulationObject = simulationObject;

            this.CanNotifyChange = true;
        }
        /// <summary>
        /// Builds a new SimulationObject under the given name instead of wrapping an existing one.
        /// </summary>
        public SimulationObjectWrapper(StaticString name)
        {
            this.SimulationObject = new SimulationObject(name);

            this.CanNotifyChange = true;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SimulationObjectWrapper"/> class.
        /// </summary>
        protected SimulationObjectWrapper()
        {
            // Leaves the simulation object null. Until Init or ReadXml supplies one, the
            // forwarding methods only log errors.
            this.CanNotifyChange = true;
        }

        #endregion

        #region Events

        public event PropertiesRefreshedEventHandler Refreshed;

        /// <summary>
        /// Occurs when descriptor collection changed.
        /// </summary>
        public event CollectionChangeEventHandler DescriptorCollectionChanged;

        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="SimulationObjectWrapper"/> can notify change.
        /// [true] when the changes are notified.
        /// [false] when the instance won't notifies its changes.
        /// </summary>
        /// <value>The state of the notification.</value>
        public bool CanNotifyChange { get; set; }

        /// <summary>
        /// Gets the name.
        /// </summary>
        /// <value>The name.</value>
        public StaticString Name
        {
            get
            {
                if (this.SimulationObject != null)
                {
                    return this.SimulationObject.Name;
                }

                // A disposed or uninitialised wrapper reports an empty name, not null.
                return (StaticString)string.Empty;
            }
        }

        /// <summary>
        /// Gets the simulation object.
        /// </summary>
        /// <value>The simulation object.</value>
        public SimulationObject SimulationObject
        {
            get
            {
                return this.simulationObject;
            }

            private set
            {
                this.simulationObject = value;
            }
        }

        #endregion

        #region Methods
        /// <summary>
        /// Replaces the wrapped object and turns notifications back on. Any earlier object is
        /// dropped from the wrapper and is not disposed here.
        /// </summary>
        public void Init(StaticString name)
        {
            this.SimulationObject = new SimulationObject(name);

            this.CanNotifyChange = true;
        }

        /// <summary>
        /// Adds a simulation descriptor.
        /// </summary>
        /// <param name="simulationObjectWrapper">The simulation descriptor.</param>
        public void AddChild(SimulationObjectWrapper simulationObjectWrapper)
        {
            // Both objects are dereferenced directly, so this throws for a null child or after
            // disposal.
            this.SimulationObject.AddChild(simulationObjectWrapper.SimulationObject);
        }

        /// <summary>
        /// Adds a simulation descriptor.
        /// </summary>
        /// <param name="descriptor">The simulation descriptor.</param>
        public void AddDescriptor(SimulationDescriptor descriptor, bool silent = false)
        {
            // Only an assert guards this. With a null object, the next line throws.
            Diagnostics.Assert(
                        null != this.SimulationObject,
                        "[SimulationObjectWrapper] AddDescriptor: cannot add a descriptor when the simulation object is null.");

            this.SimulationObject.AddDescriptor(descriptor);
            // A silent add skips the DescriptorCollectionChanged event. CanNotifyChange can
            // suppress non-silent ones as well.
            if(silent == false)
                this.OnDescriptorCollectionChanged(descriptor, CollectionChangeAction.Add);
        }

        /// <summary>
        /// Performs application-defined tasks associated with freeing, releasing, or resetting unmanaged resources.
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
        }

        /// <summary>
        /// Gets a simulation descriptor with the specified <paramref name="type" />.
        /// </summary>
        /// <param name="type">The descriptor type</param>
        /// <returns>A simulation descriptor with the specified type, or null if no such descriptor are found.</returns>
        public virtual SimulationDescriptor GetDescriptorFromType(StaticString type)
        {
            // There is no null guard here or in the two methods below, so they throw after
            // disposal.
            return this.SimulationObject.GetDescriptorFromType(type);
        }
        public void FillDescriptorListFromType(StaticString type, ref List<SimulationDescriptor> descriptors)
        {
            this.SimulationObject.FillDescriptorListFromType(type, ref descriptors);
        }


        /// <summary>
        /// Gets a simulation descriptor name with the specified <paramref name="type" />.
        /// </summary>
        /// <param name="type">The descriptor type</param>
        /// <returns>A simulation descriptor with the specified type, or null if no such descriptor are found.</returns>
        public virtual StaticString GetDescriptorNameFromType(StaticString type)
        {
            return this.SimulationObject.GetDescriptorNameFromType(type);
        }

        public virtual float GetPropertyBaseValue(StaticString propertyName)
        {
            if (this.SimulationObject == null)
            {
                Diagnostics.LogError("The simulation object is null.");
                return 0;
            }

            return this.SimulationObject.GetPropertyBaseValue(propertyName);
        }

        /// <summary>
        /// Gets the property value.
        /// </summary>
        /// <param name="propertyName">The name of the property</param>
        /// <returns>
        /// A property value, or zero if there is no property with the specified property name
        /// </returns>
        public virtual float GetPropertyValue(StaticString propertyName)
        {
            // After disposal this logs and returns 0, which cannot be told apart from a property
            // whose value is zero.
            if (this.SimulationObject == null)
            {
                Diagnostics.LogError("The simulation object is null.");
                return 0;
            }

            return this.SimulationObject.GetPropertyValue(propertyName);
        }

        /// <summary>
        /// Determines whether the specified property name defines a property.
        /// </summary>
        /// <param name="propertyName">A property name</param>
        /// <returns>
        /// True if the specified property name defines a property, false otherwise
        /// </returns>
        public virtual bool HasProperty(StaticString propertyName)
        {
            if (this.SimulationObject == null)
            {
                Diagnostics.LogError("The simulation object is null.");
                return false;
            }

            // A negative index means the property is absent.
            return this.SimulationObject.GetPropertyIndex(propertyName) >= 0;
        }

        /// <summary>
        /// Refreshes the properties.
        /// </summary>
        public virtual void Refresh(bool silent = false)
        {
            if (this.SimulationObject == null)
            {
                Diagnostics.LogError("The simulation object is null.");
                return;
            }

            this.SimulationObject.Refresh();
            // The simulation object is refreshed even when silent. Only the Refreshed event is
            // skipped.
            if(false == silent) this.OnRefreshed();
        }

        /// <summary>
        /// Removes a simulation descriptor.
        /// </summary>
        /// <param name="simulationObjectWrapper">The simulation descriptor.</param>
        public void RemoveChild(SimulationObjectWrapper simulationObjectWrapper)
        {
            if (this.SimulationObject == null)
            {
                Diagnostics.LogError("The simulation object is null.");
                return;
            }

            this.SimulationObject.RemoveChild(simulationObjectWrapper.SimulationObject);
        }

        /// <summary>
        /// Removes a simulation descriptor.
        /// </summary>
        /// <param name="descriptor">The simulation descriptor.</param>
        public bool RemoveDescriptor(SimulationDescriptor descriptor)
        {
            if (this.SimulationObject == null)
            {
                Diagnostics.LogError("The simulation object is null.");
                return false;
            }

            bool valueToReturn = this.SimulationObject.RemoveDescriptor(descriptor);

            // The event fires whether or not the descriptor was actually removed.
            OnDescriptorCollectionChanged(descriptor, CollectionChangeAction.Remove);

            return valueToReturn;
        }
 
        /// <summary>
        /// Removes a simulation descriptor.
        /// </summary>
        /// <param name="descriptorNames">The simulation descriptor.</param>
        public bool RemoveDescriptorByName(StaticString descriptorNames)
        {
            if (this.SimulationObject == null)
            {
                Diagnostics.LogError("The simulation object is null.");
                return false;
            }

            bool valueToReturn = this.SimulationObject.RemoveDescriptorByName(descriptorNames);

            // Only a name is known here, so a null descriptor is passed. Handlers must accept a
            // null element.
            OnDescriptorCollectionChanged(null, CollectionChangeAction.Remove);

            return valueToReturn;
        }

        /// <summary>
        /// Removes a simulation descriptor.
        /// </summary>
        /// <param name="type">The simulation type descriptor.</param>
        public bool RemoveDescriptorByType(StaticString type)
        {
            // An empty type is rejected as well as a null one. Both cases throw
            // ArgumentNullException.
            if (StaticString.IsNullOrEmpty(type))
            {
                throw new ArgumentNullException("type");
            }

            if (this.SimulationObject == null)
            {
                Diagnostics.LogError("The simulation object is null.");
                return false;
            }

            bool valueToReturn = this.SimulationObject.RemoveDescriptorsByType(type);

            OnDescriptorCollectionChanged(null, CollectionChangeAction.Remove);

            return valueToReturn;
        }

        /// <summary>
        /// Sets the base value of the property whose name is specified by <paramref name="propertyName" />.
        /// </summary>
        /// <param name="propertyName">The name of the property</param>
        /// <param name="value">The new base value of the property</param>
        public void SetPropertyBaseValue(StaticString propertyName, float value)
        {
            if (this.SimulationObject == null)
            {
                Diagnostics.LogError("The simulation object is null.");
                return;
            }

            this.SimulationObject.SetPropertyBaseValue(propertyName, value);
        }

        /// <summary>
        /// Sets the simulation object name.
        /// </summary>
        /// <param name="newName">The new name.</param>
        public void Rename(StaticString newName)
        {
            if (this.SimulationObject == null)
            {
                Diagnostics.LogError("The simulation object is null.");
                return;
            }

            this.SimulationObject.Rename(newName);
        }

        /// <summary>
        /// Changes a descriptor: swaps the descriptor if this contains one of the same type, or just adds the missing descriptor.
        /// </summary>
        /// <param name="descriptor">The new descriptor.</param>
        public void SwapDescriptor(SimulationDescriptor descriptor)
        {
            if (this.SimulationObject == null)
            {
                Diagnostics.LogError("The simulation object is null.");
                return;
            }

            if (descriptor == null)
            {
                return;
            }

            // A descriptor with the same type and name counts as already present: nothing changes
            // and no event fires.
            SimulationDescriptor oldDescriptor = this.SimulationObject.GetDescriptorFromType(descriptor.Type);   
            if (oldDescriptor != null && oldDescriptor.Name == descriptor.Name)
            {
                return;
            }

            // Every descriptor of that type is removed first, so the new one is the only one of
            // its type that this call adds.
            if (oldDescriptor != null)
            {
				simulationObject.RemoveDescriptorsByType(descriptor.Type);
            }
			
            this.SimulationObject.AddDescriptor(descriptor);

            // Reported as Refresh, not Add, whether a descriptor was replaced or only added.
            this.OnDescriptorCollectionChanged(descriptor, CollectionChangeAction.Refresh);
        }

        /// <summary>
        /// Releases unmanaged and - optionally - managed resources
        /// </summary>
        /// <param name="disposing">
        /// True to release both managed and unmanaged resources; false to release only
        /// unmanaged resources.
        /// </param>
        protected virtual void Dispose(bool disposing)
        {
            // The flag makes repeated Dispose calls, including the finalizer's, do nothing.
            if (this.disposed == false)
            {
                // On the finalizer path (disposing false) the wrapped object is not disposed,
                // because it may already have been finalized.
                if (disposing && this.SimulationObject != null)
                {
                    this.SimulationObject.Dispose();
                }

                // Cleared on both paths, so later calls take the null-object branches.
                this.SimulationObject = null;

                this.disposed = true;
            }
        }

        /// <summary>
        /// Raises the descriptor collection changed event.
        /// </summary>
        /// <param name="descriptor">The descriptor that changed.</param>
        /// <param name="action">The kind of change.</param>
        protected virtual void OnDescriptorCollectionChanged(SimulationDescriptor descriptor, CollectionChangeAction action)
        {
            // A notification needs both CanNotifyChange and at least one subscriber.
            if (this.CanNotifyChange && this.DescriptorCollectionChanged != null)
            {
                this.DescriptorCollectionChanged(this, new CollectionChangeEventArgs(action, descriptor));
            }
        }

        protected virtual void OnRefreshed()
        {
            // Unlike descriptor events, this is not gated by CanNotifyChange. Only the silent flag
            // of Refresh suppresses it.
            if (Refreshed != null)
            {
                this.Refreshed(this);
            }
        }

        /// <param name="reader">The xml reader.</param>
        public virtual void ReadXml(XmlReader reader)
        {
            // Consumes the wrapper's start tag before the inner SimulationObject element is read.
            reader.ReadStartElement();
            if (this.simulationObject == null)
            {
                // The Name attribute is read after the wrapper's start tag has been consumed, so
                // it comes from the node that is now current.
                string name = reader.GetAttribute("Name");
                this.simulationObject = new SimulationObject((StaticString)name);
            }
            // The existing or newly created object is passed by reference to be filled from XML.
            reader.ReadElementSerializable<SimulationObject>(ref this.simulationObject);
            if (this.simulationObject != null)
            {
                // Recomputes property values once loading is complete.
                this.simulationObject.Refresh();
            }
        }

        /// <param name="writer">The xml writer.</param>
        public virtual void WriteXml(XmlWriter writer)
        {
            Diagnostics.Assert(this.SimulationObject != null);
            IXmlSerializable serializable = this.SimulationObject;
            writer.WriteElementSerializable<IXmlSerializable>(ref serializable);
        }

        /// <summary>
        /// Lets a wrapper be used where a SimulationObject is expected. A null wrapper converts to
        /// null instead of throwing.
        /// </summary>
        public static implicit operator SimulationObject(SimulationObjectWrapper simulationObjectWrapper)
        {
            if (simulationObjectWrapper == null)
            {
                return null;
            }

            return simulationObjectWrapper.SimulationObject;
        }

        /// <summary>
        /// Finalizes an instance of the <see cref="SimulationObjectWrapper"/> class.
        /// </summary>
        ~SimulationObjectWrapper()
        {
            // Releases only the reference. After an explicit Dispose, the disposed flag makes this
            // a no-op.
            this.Dispose(false);
        }
        #endregion
        /// <summary>
        /// Raised by Refresh, with the wrapper as sender.
        /// </summary>
        public delegate void PropertiesRefreshedEventHandler(object sender);
    }
}
