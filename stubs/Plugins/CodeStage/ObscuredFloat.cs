// Stand-in for CodeStage Anti-Cheat Toolkit: ObscuredFloat holds a plain float and behaves exactly like it (no encryption).
using System;

namespace CodeStage.AntiCheat.ObscuredTypes
{
    /// <summary>
    /// Wraps a float; converts to and from it implicitly, and compares, hashes and prints as it does.
    /// </summary>
    [Serializable]
    public struct ObscuredFloat : IEquatable<ObscuredFloat>, IComparable<ObscuredFloat>, IFormattable
    {
        private float value;

        private ObscuredFloat(float value)
        {
            this.value = value;
        }

        public static implicit operator ObscuredFloat(float value)
        {
            return new ObscuredFloat(value);
        }

        public static implicit operator float(ObscuredFloat value)
        {
            return value.value;
        }

        public static ObscuredFloat operator ++(ObscuredFloat input)
        {
            return new ObscuredFloat((float)(input.value + 1));
        }

        public static ObscuredFloat operator --(ObscuredFloat input)
        {
            return new ObscuredFloat((float)(input.value - 1));
        }

        public static bool operator ==(ObscuredFloat a, ObscuredFloat b)
        {
            return a.value == b.value;
        }

        public static bool operator !=(ObscuredFloat a, ObscuredFloat b)
        {
            return a.value != b.value;
        }

        public override bool Equals(object obj)
        {
            if (obj is ObscuredFloat)
            {
                return value.Equals(((ObscuredFloat)obj).value);
            }
            return obj is float && value.Equals((float)obj);
        }

        public bool Equals(ObscuredFloat obj)
        {
            return value.Equals(obj.value);
        }

        public int CompareTo(ObscuredFloat other)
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
