using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Cyrotor.Path;

namespace Cyrotor.Unity.Simulation
{
    /// <summary>
    /// Computes the values of simulation properties, during a refresh or to explain them (tooltips, AI).
    /// </summary>
    /// <remarks>
    /// A property's value is its base value, plus for a Split composition the values of its children for the same
    /// property, changed by the modifiers that reach it in the order of <see cref="SimulationModifierDescriptor.ModifierOperation"/>
    /// (in the order the descriptors were added within one operation), then kept within the bounds its descriptor
    /// declares. A sealed property is its base value within those bounds. During a refresh, a value that another one
    /// needs is computed first when its object is being refreshed (a value that needs itself gets its last value);
    /// every other value is read as the last refresh left it.
    /// </remarks>
    public class SimulationPropertyRefreshContext
    {
        private const int Idle = -1;

        [ThreadStatic]
        private static SimulationPropertyRefreshContext current;

        private static int lastPass;

        private readonly Dictionary<SimulationObject, Dictionary<StaticString, List<SimulationModifierProvider>>> providers = new Dictionary<SimulationObject, Dictionary<StaticString, List<SimulationModifierProvider>>>();

        private readonly Dictionary<SimulationObject, List<SimulationObject>> upwardHolders = new Dictionary<SimulationObject, List<SimulationObject>>();

        private int pass;

        private SimulationPropertyRefreshContext(int pass)
        {
            this.pass = pass;
        }

        /// <summary>
        /// Gets the context of the calling thread, the one that refreshes run in.
        /// </summary>
        public static SimulationPropertyRefreshContext GetContext()
        {
            return SimulationPropertyRefreshContext.current ?? (SimulationPropertyRefreshContext.current = new SimulationPropertyRefreshContext(SimulationPropertyRefreshContext.Idle));
        }

        /// <summary>
        /// Gets a new context that computes, on need, the values of the objects of the specified refresh pass; with -1,
        /// the pass of none, it reads every value as the last refresh left it.
        /// </summary>
        public static SimulationPropertyRefreshContext GetContext(int pass)
        {
            return new SimulationPropertyRefreshContext(pass);
        }

        /// <summary>
        /// Gets the value of a property of an object (0 if it has none).
        /// </summary>
        public float GetValue(SimulationObject simulationObject, StaticString propertyName)
        {
            SimulationProperty property = simulationObject.Properties.Find(propertyName);
            return property == null ? 0f : this.GetValue(simulationObject, property);
        }

        /// <summary>
        /// Adds up the values of the children of source for a composed property, calling onChild with each; 0 if the
        /// property is not composed.
        /// </summary>
        public float CompositionProcess(SimulationProperty property, SimulationObject source, Action<SimulationObject, float> onChild)
        {
            float sum = 0f;
            if (property.PropertyDescriptor.Composition == SimulationPropertyComposition.None)
            {
                return sum;
            }

            for (int index = 0; index < source.Children.Count; index++)
            {
                SimulationObject child = source.Children[index];
                SimulationProperty childProperty = child.Properties.Find(property.Name);
                if (childProperty != null)
                {
                    float value = this.GetValue(child, childProperty);
                    if (onChild != null)
                    {
                        onChild(child, value);
                    }

                    sum += value;
                }
            }

            return sum;
        }

        /// <summary>
        /// Computes the value of a property of source, calling onModifier with each modifier that reaches it and what
        /// that modifier changed; the value becomes the property's when store is set.
        /// </summary>
        public float Process(SimulationProperty property, SimulationObject source, bool store, Action<SimulationModifierProvider, float> onModifier)
        {
            SimulationPropertyDescriptor propertyDescriptor = property.PropertyDescriptor;
            float value = property.BaseValue;
            if (!propertyDescriptor.IsSealed)
            {
                value += this.CompositionProcess(property, source, null);
                float percentBase = value;
                foreach (SimulationModifierProvider provider in this.GetProviders(source, property.Name))
                {
                    SimulationModifierDescriptor modifier = provider.ModifierDescriptor;
                    float next = SimulationPropertyRefreshContext.Apply(modifier.Operation, value, modifier.ComputeValue(source, provider.DescriptorHolder.Context, this), percentBase);
                    if (onModifier != null)
                    {
                        onModifier(provider, next - value);
                    }

                    value = next;
                    if (modifier.Operation != SimulationModifierDescriptor.ModifierOperation.Percent)
                    {
                        percentBase = value;
                    }
                }
            }

            value = System.Math.Min(System.Math.Max(value, propertyDescriptor.MinValue), propertyDescriptor.MaxValue);
            if (store)
            {
                property.Value = value;
            }

            return value;
        }

