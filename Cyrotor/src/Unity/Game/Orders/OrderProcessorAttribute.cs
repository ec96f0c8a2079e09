using System;

namespace Cyrotor.Unity.Game.Orders
{
    /// <summary>
    /// Marks a class that processes an order type: it holds "bool {Name}Preprocessor(OrderX)" (server side) and
    /// "IEnumerator {Name}Processor(OrderX)" (every peer).
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
    public class OrderProcessorAttribute : Attribute
    {
        public OrderProcessorAttribute(Type orderType, string name)
        {
            this.OrderType = orderType;
            this.Name = name;
        }

        public Type OrderType { get; private set; }

        public string Name { get; private set; }
    }
}
