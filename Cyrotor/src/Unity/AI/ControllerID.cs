using System;

namespace Cyrotor.Unity.AI
{
    /// <summary>
    /// Identifies the controller (layer, commander) that posted a blackboard message; <see cref="Invalid"/> is none.
    /// </summary>
    public struct ControllerID : IEquatable<ControllerID>
    {
        public static readonly ControllerID Invalid = new ControllerID(0);

        public ControllerID(ulong value)
        {
            this.Value = value;
        }

        public ulong Value { get; private set; }

        public bool Equals(ControllerID other)
        {
            return this.Value == other.Value;
        }

        public override bool Equals(object obj)
        {
            return obj is ControllerID && this.Equals((ControllerID)obj);
        }

        public override int GetHashCode()
        {
            return this.Value.GetHashCode();
        }
    }
}