        internal void Refresh(SimulationObject root, bool silent)
        {
            List<SimulationObject> objects = new List<SimulationObject>();
            SimulationPropertyRefreshContext.Collect(root, objects);
            int previousPass = this.pass;
            this.pass = Interlocked.Increment(ref SimulationPropertyRefreshContext.lastPass);
            try
            {
                objects.ForEach(simulationObject => simulationObject.RefreshPass = this.pass);
                foreach (SimulationObject simulationObject in objects)
                {
                    for (int index = 0; index < simulationObject.Properties.Count; index++)
                    {
                        this.GetValue(simulationObject, simulationObject.Properties.Data[index]);
                    }
                }
            }
            finally
            {
                this.pass = previousPass;
                this.providers.Clear();
                this.upwardHolders.Clear();
            }

            if (!silent)
            {
                foreach (SimulationObject simulationObject in objects)
                {
                    if (simulationObject.Wrapper != null)
                    {
                        simulationObject.Wrapper.OnRefreshed();
                    }
                }
            }
        }

        private static void Collect(SimulationObject simulationObject, List<SimulationObject> objects)
        {
            objects.Add(simulationObject);
            simulationObject.Children.ForEach(child => SimulationPropertyRefreshContext.Collect(child, objects));
        }

        private static float Apply(SimulationModifierDescriptor.ModifierOperation operation, float value, float operand, float percentBase)
        {
            switch (operation)
            {
                case SimulationModifierDescriptor.ModifierOperation.Flat:
                    return value + operand;
                case SimulationModifierDescriptor.ModifierOperation.Percent:
                    return value + (percentBase * operand);
                case SimulationModifierDescriptor.ModifierOperation.Multiplication:
                    return value * operand;
                case SimulationModifierDescriptor.ModifierOperation.Force:
                    return operand;
                case SimulationModifierDescriptor.ModifierOperation.Minimum:
                    return System.Math.Max(value, operand);
                case SimulationModifierDescriptor.ModifierOperation.Maximum:
                    return System.Math.Min(value, operand);
                default:
                    return value;
            }
        }

        /// <summary>
        /// Gets the chain index of the object that the modifier's path, read from chain[holderIndex], ends on (chain
        /// goes from the target, at 0, up to the root), or -1.
        /// </summary>
        private static int GetPathEnd(SimulationPath path, List<SimulationObject> chain, int holderIndex)
        {
            if (path.Length == 0)
            {
                return holderIndex;
            }

            if (!path.IsDownward)
            {
                SimulationObject[] selected = path.GetValidatedObjects(chain[holderIndex]);
                return chain.FindIndex(0, holderIndex + 1, simulationObject => Array.IndexOf(selected, simulationObject) >= 0);
            }

            if (path.Length > holderIndex + 1)
            {
                return -1;
            }

            for (int index = 0; index < path.Length; index++)
            {
                if (!path.ValidateTagsAt(chain[holderIndex - index].Tags, index))
                {
                    return -1;
                }
            }

            return holderIndex - path.Length + 1;
        }

        private static bool Reaches(List<SimulationObject> chain, int pathEnd)
        {
            if (pathEnd == 0)
            {
                return chain[0].ModifierForward != ModifierForwardType.ChildrenOnly;
            }

            return pathEnd == 1 || chain[pathEnd].ModifierForward == ModifierForwardType.All;
        }

        private float GetValue(SimulationObject simulationObject, SimulationProperty property)
        {
            if (simulationObject.RefreshPass != this.pass || property.ComputedPass == this.pass || property.IsComputing)
            {
                return property.Value;
            }

            property.IsComputing = true;
            try
            {
                this.Process(property, simulationObject, true, null);
            }
            finally
            {
                property.IsComputing = false;
            }

            property.ComputedPass = this.pass;
            return property.Value;
        }

