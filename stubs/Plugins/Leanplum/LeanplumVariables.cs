// Stand-in for the Leanplum SDK: reads the variable values from StreamingAssets/leanplum_variables.json (or the file named by LEANPLUM_VARIABLES_FILE).
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace LeanplumSDK
{
    /// <summary>
    /// The file holds "variables" (name to value) and "gates" (gate name to true/false). The
    /// "FeatureGate" variable is the comma list of the gates set to true, or "None" when there is
    /// none. A name missing from the file keeps the default its Var was defined with.
    /// The environment variable LEANPLUM_VARIABLES_FILE names another file to read instead.
    /// </summary>
    internal static class LeanplumVariables
    {
        public const string FileName = "leanplum_variables.json";
        public const string FileEnv = "LEANPLUM_VARIABLES_FILE";
        private const string FeatureGateVariable = "FeatureGate";

        private static Dictionary<string, object> values;

        public static bool TryGetValue(string name, out object value)
        {
            if (values == null)
            {
                Load();
            }
            return values.TryGetValue(name, out value);
        }

        /// <summary>
        /// Reads the file again; every Var reads its value from here.
        /// </summary>
        public static void Load()
        {
            values = new Dictionary<string, object>();
            string path = System.Environment.GetEnvironmentVariable(FileEnv);
            if (string.IsNullOrEmpty(path))
            {
                path = Path.Combine(Application.streamingAssetsPath, FileName);
            }
            if (!File.Exists(path))
            {
                Debug.LogWarning("Leanplum: no " + path + "; every variable keeps its default.");
                return;
            }
            Dictionary<string, object> root = MiniJSON.Json.Deserialize(File.ReadAllText(path)) as Dictionary<string, object>;
            if (root == null)
            {
                Debug.LogWarning("Leanplum: " + path + " is not a JSON object; every variable keeps its default.");
                return;
            }

            object section;
            if (root.TryGetValue("variables", out section) && section is Dictionary<string, object>)
            {
                foreach (KeyValuePair<string, object> pair in (Dictionary<string, object>)section)
                {
                    values[pair.Key] = pair.Value;
                }
            }
            if (root.TryGetValue("gates", out section) && section is Dictionary<string, object>)
            {
                List<string> activeGates = new List<string>();
                foreach (KeyValuePair<string, object> pair in (Dictionary<string, object>)section)
                {
                    if (pair.Value is bool && (bool)pair.Value)
                    {
                        activeGates.Add(pair.Key);
                    }
                }
                values[FeatureGateVariable] = activeGates.Count > 0 ? string.Join(",", activeGates.ToArray()) : "None";
            }
        }
    }
}
