// Stand-in for the Leanplum SDK: a variable with a default, valued from StreamingAssets/leanplum_variables.json.
using System;
using System.Globalization;

namespace LeanplumSDK
{
    public static class Var
    {
        /// <summary>
        /// Defines a variable; its value is the file's value for the name, or the default.
        /// </summary>
        public static Var<T> Define<T>(string name, T defaultValue)
        {
            return new Var<T>(name, defaultValue);
        }
    }

    public class Var<T>
    {
        private readonly string name;
        private readonly T defaultValue;

        internal Var(string name, T defaultValue)
        {
            this.name = name;
            this.defaultValue = defaultValue;
        }

        /// <summary>
        /// The value from the variables file as last read, or the default when the file lacks it.
        /// </summary>
        public T Value
        {
            get
            {
                object fileValue;
                if (!LeanplumVariables.TryGetValue(name, out fileValue) || fileValue == null)
                {
                    return defaultValue;
                }
                if (typeof(T) == typeof(string))
                {
                    return (T)(object)Convert.ToString(fileValue, CultureInfo.InvariantCulture);
                }
                return (T)Convert.ChangeType(fileValue, typeof(T), CultureInfo.InvariantCulture);
            }
        }

        public static implicit operator T(Var<T> variable)
        {
            return variable.Value;
        }
    }
}
