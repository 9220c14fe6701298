// Stand-in for the game's server: reads the game's blueprint tables (db_*.json) that replies draw ids, costs and rewards from.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.Json.Nodes;

namespace GameServer
{
    /// <summary>
    /// The blueprint tables of src/StreamingAssets/Blueprints (then src/Resources/Blueprints), read
    /// when first asked for. Each table is a list of rows.
    /// </summary>
    public static class Blueprints
    {
        private static readonly Dictionary<string, List<JsonObject>> sTables = new Dictionary<string, List<JsonObject>>();
        private static readonly object sLock = new object();
        private static string sDataRoot;

        /// <summary>
        /// The game's src folder; found by walking up from the working folder, then from the
        /// program's folder, unless set.
        /// </summary>
        public static string DataRoot
        {
            get
            {
                if (sDataRoot == null)
                {
                    sDataRoot = FindDataRoot(Directory.GetCurrentDirectory()) ?? FindDataRoot(AppContext.BaseDirectory) ?? string.Empty;
                }
                return sDataRoot;
            }
            set
            {
                lock (sLock)
                {
                    sDataRoot = value;
                    sTables.Clear();
                }
            }
        }

        /// <summary>
        /// src/StreamingAssets/Blueprints, the folder the blueprint zip is built from.
        /// </summary>
        public static string StreamingBlueprintsDir
        {
            get { return Path.Combine(DataRoot, "StreamingAssets", "Blueprints"); }
        }

        private static string FindDataRoot(string start)
        {
            for (DirectoryInfo dir = new DirectoryInfo(start); dir != null; dir = dir.Parent)
            {
                string candidate = Path.Combine(dir.FullName, "src");
                if (Directory.Exists(Path.Combine(candidate, "StreamingAssets")))
                {
                    return candidate;
                }
            }
            return null;
        }

        /// <summary>
        /// Rows of db_{name}.json; empty when the file is missing or not a list.
        /// </summary>
        public static List<JsonObject> Table(string name)
        {
            lock (sLock)
            {
                List<JsonObject> rows;
                if (sTables.TryGetValue(name, out rows))
                {
                    return rows;
                }
                rows = new List<JsonObject>();
                string[] dirs = { StreamingBlueprintsDir, Path.Combine(DataRoot, "Resources", "Blueprints") };
                foreach (string dir in dirs)
                {
                    string path = Path.Combine(dir, "db_" + name + ".json");
                    if (!File.Exists(path))
                    {
                        continue;
                    }
                    JsonArray list = JsonNode.Parse(File.ReadAllText(path)) as JsonArray;
                    if (list != null)
                    {
                        foreach (JsonNode row in list)
                        {
                            if (row is JsonObject)
                            {
                                rows.Add((JsonObject)row);
                            }
                        }
                    }
                    break;
                }
                sTables[name] = rows;
                return rows;
            }
        }

        /// <summary>
        /// The first row of the table whose key column holds id; null when none.
        /// </summary>
        public static JsonObject Row(string table, string keyColumn, string id)
        {
            if (string.IsNullOrEmpty(id))
            {
                return null;
            }
            foreach (JsonObject row in Table(table))
            {
                if (Str(row, keyColumn) == id)
                {
                    return row;
                }
            }
            return null;
        }

        /// <summary>
        /// The value of a db_MiscParams key; null when the file does not hold it.
        /// </summary>
        public static JsonNode MiscParam(string key)
        {
            JsonObject row = Row("MiscParams", "Key", key);
            return row == null ? null : row["Value"];
        }

        public static string MiscString(string key, string fallback)
        {
            JsonNode value = MiscParam(key);
            return value == null ? fallback : ToText(value);
        }

        public static int MiscInt(string key, int fallback)
        {
            return ParseInt(MiscParam(key) == null ? null : ToText(MiscParam(key)), fallback);
        }

        /// <summary>
        /// A cell as text (numbers and bools written as JSON writes them); empty when absent.
        /// </summary>
        public static string Str(JsonObject row, string column)
        {
            JsonNode value = row == null ? null : row[column];
            return value == null ? string.Empty : ToText(value);
        }

        public static int Int(JsonObject row, string column, int fallback = 0)
        {
            return ParseInt(Str(row, column), fallback);
        }

        public static float Float(JsonObject row, string column, float fallback = 0f)
        {
            float result;
            return float.TryParse(Str(row, column), NumberStyles.Float, CultureInfo.InvariantCulture, out result) ? result : fallback;
        }

        public static bool Bool(JsonObject row, string column)
        {
            string text = Str(row, column).Trim().ToLowerInvariant();
            return text == "true" || text == "1";
        }

        public static string ToText(JsonNode value)
        {
            if (value is JsonValue)
            {
                string text;
                if (((JsonValue)value).TryGetValue(out text))
                {
                    return text;
                }
            }
            return value.ToJsonString();
        }

        public static int ParseInt(string text, int fallback)
        {
            int result;
            if (int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out result))
            {
                return result;
            }
            float f;
            return float.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out f) ? (int)f : fallback;
        }

        /// <summary>
        /// "A:5,B:10" (the blueprints' cost and reward lists) as (id, amount) pairs; an entry
        /// without an amount counts 1.
        /// </summary>
        public static List<KeyValuePair<string, int>> ParseItems(string text)
        {
            List<KeyValuePair<string, int>> items = new List<KeyValuePair<string, int>>();
            if (string.IsNullOrEmpty(text))
            {
                return items;
            }
            foreach (string token in text.Split(','))
            {
                string[] parts = token.Trim().Split(':');
                if (parts[0].Length == 0)
                {
                    continue;
                }
                items.Add(new KeyValuePair<string, int>(parts[0], parts.Length > 1 ? ParseInt(parts[1], 1) : 1));
            }
            return items;
        }

        /// <summary>
        /// Picks one row of db_GachaWeights by the weights of column weightsTable (System.Random);
        /// null when the column has no weight.
        /// </summary>
        public static JsonObject RollWeights(string weightsTable, Random random)
        {
            return RollColumn(Table("GachaWeights"), weightsTable, random);
        }

        /// <summary>
        /// Picks one row of the rows by the integer weights in column; null when all are 0.
        /// </summary>
        public static JsonObject RollColumn(List<JsonObject> rows, string column, Random random)
        {
            if (string.IsNullOrEmpty(column))
            {
                return null;
            }
            int total = 0;
            foreach (JsonObject row in rows)
            {
                total += Math.Max(0, Int(row, column));
            }
            if (total <= 0)
            {
                return null;
            }
            int pick = random.Next(total);
            foreach (JsonObject row in rows)
            {
                pick -= Math.Max(0, Int(row, column));
                if (pick < 0)
                {
                    return row;
                }
            }
            return null;
        }
    }
}
