using System.Collections.Generic;
using UnityEngine.SceneManagement;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// The start chain as the start command runs it: StartUpScene (expansion data) to ConnectScene
    /// and its login, then on by the game's FTUE rule.
    /// </summary>
    public class StartChainTests
    {
        [Fact]
        public void StartCommandLogsANewPlayerInAndTheConnectScreenSendsItIntoTheFirstTutorialFight()
        {
            GameServer.ServerHandle server = GameHost.StartServer();
            try
            {
                GameHost.StartGame();
                Assert.Equal("ConnectScene", GameHost.ActiveScene);
                List<string> scenes = new List<string>();
                SceneManager.sceneLoaded += (scene, mode) => scenes.Add(scene.name);
                Assert.True(GameHost.RunWall(() => scenes.Contains("BattleScene"), 20), string.Join(",", scenes));
                Assert.Equal(new[] { "LoadingScreen", "BattleScene" }, scenes.ToArray());
            }
            finally
            {
                server.Stop();
            }
        }
    }
}
