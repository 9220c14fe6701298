using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Reflection;
using System.Text;
using System.Text.Json.Nodes;
using UnityEngine;
using UnityEngine.Internal;
using UnityEngine.SceneManagement;
using System.Linq;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Game.Tests
{
    /// <summary>
    /// Sets the engine stand-in up as the console host does (paths, scenes), on a fresh run folder
    /// per test, and clears what the last test left.
    /// </summary>
    public static class GameHost
    {
        public static string Root
        {
            get
            {
                for (DirectoryInfo d = new DirectoryInfo(AppContext.BaseDirectory); d != null; d = d.Parent)
                {
                    if (File.Exists(Path.Combine(d.FullName, "src", "Assembly-CSharp.csproj")))
                    {
                        return d.FullName;
                    }
                }
                throw new InvalidOperationException("checkout not found");
            }
        }

        public static void Reset()
        {
            // as in a new process: no table loaded (the last test may have loaded them behind other gates)
            if (LoadingManager.HasInstance)
            {
                LoadingManager.Instance.UnloadAll();
            }
            Player.ResetAll();
            // as in a new process: no table manager made yet (SSGroupDataManager takes the skin
            // tables as dependencies only if gate_skin is on when it is first made)
            foreach (Type type in typeof(LoadingManager).Assembly.GetTypes())
            {
                for (Type manager = type; manager != null && !manager.ContainsGenericParameters; manager = manager.BaseType)
                {
                    if (manager.IsGenericType && manager.GetGenericTypeDefinition() == typeof(DataManager<,>))
                    {
                        manager.GetField("the_instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
                    }
                }
            }
            // as in a new process: no text table
            MisaFen.LORNETIALocalization.Load(LanguageCode.EN);
            // as the game's reload does: replies and pushes of the last session still queued go
            ICMultiplayer.Reset();
            // a test that ends mid-transition leaves the static input lock counted
            InputLock.ForceUnlock();
            MainMenuController.IsMainInitDone = false;
            // a jump the last test started and did not see through (a new process has none pending)
            DeepLinkManager.CachedTargetURI = null;
            // the game's other per-process statics that a battle load leaves set
            WPGame.IsWPGameInitDone = false;
            typeof(LoadingScreenController).GetField("waitShowCount", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, 0);
            // as in a new process: the segmentation's plain singleton (subscribed to the provider
            // objects just destroyed) and the Leanplum stand-in's started state and handlers
            typeof(MisaFen.DetachedSingleton<GameSegmentationManager>).GetField("the_instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            foreach (FieldInfo field in typeof(LeanplumSDK.Leanplum).GetFields(BindingFlags.NonPublic | BindingFlags.Static))
            {
                field.SetValue(null, field.FieldType.IsValueType ? Activator.CreateInstance(field.FieldType) : null);
            }
            string run = Path.Combine(Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString("N"));
            UnityPlayer.Program.Configure(Root, run);
            Player.RealTimePacing = false;
        }

        public static int FreePort()
        {
            System.Net.Sockets.TcpListener listener = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
            listener.Start();
            int port = ((System.Net.IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        /// <summary>
        /// Starts the server stand-in in-process on a free port (players in memory) and points the
        /// client at it.
        /// </summary>
        public static GameServer.ServerHandle StartServer()
        {
            int port = FreePort();
            GameServer.PlayerStore.StatePath = null;
            GameServer.ServerHandle server = GameServer.Server.Start(port);
            Environment.SetEnvironmentVariable(SessionManager.SERVER_PORT_ENV, port.ToString());
            return server;
        }

        /// <summary>
        /// The start command's run: StartUpScene, ConnectScene and its login of a new player (a
        /// GUID name, as the connect screen makes), with the shipped feature gates plus the given
        /// ones on; returns once the session is ready.
        /// </summary>
        public static void StartGame(params string[] gates)
        {
            Reset();
            string shipped = File.ReadAllText(Path.Combine(Root, "src", "StreamingAssets", "leanplum_variables.json"));
            foreach (string gate in gates)
            {
                shipped = shipped.Replace("\"" + gate + "\": false", "\"" + gate + "\": true");
            }
            string variables = Path.Combine(Path.GetTempPath(), "game-tests", "leanplum-" + Guid.NewGuid().ToString("N") + ".json");
            File.WriteAllText(variables, shipped);
            Environment.SetEnvironmentVariable("LEANPLUM_VARIABLES_FILE", variables);
            SceneManager.LoadScene("StartUpScene");
            Xunit.Assert.True(RunWall(() => SessionManager.HasInstance && (SessionManager.Instance.IsReady() || SessionManager.Instance.UserLoginFailed), 30), "login: " + ActiveScene);
            Xunit.Assert.True(SessionManager.Instance.IsReady(), "login failed: " + SessionManager.Instance.State);
        }

        /// <summary>
        /// The start command's run with the game's own tutorial skip (gate auto_skip_tutorial) on:
        /// the connect screen completes the FTUE, gives the default wrestlers and goes on to the
        /// front end; returns once the main menu is set up and the screen stack has settled.
        /// </summary>
        public static void EnterFrontEnd(params string[] gates)
        {
            StartGame(gates.Append("auto_skip_tutorial").ToArray());
            Xunit.Assert.True(RunWall(() => MainMenuController.HasInstance && MainMenuController.IsMainInitDone && !LoadingScreenController.HasInstance, 30), "main menu: " + ActiveScene);
            Player.RunFrames(2);
            Xunit.Assert.True(RunWall(Settled, 10), "screen stack busy");
        }

        public static bool Settled()
        {
            return UIManager.Instance.QueueCount == 0 && !UIManager.Instance.isScreenBusy && !InputLock.IsLocked();
        }

        /// <summary>
        /// Runs frames until the condition holds, at most the given wall-clock seconds (the server
        /// answers on its own threads).
        /// </summary>
        public static bool RunWall(Func<bool> condition, double seconds = 10)
        {
            System.Diagnostics.Stopwatch watch = System.Diagnostics.Stopwatch.StartNew();
            while (!condition() && watch.Elapsed.TotalSeconds < seconds)
            {
                Player.RunFrame();
                System.Threading.Thread.Sleep(1);
            }
            return condition();
        }

        public static bool RunUntil(Func<bool> condition, int maxFrames = 600)
        {
            return Player.RunUntil(condition, maxFrames);
        }

        public static string ActiveScene
        {
            get { return SceneManager.GetActiveScene().name; }
        }

        /// <summary>
        /// Runs frames until the screen of type T is on top and the stack has settled.
        /// </summary>
        public static T Top<T>() where T : UIScreen
        {
            Xunit.Assert.True(RunWall(() => UIManager.Instance.TopScreen() is T && Settled()), typeof(T).Name + " on top: " + UIManager.Instance.TopScreen());
            return (T)UIManager.Instance.TopScreen();
        }

        /// <summary>
        /// A tap on the popup's frame close button, which the frame must show: the popup leaves
        /// the top and the stack settles.
        /// </summary>
        public static void CloseThroughTheFrame(PopupContentScreen popup)
        {
            Xunit.Assert.True(RunWall(Settled, 10), "screen stack busy");
            PopupFrameController frame = popup.GetComponentInChildren<PopupFrameController>();
            Xunit.Assert.True(frame.buttonClose.gameObject.activeInHierarchy, popup.name + ": no close button");
            frame.OnClickClose();
            Xunit.Assert.True(RunWall(() => UIManager.Instance.TopScreen() != popup && Settled()), popup.name + " not closed");
        }

        /// <summary>
        /// The exceptions the log shows from now on (the game logs those its frames and coroutines
        /// throw; the engine stand-in clears its handlers as a new run starts).
        /// </summary>
        public static List<string> LoggedExceptions()
        {
            List<string> logged = new List<string>();
            Application.logMessageReceived += (message, stack, type) =>
            {
                if (type == LogType.Exception)
                {
                    logged.Add(message + " " + stack);
                }
            };
            return logged;
        }

        /// <summary>
        /// The user's win in the battle: every opponent worn down to no HP, then the user's
        /// finisher, filled, is played from the HUD and pins the opponent.
        /// </summary>
        public static void WearDownTheOpponentsAndPlayTheFinisher(WPGame game)
        {
            foreach (PlayerState opponent in game.OpponentPlayers)
            {
                game.ApplyDamage(opponent, (int)opponent.HP);
            }
            AbilityState finisher = game.Players[0].AbilitySet.First(a => a != null && a.IsFinisher());
            finisher.FillAbilityMeter(finisher.GetMaxFillAmount());
            BattleHudController.Instance.TriggerAbilitySequence(finisher);
        }

        /// <summary>
        /// Sets the logged-in player's currency on the server, then the client reads its currencies
        /// again as its login load does.
        /// </summary>
        public static void SetCurrency(string id, int amount)
        {
            GameServer.PlayerStore.ById(SessionManager.Instance.PlayerID).Currencies[id] = amount;
            ReloadCurrencies();
        }

        /// <summary>
        /// After a change to the account on the server, the client reads its currencies again (with
        /// rankXP its rank XP too, with roster its wrestlers too) with the calls of its login load.
        /// </summary>
        public static void ReloadCurrencies(bool rankXP = false, bool roster = false)
        {
            int answered = 0;
            bool succeeded = true;
            MessageCallback count = (success, dict) => { answered++; succeeded &= success; };
            int calls = 1;
            if (rankXP)
            {
                Multiplayer.Multiplayer.GetXP(SessionManager.Instance.theSession, count).Execute();
                calls++;
            }
            Multiplayer.Multiplayer.GetAllCurrency(SessionManager.Instance.theSession, count).Execute();
            if (roster)
            {
                Multiplayer.Multiplayer.GetWrestlers(SessionManager.Instance.theSession, count).Execute();
                calls++;
            }
            Xunit.Assert.True(RunWall(() => answered == calls), "reload");
            Xunit.Assert.True(succeeded, "reload refused");
        }

        /// <summary>
        /// Another client's PubNub listening on the channel (once connected): each message as it
        /// arrives.
        /// </summary>
        public static List<object> Listen(PubNubMessaging.Core.Pubnub client, string channel)
        {
            List<object> received = new List<object>();
            bool connected = false;
            client.Subscribe<string>(channel, text => received.Add(((List<object>)MiniJSON.Json.Deserialize(text))[0]), text => connected = true, null);
            Xunit.Assert.True(RunWall(() => connected, 10));
            return received;
        }
    }

    /// <summary>
    /// A second client of the same server: logs the account in and sends Multiplayer calls in the
    /// wire format of src/Multiplayer.cs; returns the reply's messages. Its own PubNub client,
    /// made as it first listens, hears the server's pushes as the player's game would.
    /// </summary>
    public sealed class SecondClient
    {
        private static readonly HttpClient sHttp = new HttpClient();
        private readonly string mUrl;
        private string mSession;
        private PubNubMessaging.Core.Pubnub mPubNub;
        public string PlayerId;

        public SecondClient(GameServer.ServerHandle server, string name)
        {
            mUrl = server.Url.TrimEnd('/') + "/";
            JsonObject data = Post("login", new JsonObject { ["name"] = name })["data"].AsObject();
            mSession = data["session"].GetValue<string>();
            PlayerId = data["player_id"].GetValue<string>();
        }

        public JsonArray Call(string call, ICMPMessageType type, JsonObject args)
        {
            JsonObject body = new JsonObject { ["call"] = call, ["type"] = (int)type, ["session"] = mSession, ["player_id"] = PlayerId, ["args"] = args };
            return Post("mp/" + call, body)["data"].AsArray();
        }

        private JsonNode Post(string path, JsonObject body)
        {
            HttpResponseMessage reply = sHttp.PostAsync(mUrl + path, new StringContent(body.ToJsonString(), Encoding.UTF8, "application/json")).Result;
            return JsonNode.Parse(reply.Content.ReadAsStringAsync().Result);
        }

        /// <summary>
        /// The player creates a faction through the server (CreateAlliance with the given fields);
        /// returns its id.
        /// </summary>
        public string CreateFaction(JsonObject fields)
        {
            return JsonNode.Parse(Call("CreateAlliance", ICMPMessageType.ALLIANCE_CREATED, fields)[0][2].GetValue<string>())["syndicate_id"].GetValue<string>();
        }

        /// <summary>
        /// The player's PubNub client listening on the channel (GameHost.Listen).
        /// </summary>
        public List<object> Listen(string channel)
        {
            if (mPubNub == null)
            {
                mPubNub = new PubNubMessaging.Core.Pubnub(string.Empty, string.Empty, string.Empty, string.Empty, false);
            }
            return GameHost.Listen(mPubNub, channel);
        }

        /// <summary>
        /// Ends the requests of the player's PubNub client, if it listens.
        /// </summary>
        public void EndPendingRequests()
        {
            if (mPubNub != null)
            {
                mPubNub.EndPendingRequests();
            }
        }
    }
}
