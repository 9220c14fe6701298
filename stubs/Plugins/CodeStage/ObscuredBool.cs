// Stand-in for CodeStage Anti-Cheat Toolkit: ObscuredBool holds a plain bool and behaves exactly like it (no encryption).
using System;

namespace CodeStage.AntiCheat.ObscuredTypes
{
    /// <summary>
    /// Wraps a bool; converts to and from it implicitly, and compares, hashes and prints as it does.
    /// </summary>
    [Serializable]
    public struct ObscuredBool : IEquatable<ObscuredBool>
    {
        private bool value;

        private ObscuredBool(bool value)
        {
            this.value = value;
        }

        public static implicit operator ObscuredBool(bool value)
        {
            return new ObscuredBool(value);
        }

        public static implicit operator bool(ObscuredBool value)
        {
            return value.value;
        }

        public static bool operator ==(ObscuredBool a, ObscuredBool b)
        {
            return a.value == b.value;
        }

        public static bool operator !=(ObscuredBool a, ObscuredBool b)
        {
            return a.value != b.value;
        }

        public override bool Equals(object obj)
        {
            if (obj is ObscuredBool)
            {
                return value == ((ObscuredBool)obj).value;
            }
            return obj is bool && value == (bool)obj;
        }

        public bool Equals(ObscuredBool obj)
        {
            return value == obj.value;
        }

        public override int GetHashCode()
        {
            return value.GetHashCode();
        }

        public override string ToString()
        {
            return value.ToString();
        }
    }
}
