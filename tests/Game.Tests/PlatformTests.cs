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
        /// A copy of the shipped variables file with the given gate switched on or off, for the
        /// Leanplum stand-in to read instead of the shipped one.
        /// </summary>
        private static string VariablesFileWith(string gate, bool on)
        {
            string text = File.ReadAllText(Path.Combine(GameHost.Root, "src", "StreamingAssets", "leanplum_variables.json"));
            string off = "\"" + gate + "\": false";
            string set = "\"" + gate + "\": " + (on ? "true" : "false");
            Assert.Contains(off, text.Replace("\"" + gate + "\": true", off));
            text = text.Replace("\"" + gate + "\": true", off).Replace(off, set);
            string path = Path.Combine(Path.GetTempPath(), "game-tests", "leanplum-" + Guid.NewGuid().ToString("N") + ".json");
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, text);
            return path;
        }

        /// <summary>
        /// Starts a session against the in-process server and runs it through the data load, where
        /// the session starts the segmentation and the loading manager reads the gates.
        /// </summary>
        private static GameServer.ServerHandle StartSessionThroughDataLoad(string variablesFile)
        {
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            GameServer.ServerHandle server = GameServer.Server.Start(port);
            Environment.SetEnvironmentVariable(SessionManager.SERVER_PORT_ENV, port.ToString());
            Environment.SetEnvironmentVariable("LEANPLUM_VARIABLES_FILE", variablesFile);
            GameHost.Reset();
            // ConnectScene holds the EventSystem that UIManager.Init (run by the data load) needs
            new UnityEngine.GameObject("EventSystem").AddComponent<UnityEngine.EventSystems.EventSystem>();
            SessionManager session = SessionManager.Instance;
            Assert.True(RunUntil(() => session.State > SessionManager.States.LOAD_DATA), "data load not done, state " + session.State);
            return server;
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void SkinGateInTheVariablesFileReachesTheGameAndSwitchesTheSkinDataLoad(bool on)
        {
            string file = VariablesFileWith("gate_skin", on);
            GameServer.ServerHandle server = StartSessionThroughDataLoad(file);
            try
            {
                GameSegmentationManager segmentation = DetachedSingleton<GameSegmentationManager>.Instance;
                Assert.True(segmentation.IsReady);
                Assert.Equal(on, segmentation.IsFeatureActive("gate_skin"));
                Assert.False(segmentation.IsFeatureActive("gate_rbe"));
                Assert.Equal(on, UIManager.Instance.DevSkin_Active);
                Assert.False(UIManager.Instance.RBE_Active);

                // LoadingManager.InitDataManagers adds the skin tables only behind the gate
                Assert.Equal(on, LoadingManager.Instance.GetLoadableList().Contains(SkinVisualDataManager.Instance));
                Assert.Equal(on, LoadingManager.Instance.GetLoadableList().Contains(SkinBoostsDataManager.Instance));
                if (on)
                {
                    Assert.True(SkinVisualDataManager.Instance.IsLoaded);
                }
            }
            finally
            {
                server.Stop();
                Environment.SetEnvironmentVariable("LEANPLUM_VARIABLES_FILE", null);
                File.Delete(file);
            }
        }
    }
}
