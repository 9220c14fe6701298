// Stand-in for CodeStage Anti-Cheat Toolkit: ObscuredInt holds a plain int and behaves exactly like it (no encryption).
using System;

namespace CodeStage.AntiCheat.ObscuredTypes
{
    /// <summary>
    /// Wraps a int; converts to and from it implicitly, and compares, hashes and prints as it does.
    /// </summary>
    [Serializable]
    public struct ObscuredInt : IEquatable<ObscuredInt>, IComparable<ObscuredInt>, IFormattable
    {
        private int value;

        private ObscuredInt(int value)
        {
            this.value = value;
        }

        public static implicit operator ObscuredInt(int value)
        {
            return new ObscuredInt(value);
        }

        public static implicit operator int(ObscuredInt value)
        {
            return value.value;
        }

        public static ObscuredInt operator ++(ObscuredInt input)
        {
            return new ObscuredInt((int)(input.value + 1));
        }

        public static ObscuredInt operator --(ObscuredInt input)
        {
            return new ObscuredInt((int)(input.value - 1));
        }

        public static bool operator ==(ObscuredInt a, ObscuredInt b)
        {
            return a.value == b.value;
        }

        public static bool operator !=(ObscuredInt a, ObscuredInt b)
        {
            return a.value != b.value;
        }

        public override bool Equals(object obj)
        {
            if (obj is ObscuredInt)
            {
                return value.Equals(((ObscuredInt)obj).value);
            }
            return obj is int && value.Equals((int)obj);
        }

        public bool Equals(ObscuredInt obj)
        {
            return value.Equals(obj.value);
        }

        public int CompareTo(ObscuredInt other)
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
