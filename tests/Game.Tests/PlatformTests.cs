using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using MisaFen;
using UnityEngine.Internal;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// Platform services: the feature gates as the game reads them, from the Leanplum variables
    /// file through the segmentation managers to GameSegmentationManager and UIManager.
    /// </summary>
    public class PlatformTests
    {
        private const string VariablesFileEnv = "LEANPLUM_VARIABLES_FILE";

        /// <summary>Runs frames until the condition holds or the wall-clock time is up (the server answers in real time).</summary>
        private static bool RunUntil(Func<bool> condition, double seconds = 20)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (!condition() && watch.Elapsed.TotalSeconds < seconds)
            {
                Player.RunFrame();
                Thread.Sleep(1);
            }
            return condition();
        }

        /// <summary>
        /// A copy of the shipped variables file with every gate off but the given one, set as
        /// asked, for the Leanplum stand-in to read instead of the shipped one.
        /// </summary>
        private static void WriteVariablesFile(string path, string gate, bool on)
        {
            string text = File.ReadAllText(Path.Combine(GameHost.Root, "src", "StreamingAssets", "leanplum_variables.json"));
            text = text.Replace("\": true", "\": false");
            string off = "\"" + gate + "\": false";
            Assert.Contains(off, text);
            File.WriteAllText(path, text.Replace(off, "\"" + gate + "\": " + (on ? "true" : "false")));
        }

        private static string VariablesFileWith(string gate, bool on)
        {
            string path = Path.Combine(Path.GetTempPath(), "game-tests", "leanplum-" + Guid.NewGuid().ToString("N") + ".json");
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            WriteVariablesFile(path, gate, on);
            Environment.SetEnvironmentVariable(VariablesFileEnv, path);
            return path;
        }

        private static void DropVariablesFile(string path)
        {
            Environment.SetEnvironmentVariable(VariablesFileEnv, null);
            File.Delete(path);
        }

        /// <summary>
        /// A fresh run against the in-process server, ready for SessionManager.Instance to start the
        /// session: its data load starts the segmentation, and the loading manager reads the gates.
        /// </summary>
        private static GameServer.ServerHandle StartServerAndReset()
        {
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            GameServer.ServerHandle server = GameServer.Server.Start(port);
            Environment.SetEnvironmentVariable(SessionManager.SERVER_PORT_ENV, port.ToString());
            GameHost.Reset();
            // ConnectScene holds the EventSystem that UIManager.Init (run by the data load) needs
            new UnityEngine.GameObject("EventSystem").AddComponent<UnityEngine.EventSystems.EventSystem>();
            return server;
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void SkinGateInTheVariablesFileReachesTheGameAndSwitchesTheSkinDataLoad(bool on)
        {
            string file = VariablesFileWith("gate_skin", on);
            GameServer.ServerHandle server = StartServerAndReset();
            try
            {
                SessionManager session = SessionManager.Instance;
                Assert.True(RunUntil(() => session.State > SessionManager.States.LOAD_DATA), "data load not done, state " + session.State);
                GameSegmentationManager segmentation = DetachedSingleton<GameSegmentationManager>.Instance;
                Assert.True(segmentation.IsReady);
                Assert.Equal(on, segmentation.IsFeatureActive("gate_skin"));
                Assert.False(segmentation.IsFeatureActive("gate_rbe"));
                Assert.Equal(on, UIManager.Instance.DevSkin_Active);
                Assert.False(UIManager.Instance.RBE_Active);

                // LoadingManager.InitDataManagers adds the skin tables only behind the gate (the
                // visuals also come in as a dependency of the groups, fixed when that manager is
                // first made in the process, so the boosts tell the branch)
                Assert.Equal(on, LoadingManager.Instance.GetLoadableList().Contains(SkinBoostsDataManager.Instance));
                if (on)
                {
                    Assert.True(SkinBoostsDataManager.Instance.IsLoaded);
                }
            }
            finally
            {
                server.Stop();
                DropVariablesFile(file);
            }
        }

        [Fact]
        public void GatesStayAsTheyWereWhileTheGameRunsAndTheNextStartReadsThemAgain()
        {
            string file = VariablesFileWith("gate_rbe", false);
            try
            {
                GameHost.Reset();
                // as SessionManager starts it before the data load
                GameSegmentationManager segmentation = DetachedSingleton<GameSegmentationManager>.Instance;
                segmentation.Initialize();
                Assert.True(RunUntil(() => segmentation.IsReady), "segmentation not ready");
                Assert.False(UIManager.Instance.RBE_Active);

                // the provider's variables change during the game: the gates keep their values
                WriteVariablesFile(file, "gate_rbe", true);
                LORNETIASingleton<LORNETIASegmentationManager>.Instance.ForceContentUpdate(null);
                Assert.Equal("gate_rbe", segmentation.FeatureGatesRaw);
                Assert.False(UIManager.Instance.RBE_Active);

                // a new start of the session (a game reload) takes them
                segmentation.Initialize();
                Assert.True(RunUntil(() => segmentation.IsReady), "segmentation not ready after reload");
                Assert.True(UIManager.Instance.RBE_Active);
                Assert.True(segmentation.IsFeatureActive("gate_rbe"));
            }
            finally
            {
                DropVariablesFile(file);
            }
        }
    }
}
