// Stand-in for CodeStage Anti-Cheat Toolkit: ObscuredDouble holds a plain double and behaves exactly like it (no encryption).
using System;

namespace CodeStage.AntiCheat.ObscuredTypes
{
    /// <summary>
    /// Wraps a double; converts to and from it implicitly, and compares, hashes and prints as it does.
    /// </summary>
    [Serializable]
    public struct ObscuredDouble : IEquatable<ObscuredDouble>, IComparable<ObscuredDouble>, IFormattable
    {
        private double value;

        private ObscuredDouble(double value)
        {
            this.value = value;
        }

        public static implicit operator ObscuredDouble(double value)
        {
            return new ObscuredDouble(value);
        }

        public static implicit operator double(ObscuredDouble value)
        {
            return value.value;
        }

        public static ObscuredDouble operator ++(ObscuredDouble input)
        {
            return new ObscuredDouble((double)(input.value + 1));
        }

        public static ObscuredDouble operator --(ObscuredDouble input)
        {
            return new ObscuredDouble((double)(input.value - 1));
        }

        public static bool operator ==(ObscuredDouble a, ObscuredDouble b)
        {
            return a.value == b.value;
        }

        public static bool operator !=(ObscuredDouble a, ObscuredDouble b)
        {
            return a.value != b.value;
        }

        public override bool Equals(object obj)
        {
            if (obj is ObscuredDouble)
            {
                return value.Equals(((ObscuredDouble)obj).value);
            }
            return obj is double && value.Equals((double)obj);
        }

        public bool Equals(ObscuredDouble obj)
        {
            return value.Equals(obj.value);
        }

        public int CompareTo(ObscuredDouble other)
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
