using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using Cyrotor.Unity.Framework;

namespace Cyrotor.Unity.Options
{
    /// <summary>
    /// One option of a settings service: a property of the service's interface that carries an option type attribute.
    /// A value given to a latent option waits until <see cref="Commit"/>; another is written to the property at once
    /// (the service keeps it, in the registry). <see cref="Store"/> keeps the current value, which
    /// <see cref="Restore"/> puts back.
    /// </summary>
    public class Option
    {
        private object storedValue;

        private bool hasStoredValue;

        private object pendingValue;

        private bool hasPendingValue;

        public Option(IService service, PropertyInfo property, OptionTypeAttribute optionTypeAttribute, bool constrained)
        {
            this.Service = service;
            this.Property = property;
            this.OptionTypeAttribute = optionTypeAttribute;
            this.Constrained = constrained;
        }

        public IService Service { get; private set; }

        public PropertyInfo Property { get; private set; }

        public string PropertyName
        {
            get { return this.Property.Name; }
        }

        public OptionTypeAttribute OptionTypeAttribute { get; private set; }

        public bool Constrained { get; private set; }

        public object Value
        {
            get
            {
                return this.GetValue();
            }

            set
            {
                object converted = Convert.ChangeType(value, this.Property.PropertyType, CultureInfo.InvariantCulture);
                if (this.OptionTypeAttribute.Latent)
                {
                    this.pendingValue = converted;
                    this.hasPendingValue = true;
                }
                else
                {
                    this.Property.SetValue(this.Service, converted);
                }
            }
        }

        /// <summary>
        /// Gets the options of a service, read off the properties of serviceType (and, when inherit is true, of the
        /// interfaces it extends), sorted by their priority when sorted is true.
        /// </summary>
        public static Option[] GetOptions(IService service, Type serviceType, bool inherit, bool sorted)
        {
            IEnumerable<PropertyInfo> properties = serviceType.GetProperties(BindingFlags.Public | BindingFlags.Instance);
            if (inherit && serviceType.IsInterface)
            {
                properties = properties.Concat(serviceType.GetInterfaces().SelectMany(type => type.GetProperties(BindingFlags.Public | BindingFlags.Instance)));
            }

            List<Option> options = new List<Option>();
            foreach (PropertyInfo property in properties)
            {
                OptionTypeAttribute attribute = property.GetCustomAttribute<OptionTypeAttribute>(inherit);
                if (attribute != null && property.CanRead && property.CanWrite)
                {
                    options.Add(new Option(service, property, attribute, property.IsDefined(typeof(OptionTypeConstrainedAttribute), inherit)));
                }
            }

            if (sorted)
            {
                return options.OrderBy(option => option.OptionTypeAttribute.Priority).ToArray();
            }

            return options.ToArray();
        }

        /// <summary>
        /// Gets the value: the one waiting for the commit, else the property's.
        /// </summary>
        public object GetValue()
        {
            return this.hasPendingValue ? this.pendingValue : this.Property.GetValue(this.Service);
        }

        public T GetValue<T>()
        {
            return (T)Convert.ChangeType(this.GetValue(), typeof(T), CultureInfo.InvariantCulture);
        }

        public void Store()
        {
            this.storedValue = this.Property.GetValue(this.Service);
            this.hasStoredValue = true;
            this.hasPendingValue = false;
        }

        /// <summary>
        /// Writes the waiting value to the property; true when the property changed.
        /// </summary>
        public bool Commit()
        {
            if (!this.hasPendingValue)
            {
                return false;
            }

            this.hasPendingValue = false;
            if (object.Equals(this.Property.GetValue(this.Service), this.pendingValue))
            {
                return false;
            }

            this.Property.SetValue(this.Service, this.pendingValue);
            return true;
        }

        /// <summary>
        /// Drops the waiting value and puts the stored value back.
        /// </summary>
        public void Restore()
        {
            this.hasPendingValue = false;
            if (this.hasStoredValue && !object.Equals(this.Property.GetValue(this.Service), this.storedValue))
            {
                this.Property.SetValue(this.Service, this.storedValue);
            }
        }

        /// <summary>
        /// True when the service allows the option to change (its bool property Can&lt;PropertyName&gt;, if any).
        /// </summary>
        public bool CheckConstraint()
        {
            PropertyInfo constraint = this.Service.GetType().GetProperty("Can" + this.PropertyName, BindingFlags.Public | BindingFlags.Instance);
            return constraint == null || constraint.PropertyType != typeof(bool) || (bool)constraint.GetValue(this.Service);
        }
    }
}
