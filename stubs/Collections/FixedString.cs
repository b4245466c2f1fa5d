// Stand-in of Unity.Collections' FixedString64Bytes: a value that wraps a string.
using System;

namespace Unity.Collections
{
    public struct FixedString64Bytes : IEquatable<FixedString64Bytes>
    {
        private readonly string value;

        public FixedString64Bytes(string source)
        {
            // Keeps strings of any length in this stub, whereas Unity's version holds at most 61
            // UTF-8 bytes.
            value = source ?? "";
        }

        public static implicit operator FixedString64Bytes(string source) => new FixedString64Bytes(source);

        public bool Equals(FixedString64Bytes other) => ToString() == other.ToString();
        public override bool Equals(object other) => other is FixedString64Bytes fixedString && Equals(fixedString);
        public override int GetHashCode() => ToString().GetHashCode();
        public override string ToString() => value ?? "";
    }
}
