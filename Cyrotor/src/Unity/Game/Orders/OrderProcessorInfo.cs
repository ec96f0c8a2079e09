using System;
using System.Collections;
using System.Reflection;

namespace Cyrotor.Unity.Game.Orders
{
    /// <summary>
    /// The preprocessor and processor of one order type, bound by their names on the object that declares them.
    /// </summary>
    public class OrderProcessorInfo
    {
        private const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

        private MethodInfo preprocessor;

        private MethodInfo processor;

        public object Owner { get; private set; }

        public Type OrderType { get; private set; }

        public string Name { get; private set; }

        /// <summary>
        /// False where the owner only preprocesses the order (the server of an order that every peer's client processes).
        /// </summary>
        public bool HasProcessor
        {
            get { return this.processor != null; }
        }

        public void Initialize(object owner, OrderProcessorAttribute attribute)
        {
            if (owner == null)
            {
                throw new ArgumentNullException("owner");
            }

            this.Owner = owner;
            this.OrderType = attribute.OrderType;
            this.Name = attribute.Name;
            Type[] parameters = new Type[] { attribute.OrderType };
            this.preprocessor = owner.GetType().GetMethod(attribute.Name + "Preprocessor", OrderProcessorInfo.Flags, null, parameters, null);
            this.processor = owner.GetType().GetMethod(attribute.Name + "Processor", OrderProcessorInfo.Flags, null, parameters, null);
            if (this.preprocessor != null && this.preprocessor.ReturnType != typeof(bool))
            {
                throw new InvalidOperationException(string.Format("{0}.{1}Preprocessor must return bool.", owner.GetType().Name, attribute.Name));
            }

            if (this.processor != null && !typeof(IEnumerator).IsAssignableFrom(this.processor.ReturnType))
            {
                throw new InvalidOperationException(string.Format("{0}.{1}Processor must return an IEnumerator.", owner.GetType().Name, attribute.Name));
            }
        }

        /// <summary>
        /// Checks the order and fills the fields that the server decides; an order without a preprocessor passes.
        /// </summary>
        public bool Preprocess(Order order)
        {
            if (this.preprocessor == null)
            {
                return true;
            }

            return (bool)this.Invoke(this.preprocessor, order);
        }

        /// <summary>
        /// The coroutine that applies the order.
        /// </summary>
        public IEnumerator Process(Order order)
        {
            if (this.processor == null)
            {
                throw new InvalidOperationException(string.Format("{0} has no {1}Processor for {2}.", this.Owner.GetType().Name, this.Name, this.OrderType.Name));
            }

            return (IEnumerator)this.Invoke(this.processor, order);
        }

        private object Invoke(MethodInfo method, Order order)
        {
            try
            {
                return method.Invoke(this.Owner, new object[] { order });
            }
            catch (TargetInvocationException exception)
            {
                System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(exception.InnerException).Throw();
                throw;
            }
        }
    }
}
