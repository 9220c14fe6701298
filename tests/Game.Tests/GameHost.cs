using System;
using System.IO;
using System.Reflection;
using UnityEngine;
using UnityEngine.Internal;
using UnityEngine.SceneManagement;
using System.Collections.Generic;
using System.Linq;
using Xunit;
using Xunit.Abstractions;

[assembly: CollectionBehavior(DisableTestParallelization = true)]
[assembly: TestCollectionOrderer("Game.Tests.PartOrder", "Game.Tests")]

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
            Player.ResetAll();
            // a test that ends mid-transition leaves the static input lock counted
            InputLock.ForceUnlock();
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

        public static bool RunUntil(Func<bool> condition, int maxFrames = 600)
        {
            return Player.RunUntil(condition, maxFrames);
        }

        public static string ActiveScene
        {
            get { return SceneManager.GetActiveScene().name; }
        }
    }

    /// <summary>
    /// Runs the test classes in a fixed order (the events and the battle first): one process holds
    /// the game's static state across them, and this order is the one the suite is kept green in.
    /// </summary>
    public class PartOrder : ITestCollectionOrderer
    {
        private static readonly string[] Order = { "EventsTests", "BattleTests", "RosterTests", "FactionTests", "FrontEndTests", "StoreTests", "SessionTests", "DataTests", "StartChainTests", "PlatformTests" };

        public IEnumerable<ITestCollection> OrderTestCollections(IEnumerable<ITestCollection> testCollections)
        {
            return testCollections.OrderBy(c => Rank(c.DisplayName)).ThenBy(c => c.DisplayName);
        }

        private static int Rank(string name)
        {
            for (int i = 0; i < Order.Length; i++)
            {
                if (name.EndsWith("." + Order[i], StringComparison.Ordinal))
                {
                    return i;
                }
            }
            return Order.Length;
        }
    }
}