        /// <summary>
        /// Gets the modifiers of a property of target, from the descriptors of target and its ancestors, in the order
        /// they apply; kept for the rest of a refresh.
        /// </summary>
        private List<SimulationModifierProvider> GetProviders(SimulationObject target, StaticString propertyName)
        {
            Dictionary<StaticString, List<SimulationModifierProvider>> byProperty;
            if (!this.providers.TryGetValue(target, out byProperty))
            {
                byProperty = new Dictionary<StaticString, List<SimulationModifierProvider>>();
                List<SimulationObject> chain = new List<SimulationObject>();
                for (SimulationObject ancestor = target; ancestor != null; ancestor = ancestor.Parent)
                {
                    chain.Add(ancestor);
                }

                for (int holderIndex = 0; holderIndex < chain.Count; holderIndex++)
                {
                    foreach (SimulationDescriptorHolder holder in chain[holderIndex].DescriptorHolders)
                    {
                        foreach (SimulationModifierDescriptor modifier in holder.Descriptor.SimulationModifierDescriptors)
                        {
                            int pathEnd = SimulationPropertyRefreshContext.GetPathEnd(modifier.Path, chain, holderIndex);
                            if (pathEnd >= 0 && SimulationPropertyRefreshContext.Reaches(chain, pathEnd))
                            {
                                List<SimulationModifierProvider> propertyProviders;
                                if (!byProperty.TryGetValue(modifier.TargetPropertyName, out propertyProviders))
                                {
                                    propertyProviders = new List<SimulationModifierProvider>();
                                    byProperty.Add(modifier.TargetPropertyName, propertyProviders);
                                }

                                propertyProviders.Add(new SimulationModifierProvider(modifier, holder, System.Math.Max(0, modifier.Path.Length - 1)));
                            }
                        }
                    }
                }

                // A holder off the chain (a child or a relative of target) reaches it through a path that goes up.
                foreach (SimulationObject holderObject in this.GetUpwardHolders(chain[chain.Count - 1]).Where(holderObject => !chain.Contains(holderObject)))
                {
                    foreach (SimulationDescriptorHolder holder in holderObject.DescriptorHolders)
                    {
                        foreach (SimulationModifierDescriptor modifier in holder.Descriptor.SimulationModifierDescriptors.Where(modifier => modifier.Path.Length > 0 && !modifier.Path.IsDownward))
                        {
                            SimulationObject[] selected = modifier.Path.GetValidatedObjects(holderObject);
                            int pathEnd = chain.FindIndex(simulationObject => Array.IndexOf(selected, simulationObject) >= 0);
                            if (pathEnd >= 0 && SimulationPropertyRefreshContext.Reaches(chain, pathEnd))
                            {
                                List<SimulationModifierProvider> propertyProviders;
                                if (!byProperty.TryGetValue(modifier.TargetPropertyName, out propertyProviders))
                                {
                                    propertyProviders = new List<SimulationModifierProvider>();
                                    byProperty.Add(modifier.TargetPropertyName, propertyProviders);
                                }

                                propertyProviders.Add(new SimulationModifierProvider(modifier, holder, System.Math.Max(0, modifier.Path.Length - 1)));
                            }
                        }
                    }
                }

                foreach (StaticString name in byProperty.Keys.ToList())
                {
                    byProperty[name] = byProperty[name].OrderBy(provider => (int)provider.ModifierDescriptor.Operation).ToList();
                }

                if (this.pass != SimulationPropertyRefreshContext.Idle)
                {
                    this.providers.Add(target, byProperty);
                }
            }

            List<SimulationModifierProvider> result;
            return byProperty.TryGetValue(propertyName, out result) ? result : new List<SimulationModifierProvider>();
        }

        /// <summary>
        /// Gets the objects under root that hold a modifier whose path goes up; kept for the rest of a refresh.
        /// </summary>
        private List<SimulationObject> GetUpwardHolders(SimulationObject root)
        {
            List<SimulationObject> holders;
            if (!this.upwardHolders.TryGetValue(root, out holders))
            {
                List<SimulationObject> objects = new List<SimulationObject>();
                SimulationPropertyRefreshContext.Collect(root, objects);
                holders = objects.Where(simulationObject => simulationObject.DescriptorHolders.Any(holder => holder.Descriptor.SimulationModifierDescriptors.Any(modifier => modifier.Path.Length > 0 && !modifier.Path.IsDownward))).ToList();
                if (this.pass != SimulationPropertyRefreshContext.Idle)
                {
                    this.upwardHolders.Add(root, holders);
                }
            }

            return holders;
        }
    }
}
