// Stand-in for CodeStage Anti-Cheat Toolkit: ObscuredString holds a plain string and behaves exactly like it (no encryption).
using System;

namespace CodeStage.AntiCheat.ObscuredTypes
{
    /// <summary>
    /// Wraps a string; converts to and from it implicitly (null stays null), and compares, hashes and
    /// prints as it does.
    /// </summary>
    [Serializable]
    public sealed class ObscuredString : IEquatable<ObscuredString>
    {
        private readonly string value;

        private ObscuredString(string value)
        {
            this.value = value;
        }

        public static implicit operator ObscuredString(string value)
        {
            return value == null ? null : new ObscuredString(value);
        }

        public static implicit operator string(ObscuredString value)
        {
            return (object)value == null ? null : value.value;
        }

        public static bool operator ==(ObscuredString a, ObscuredString b)
        {
            return string.Equals((string)a, (string)b);
        }

        public static bool operator !=(ObscuredString a, ObscuredString b)
        {
            return !string.Equals((string)a, (string)b);
        }

        public override bool Equals(object obj)
        {
            ObscuredString other = obj as ObscuredString;
            if ((object)other != null)
            {
                return value == other.value;
            }
            return obj is string && value == (string)obj;
        }

        public bool Equals(ObscuredString obj)
        {
            return (object)obj != null && value == obj.value;
        }

        public override int GetHashCode()
        {
            return value.GetHashCode();
        }

        public override string ToString()
        {
            return value;
        }
    }
}
