using System;
using System.Collections.Generic;
using System.Linq;
using MisaFen;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// The shipped blueprints as the session loads them: the server's zip, LoadingManager.LoadAll
    /// in dependency order, rows read back through their managers.
    /// </summary>
    public class DataTests
    {
        [Fact]
        public void SessionLoadsEveryManagerInDependencyOrderAndRowsReadBack()
        {
            GameServer.ServerHandle server = GameHost.StartServer();
            try
            {
                GameHost.StartGame();

                List<IDataManager> order = LoadingManager.Instance.GetLoadableList();
                Assert.Equal(order.Count, order.Distinct().Count());
                Assert.Equal(order.Count, LoadingManager.Instance.currentLoadProgress);
                foreach (IDataManager manager in order)
                {
                    foreach (IDataManager dependency in manager.Dependencies)
                    {
                        Assert.True(order.IndexOf(dependency) >= 0 && order.IndexOf(dependency) < order.IndexOf(manager), dependency + " before " + manager);
                    }
                }
                // listed after PVPScheduleDataManager, moved ahead of it as its dependency
                Assert.True(order.IndexOf(DataManager<QuestDataManager, QuestData>.Instance) < order.IndexOf(DataManager<PVPScheduleDataManager, PVPScheduleData>.Instance));

                WrestlerData wrestler = WrestlerDataManager.Instance.GetData("W_Horizon_Brave_3");
                Assert.Equal("SS_Jaeger_Horizon_Brave_OG", wrestler.GroupID);
                Assert.Contains(wrestler.InnateCards, card => card != null && card.ID == "AB_Horizon_Brave_Strike");
                Assert.Same(AbilityDataManager.Instance.GetData("AB_Horizon_Brave_Strike"), wrestler.InnateCards.First(card => card != null && card.ID == "AB_Horizon_Brave_Strike"));
                Assert.Contains(TrainerDataManager.TrainerBuffs["SS_Jaeger_Horizon_Brave_OG"], trainer => trainer.BuffID == "Health_Perc");

                // the map node layouts stay readable from the session's zip after the load
                Assert.NotNull(SessionManager.Instance.GetJsonAssetFromZip<List<object>>("Blueprints/MapNodes_FTUE.json"));
            }
            finally
            {
                server.Stop();
            }
        }
    }
}
