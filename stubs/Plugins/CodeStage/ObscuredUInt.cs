// Stand-in for CodeStage Anti-Cheat Toolkit: ObscuredUInt holds a plain uint and behaves exactly like it (no encryption).
using System;

namespace CodeStage.AntiCheat.ObscuredTypes
{
    /// <summary>
    /// Wraps a uint; converts to and from it implicitly, and compares, hashes and prints as it does.
    /// </summary>
    [Serializable]
    public struct ObscuredUInt : IEquatable<ObscuredUInt>, IComparable<ObscuredUInt>, IFormattable
    {
        private uint value;

        private ObscuredUInt(uint value)
        {
            this.value = value;
        }

        public static implicit operator ObscuredUInt(uint value)
        {
            return new ObscuredUInt(value);
        }

        public static implicit operator uint(ObscuredUInt value)
        {
            return value.value;
        }

        public static ObscuredUInt operator ++(ObscuredUInt input)
        {
            return new ObscuredUInt((uint)(input.value + 1));
        }

        public static ObscuredUInt operator --(ObscuredUInt input)
        {
            return new ObscuredUInt((uint)(input.value - 1));
        }

        public static bool operator ==(ObscuredUInt a, ObscuredUInt b)
        {
            return a.value == b.value;
        }

        public static bool operator !=(ObscuredUInt a, ObscuredUInt b)
        {
            return a.value != b.value;
        }

        public override bool Equals(object obj)
        {
            if (obj is ObscuredUInt)
            {
                return value.Equals(((ObscuredUInt)obj).value);
            }
            return obj is uint && value.Equals((uint)obj);
        }

        public bool Equals(ObscuredUInt obj)
        {
            return value.Equals(obj.value);
        }

        public int CompareTo(ObscuredUInt other)
        {
            return value.CompareTo(other.value);
        }

        public override int GetHashCode()
        {
            return value.GetHashCode();
        }

        public override string ToString()
        {
            return value.ToString();
        }

        public string ToString(string format)
        {
            return value.ToString(format);
        }

        public string ToString(IFormatProvider provider)
        {
            return value.ToString(provider);
        }

        public string ToString(string format, IFormatProvider provider)
        {
            return value.ToString(format, provider);
        }
    }
}
