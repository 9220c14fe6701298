using UnityEngine.SceneManagement;
using Xunit;

namespace Game.Tests
{
    public class StartChainTests
    {
        [Fact]
        public void StartUpSceneDownloadsTheExpansionDataAndLoadsConnectScene()
        {
            GameHost.Reset();
            SceneManager.LoadScene("StartUpScene");
            Assert.True(GameHost.RunUntil(() => GameHost.ActiveScene == "ConnectScene", 120));
            Assert.NotNull(UnityEngine.Object.FindObjectOfType<ConnectScreenController>());
        }
    }
}
