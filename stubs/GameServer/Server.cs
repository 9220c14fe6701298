// Stand-in for the game's server: HTTP on 127.0.0.1 answering the client's SQServer and Multiplayer requests.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Text;
using System.Text.Json.Nodes;

namespace GameServer
{
    /// <summary>
    /// The server: GET version, POST login, GET blueprints.zip, POST auth/check, platform_id,
    /// chat/grant, POST pubnub/{call} (PubNubHub), and POST mp/{Call} (wire format in the client's
    /// src/Multiplayer.cs).
    /// </summary>
    public static class Server
    {
        public const string PORT_ENV = "GAME_SERVER_PORT";

        /// <summary>
        /// The version a client must have at least (ServerVersionInfo android_version).
        /// </summary>
        public const string ServerVersion = "1.0.0";

        /// <summary>
        /// Test-only switch: while false (the default) every VerifyAndAwardPurchase is refused.
        /// </summary>
        public static bool AcceptPurchases;

        /// <summary>
        /// Test-only switch: the next mp/{Call} of this name is answered 500 (then it is cleared).
        /// </summary>
        public static string FailCall;

        /// <summary>
        /// Starts listening on http://127.0.0.1:{port}/.
        /// </summary>
        public static ServerHandle Start(int port)
        {
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            ServerHandle handle = new ServerHandle(listener, port);
            listener.BeginGetContext(OnContext, handle);
            return handle;
        }

        /// <summary>
        /// GAME_SERVER_PORT when set, else "port" of src/StreamingAssets/server_settings.json (the
        /// client reads the same); 0 when neither is there.
        /// </summary>
        public static int ReadPort()
        {
            string port = Environment.GetEnvironmentVariable(PORT_ENV);
            if (string.IsNullOrEmpty(port))
            {
                string path = Path.Combine(Blueprints.DataRoot, "StreamingAssets", "server_settings.json");
                JsonObject settings = File.Exists(path) ? JsonNode.Parse(File.ReadAllText(path)) as JsonObject : null;
                port = settings == null ? string.Empty : Blueprints.Str(settings, "port");
            }
            return Blueprints.ParseInt(port, 0);
        }

        private static void OnContext(IAsyncResult result)
        {
            ServerHandle handle = (ServerHandle)result.AsyncState;
            HttpListenerContext context;
            try
            {
                context = handle.Listener.EndGetContext(result);
                handle.Listener.BeginGetContext(OnContext, handle);
            }
            catch (Exception)
            {
                return;
            }
            try
            {
                Handle(context);
            }
            catch (Exception e)
            {
                Console.WriteLine("error: " + e);
                try
                {
                    Write(context, 500, Error(e.Message));
                }
                catch (Exception)
                {
                }
            }
        }

        private static JsonObject Error(string text)
        {
            return new JsonObject { ["error"] = text };
        }

