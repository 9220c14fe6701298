using System;
using System.Net;
using System.Net.Sockets;
using MisaFen;
using UnityEngine.SceneManagement;
using Xunit;
using Xunit.Abstractions;

namespace Game.Tests
{
    public class PlatformTests
    {
        private readonly ITestOutputHelper mOut;

        public PlatformTests(ITestOutputHelper output)
        {
            mOut = output;
        }

        [Fact]
        public void ProbePlatform()
        {
            TcpListener l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            GameServer.ServerHandle server = GameServer.Server.Start(port);
            Environment.SetEnvironmentVariable("GAME_SERVER_PORT", port.ToString());
            var sw = new System.IO.StringWriter();
            var old = Console.Out;
            Console.SetOut(sw);
            try
            {
                GameHost.Reset();
                SceneManager.LoadScene("StartUpScene");
                System.Diagnostics.Stopwatch w = System.Diagnostics.Stopwatch.StartNew();
                int f = 0;
                while (w.Elapsed.TotalSeconds < 15)
                {
                    UnityEngine.Internal.Player.RunFrame();
                    System.Threading.Thread.Sleep(1);
                    if (++f % 100 == 0)
                    {
                        mOut.WriteLine(f + " scene " + GameHost.ActiveScene + " state " + (SessionManager.HasInstance ? SessionManager.Instance.State.ToString() : "-")
                            + " seg " + LORNETIASingleton<LORNETIASegmentationManager>.HasInstance
                            + " loaded " + (LORNETIASingleton<LORNETIASegmentationManager>.HasInstance ? LORNETIASingleton<LORNETIASegmentationManager>.Instance.AreVariablesLoaded.ToString() : "-")
                            + " gsm " + DetachedSingleton<GameSegmentationManager>.Instance.IsInitialized + "/" + DetachedSingleton<GameSegmentationManager>.Instance.IsReady
                            + " gc " + (UnityEngine.Object.FindObjectOfType<WPGameCenterManager>() != null)
                            + " fb " + (UnityEngine.Object.FindObjectOfType<WPFacebookManager>() != null));
                    }
                }
            }
            finally
            {
                Console.SetOut(old);
                server.Stop();
                mOut.WriteLine(sw.ToString());
            }
        }
    }
}
