using System;
using System.Collections.Generic;
using System.Linq;

namespace Cyrotor
{
    /// <summary>
    /// An immutable name that is compared by its text; every text that has been made into a StaticString is remembered.
    /// </summary>
    [Serializable]
    public sealed class StaticString : IComparable<StaticString>, IEquatable<StaticString>
    {
        private static readonly HashSet<string> known = new HashSet<string>(StringComparer.Ordinal);

        /// <summary>
        /// The empty name.
        /// </summary>
        public static readonly StaticString Empty = new StaticString(string.Empty);

        private readonly string value;

        public StaticString(string value)
        {
            this.value = value ?? string.Empty;
            lock (StaticString.known)
            {
                StaticString.known.Add(this.value);
            }
        }

        /// <summary>
        /// Tells whether a StaticString has ever been made with the specified text.
        /// </summary>
        public static bool Exists(string value)
        {
            lock (StaticString.known)
            {
                return value != null && StaticString.known.Contains(value);
            }
        }

        public static bool IsNullOrEmpty(StaticString staticString)
        {
            return object.ReferenceEquals(staticString, null) || staticString.value.Length == 0;
        }

        public static string Join(string separator, StaticString[] values)
        {
            return string.Join(separator, values.Select(value => (string)value).ToArray());
        }

        public static implicit operator StaticString(string value)
        {
            return value == null ? null : new StaticString(value);
        }

        public static implicit operator string(StaticString staticString)
        {
            return object.ReferenceEquals(staticString, null) ? null : staticString.value;
        }

        /// <summary>
        /// Compares by text. One mixed operator serves name == name, name == "text" and name == null alike.
        /// </summary>
        public static bool operator ==(StaticString left, string right)
        {
            return (string)left == right;
        }

        public static bool operator !=(StaticString left, string right)
        {
            return (string)left != right;
        }

        public bool StartsWith(string prefix)
        {
            return this.value.StartsWith(prefix, StringComparison.Ordinal);
        }

        public int CompareTo(StaticString other)
        {
            return string.CompareOrdinal(this.value, (string)other);
        }

        public bool Equals(StaticString other)
        {
            return !object.ReferenceEquals(other, null) && this.value == other.value;
        }

        public override bool Equals(object obj)
        {
            return this.Equals(obj as StaticString) || (obj is string && (string)obj == this.value);
        }

        public override int GetHashCode()
        {
            return this.value.GetHashCode();
        }

        public override string ToString()
        {
            return this.value;
        }
    }
}