        private static void Handle(HttpListenerContext context)
        {
            string path = context.Request.Url.AbsolutePath.TrimStart('/');
            string method = context.Request.HttpMethod;
            JsonObject body = null;
            if (method == "POST")
            {
                using (StreamReader reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
                {
                    string text = reader.ReadToEnd();
                    body = text.Length > 0 ? JsonNode.Parse(text) as JsonObject : null;
                }
            }
            body = body ?? new JsonObject();

            if (method == "GET" && path == "version")
            {
                JsonObject info = new JsonObject
                {
                    ["android_version"] = ServerVersion,
                    ["android_url"] = string.Empty,
                    ["amazon_version"] = ServerVersion,
                    ["amazon_url"] = string.Empty,
                    ["legacy_versions"] = new JsonArray(),
                };
                Write(context, 200, new JsonObject { ["data"] = info });
            }
            else if (method == "GET" && path == "blueprints.zip")
            {
                byte[] zip = BuildBlueprintZip();
                if (zip == null)
                {
                    Write(context, 404, Error("no blueprints"));
                }
                else
                {
                    WriteBytes(context, 200, zip, "application/zip");
                }
            }
            else if (method == "POST" && path == "login")
            {
                lock (PlayerStore.Lock)
                {
                    Write(context, 200, new JsonObject { ["data"] = Login(body) });
                }
            }
            else if (method == "POST" && path == "auth/check")
            {
                // No account is linked to a platform login token here.
                Write(context, 200, new JsonObject { ["data"] = new JsonObject { ["is_new"] = true, ["user_id"] = string.Empty } });
            }
            else if (method == "POST" && (path == "platform_id" || path == "chat/grant"))
            {
                lock (PlayerStore.Lock)
                {
                    if (PlayerStore.BySession(Blueprints.Str(body, "session")) == null)
                    {
                        Write(context, 401, Error("session not valid"));
                        return;
                    }
                }
                Write(context, 200, new JsonObject { ["data"] = new JsonObject() });
            }
            else if (method == "POST" && path.StartsWith("pubnub/"))
            {
                Write(context, 200, PubNubHub.Handle(path.Substring(7), body));
            }
            else if (method == "POST" && path.StartsWith("mp/"))
            {
                lock (PlayerStore.Lock)
                {
                    Player player = PlayerStore.BySession(Blueprints.Str(body, "session"));
                    if (player == null)
                    {
                        Write(context, 401, Error("session not valid"));
                        return;
                    }
                    string call = path.Substring(3);
                    if (call == FailCall)
                    {
                        FailCall = null;
                        Write(context, 500, Error("failed"));
                        return;
                    }
                    CallContext ctx = new CallContext(player, call, Blueprints.Int(body, "type", MessageType.NONE), body["args"] as JsonObject);
                    Calls.Dispatch(ctx);
                    PlayerStore.Save();
                    Write(context, 200, new JsonObject { ["data"] = ctx.Messages });
                }
            }
            else
            {
                Write(context, 404, Error("unknown path " + method + " " + path));
            }
        }

        /// <summary>
        /// POST login { name, fb_token, platform_id, ad_id, client_version }: the account named name
        /// (created at the first login) with a new session.
        /// </summary>
        private static JsonObject Login(JsonObject body)
        {
            string name = Blueprints.Str(body, "name");
            Player player = PlayerStore.ByName(name);
            bool isNew = player == null;
            if (isNew)
            {
                player = Game.NewPlayer(name);
                PlayerStore.Add(player);
                Console.WriteLine("new account " + player.Id + " for " + name);
            }
            player.Session = Guid.NewGuid().ToString("N");
            player.SessionTime = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
            PlayerStore.Save();

            JsonObject playerData = new JsonObject
            {
                ["PlayerId"] = player.Id,
                ["Name"] = player.MultiplayerName,
                ["RankXP"] = player.RankXP,
                ["BanHammer"] = player.BanType >= 0,
                ["BanHammerType"] = player.BanType,
                ["BanHammerLength"] = player.BanUntil,
                ["BanHammerReason"] = player.BanReason,
            };
            if (player.ClientData != null)
            {
                playerData["client_data"] = player.ClientData;
            }
            JsonObject playerDict = new JsonObject { ["player_data"] = playerData };
            return new JsonObject
            {
                ["session"] = player.Session,
                ["session_time"] = player.SessionTime,
                ["player_id"] = player.Id,
                ["is_new"] = isNew,
                ["auth_method"] = string.Empty,
                ["server_time"] = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds(),
                ["settings"] = new JsonObject { ["pnpub"] = string.Empty, ["pnsub"] = string.Empty },
                ["player"] = playerDict,
            };
        }

        /// <summary>
        /// The zip of src/StreamingAssets/Blueprints, built now, entries "Blueprints/{file}"; null
        /// when the folder holds no file.
        /// </summary>
        private static byte[] BuildBlueprintZip()
        {
            string dir = Blueprints.StreamingBlueprintsDir;
            if (!Directory.Exists(dir) || Directory.GetFiles(dir, "*.json").Length == 0)
            {
                return null;
            }
            using (MemoryStream stream = new MemoryStream())
            {
                using (ZipArchive zip = new ZipArchive(stream, ZipArchiveMode.Create, true))
                {
                    foreach (string file in Directory.GetFiles(dir, "*.json"))
                    {
                        zip.CreateEntryFromFile(file, "Blueprints/" + Path.GetFileName(file));
                    }
                }
                return stream.ToArray();
            }
        }

        private static void Write(HttpListenerContext context, int status, JsonNode body)
        {
            WriteBytes(context, status, Encoding.UTF8.GetBytes(body.ToJsonString()), "application/json");
        }

        private static void WriteBytes(HttpListenerContext context, int status, byte[] bytes, string contentType)
        {
            context.Response.StatusCode = status;
            context.Response.ContentType = contentType;
            context.Response.ContentLength64 = bytes.Length;
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.OutputStream.Close();
        }
    }
}
