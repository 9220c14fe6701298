// Stand-in for the game's server: the accounts it knows, found by name, id or session, optionally kept in a file.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace GameServer
{
    /// <summary>
    /// The players of this server. In memory; when StatePath is set, loaded from and saved to that
    /// file (JSON) after every change.
    /// </summary>
    public static class PlayerStore
    {
        private static readonly JsonSerializerOptions sOptions = new JsonSerializerOptions { IncludeFields = true, WriteIndented = true };
        private static Dictionary<string, Player> sPlayers = new Dictionary<string, Player>();
        private static Dictionary<string, JsonObject> sAlliances = new Dictionary<string, JsonObject>();
        private static string sStatePath;

        public static readonly object Lock = new object();

        /// <summary>
        /// File the players are kept in; null keeps them in memory only.
        /// </summary>
        public static string StatePath
        {
            get { return sStatePath; }
            set
            {
                lock (Lock)
                {
                    sStatePath = value;
                    sPlayers = new Dictionary<string, Player>();
                    sAlliances = new Dictionary<string, JsonObject>();
                    if (!string.IsNullOrEmpty(value) && File.Exists(value))
                    {
                        StoreFile file = JsonSerializer.Deserialize<StoreFile>(File.ReadAllText(value), sOptions);
                        sPlayers = (file == null ? null : file.Players) ?? sPlayers;
                        sAlliances = (file == null ? null : file.Alliances) ?? sAlliances;
                    }
                }
            }
        }

        public static Player ById(string id)
        {
            Player player;
            return (id != null && sPlayers.TryGetValue(id, out player)) ? player : null;
        }

        public static Player ByName(string name)
        {
            foreach (Player player in sPlayers.Values)
            {
                if (player.Name == name)
                {
                    return player;
                }
            }
            return null;
        }

        public static Player BySession(string session)
        {
            if (string.IsNullOrEmpty(session))
            {
                return null;
            }
            foreach (Player player in sPlayers.Values)
            {
                if (player.Session == session)
                {
                    return player;
                }
            }
            return null;
        }

        public static IEnumerable<Player> All
        {
            get { return sPlayers.Values; }
        }

        /// <summary>
        /// The factions by id, in the form the client's AllianceData reads (syndicate_id, ...,
        /// member_ids, user_data).
        /// </summary>
        public static Dictionary<string, JsonObject> Alliances
        {
            get { return sAlliances; }
        }

        public static void Add(Player player)
        {
            sPlayers[player.Id] = player;
        }

        public static void Save()
        {
            if (string.IsNullOrEmpty(sStatePath))
            {
                return;
            }
            string dir = Path.GetDirectoryName(Path.GetFullPath(sStatePath));
            Directory.CreateDirectory(dir);
            StoreFile file = new StoreFile { Players = sPlayers, Alliances = sAlliances };
            File.WriteAllText(sStatePath, JsonSerializer.Serialize(file, sOptions));
        }

        /// <summary>
        /// The file's content.
        /// </summary>
        private class StoreFile
        {
            public Dictionary<string, Player> Players;
            public Dictionary<string, JsonObject> Alliances;
        }
    }
}
