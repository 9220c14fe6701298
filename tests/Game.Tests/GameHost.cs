using System;
using System.IO;
using UnityEngine;
using UnityEngine.Internal;
using UnityEngine.SceneManagement;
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
            Player.ResetAll();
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
}
