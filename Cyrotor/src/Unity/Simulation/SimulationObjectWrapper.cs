/*
 * Wraps a SimulationObject and forwards most calls to it, so that game entities can stand in the
 * simulation tree. The constructor links the object back to its wrapper, which lets refresh code
 * reach the wrapper and raise Refreshed through OnRefreshed. Changes to descriptors go through
 * AddDescriptor and RemoveDescriptor, which change the object first and then raise
 * DescriptorCollectionChanged unless told to be silent. The bulk removals and SwapDescriptor copy
 * the matching holders into a list before removing them one by one, so each removal raises its own
 * event.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Cyrotor.Xml;
using Cyrotor.Xml.Serialization;

namespace Cyrotor.Unity.Simulation
{
    /// <summary>
    /// The base of the game entities that live in the simulation tree: it holds a simulation object, forwards to it,
    /// and tells when its descriptors change and when it has been refreshed.
    /// </summary>
    public class SimulationObjectWrapper : IXmlSerializable, IDisposable
    {
        public SimulationObjectWrapper() : this(StaticString.Empty)
        {
        }

        public SimulationObjectWrapper(StaticString name) : this(new SimulationObject(name))
        {
        }

        public SimulationObjectWrapper(SimulationObject simulationObject)
        {
            this.SimulationObject = simulationObject;
            // The back-link is how refresh code finds the wrapper to raise Refreshed on;
            // SimulationObject.Dispose sets it to null again.
            simulationObject.Wrapper = this;
        }

        public delegate void PropertiesRefreshedEventHandler(object sender);

        /// <summary>
        /// Raised after a refresh (of this object or of an ancestor) that was not silent.
        /// </summary>
        public event PropertiesRefreshedEventHandler Refreshed;

        /// <summary>
        /// Raised when a descriptor is added or removed, unless the change is silent.
        /// </summary>
        public event CollectionChangeEventHandler DescriptorCollectionChanged;

        #region Properties

        public StaticString Name
        {
            get { return this.SimulationObject.Name; }
        }

        public SimulationObject SimulationObject { get; private set; }

        #endregion

        /// <summary>
        /// Lets a wrapper be passed wherever a SimulationObject is expected, for example
        /// parent.AddChild(cityWrapper); a null wrapper converts to null.
        /// </summary>
        public static implicit operator SimulationObject(SimulationObjectWrapper wrapper)
        {
            return wrapper == null ? null : wrapper.SimulationObject;
        }

        #region Public Methods

        public void AddChild(SimulationObject child)
        {
            this.SimulationObject.AddChild(child);
        }

        public void RemoveChild(SimulationObject child)
        {
            this.SimulationObject.RemoveChild(child);
        }

        public void AddDescriptor(SimulationDescriptor descriptor, bool silent = false)
        {
            this.SimulationObject.AddDescriptor(descriptor);
            // The event comes after the change, so handlers already see the new tag and
            // properties; it is raised on every call, because the object adds a holder even for a
            // descriptor it already holds.
            this.OnDescriptorCollectionChanged(CollectionChangeAction.Add, descriptor, silent);
        }

        public void RemoveDescriptor(SimulationDescriptor descriptor, bool silent = false)
        {
            // The object removes one holding matched by name, and the event is raised only if
            // there was a holding to remove.
            if (this.SimulationObject.RemoveDescriptor(descriptor))
            {
                this.OnDescriptorCollectionChanged(CollectionChangeAction.Remove, descriptor, silent);
            }
        }

        /// <summary>
        /// Removes every held descriptor of that name.
        /// </summary>
        public void RemoveDescriptorByName(StaticString descriptorName)
        {
            // Where is lazy over DescriptorHolders, which each removal changes; RemoveDescriptors
            // copies the matches into a list before removing any of them.
            this.RemoveDescriptors(this.SimulationObject.DescriptorHolders.Where(holder => holder.Descriptor.Name == descriptorName));
        }

        /// <summary>
        /// Removes every held descriptor of that type.
        /// </summary>
        public void RemoveDescriptorByType(StaticString descriptorType)
        {
            this.RemoveDescriptors(this.SimulationObject.DescriptorHolders.Where(holder => holder.Descriptor.Type == descriptorType));
        }

        /// <summary>
        /// Puts descriptor in the place of the held descriptors of its type (it is only added if there are none); the
        /// properties that both declare keep their base values.
        /// </summary>
        public void SwapDescriptor(SimulationDescriptor descriptor)
        {
            // The replaced holders are listed before the add, and those with the same name are
            // left out, so the new descriptor is never removed. Example: with A of type T held,
            // swapping in B of type T gives replaced = [A], adds B, then removes A.
            List<SimulationDescriptorHolder> replaced = this.SimulationObject.DescriptorHolders.Where(holder => holder.Descriptor.Type == descriptor.Type && holder.Descriptor.Name != descriptor.Name).ToList();
            // The add is skipped whenever the object already carries a tag of that name.
            if (!this.SimulationObject.Tags.Contains(descriptor.Name))
            {
                this.AddDescriptor(descriptor, false);
            }

            // Removing after adding keeps the shared properties: RemoveDescriptor drops a property
            // only if no remaining holder declares it, and B still does, so its base value
            // survives.
            this.RemoveDescriptors(replaced);
        }

        public SimulationDescriptor GetDescriptorFromType(StaticString descriptorType)
        {
            return this.GetDescriptorsFromType(descriptorType).FirstOrDefault();
        }

        public IEnumerable<SimulationDescriptor> GetDescriptorsFromType(StaticString descriptorType)
        {
            // ToList takes a snapshot, so the result does not follow later changes to the holders.
            return this.SimulationObject.DescriptorHolders.Where(holder => holder.Descriptor.Type == descriptorType).Select(holder => holder.Descriptor).ToList();
        }

        public StaticString GetDescriptorNameFromType(StaticString descriptorType)
        {
            return this.SimulationObject.GetDescriptorNameFromType(descriptorType);
        }

        public bool HasProperty(StaticString propertyName)
        {
            return this.SimulationObject.ContainsProperty(propertyName);
        }

        public float GetPropertyValue(StaticString propertyName)
        {
            return this.SimulationObject.GetPropertyValue(propertyName);
        }

        public float GetPropertyBaseValue(StaticString propertyName)
        {
            return this.SimulationObject.GetPropertyBaseValue(propertyName);
        }

        public void SetPropertyBaseValue(StaticString propertyName, float value)
        {
            this.SimulationObject.SetPropertyBaseValue(propertyName, value);
        }

        public void SetPropertyBaseValue<T>(StaticString propertyName, T value) where T : IConvertible
        {
            // Converts with the invariant culture: an int 3 becomes 3f, and the string "1.5" gives
            // 1.5 whatever the machine's locale.
            this.SimulationObject.SetPropertyBaseValue(propertyName, value.ToSingle(System.Globalization.CultureInfo.InvariantCulture));
        }

        public void Refresh(bool silent = false)
        {
            this.SimulationObject.Refresh(silent);
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Reads the attributes of the subclass first, then steps into the element and reads the simulation object.
        /// </summary>
        public virtual void ReadXml(XmlReader reader)
        {
            // Steps into the wrapper's element, then reads into the existing object through ref,
            // so the wrapper keeps the same object and its back-link.
            reader.ReadStartElement();
            SimulationObject simulationObject = this.SimulationObject;
            reader.ReadElementSerializable("SimulationObject", ref simulationObject);
        }

        public virtual void WriteXml(XmlWriter writer)
        {
            SimulationObject simulationObject = this.SimulationObject;
            writer.WriteElementSerializable("SimulationObject", ref simulationObject);
        }

        public override string ToString()
        {
            return this.Name;
        }

        #endregion

        #region Protected Methods

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Takes the object out of the tree and drops the handlers, so subscribers are no
                // longer called or held.
                this.SimulationObject.Dispose();
                this.Refreshed = null;
                this.DescriptorCollectionChanged = null;
            }
        }

        internal void OnRefreshed()
        {
            if (this.Refreshed != null)
            {
                this.Refreshed(this);
            }
        }

        private void OnDescriptorCollectionChanged(CollectionChangeAction action, SimulationDescriptor descriptor, bool silent)
        {
            // Silent changes still happen; only the notification is skipped.
            if (!silent && this.DescriptorCollectionChanged != null)
            {
                this.DescriptorCollectionChanged(this, new CollectionChangeEventArgs(action, descriptor));
            }
        }

        private void RemoveDescriptors(IEnumerable<SimulationDescriptorHolder> holders)
        {
            foreach (SimulationDescriptorHolder holder in holders.ToList())
            {
                // Each removal passes silent false, so listeners get one Remove event per holding.
                this.RemoveDescriptor(holder.Descriptor, false);
            }
        }

        #endregion
    }
}
