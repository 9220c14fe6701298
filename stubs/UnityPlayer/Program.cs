// Console host of the Unity stand-in: sets the run folders, registers the scenes, loads StartUpScene and runs the frames.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using UnityEngine;
using UnityEngine.Internal;
using UnityEngine.SceneManagement;

namespace UnityPlayer
{
    public static class Program
    {
        /// <summary>
        /// The scenes: scene name -> its root objects, each written "ObjectName: Component, Component"
        /// (component types by class name), or "ObjectName: @Prefabs/Path" for an object made from that
        /// prefab (so that it carries serialized values). This is the one table of what each scene holds.
        /// </summary>
        public static readonly Dictionary<string, string[]> SceneRoots = new Dictionary<string, string[]>
        {
            { "AssetLoaderScene", new[] { "WPAssetBundleDownloader: @Prefabs/Scenes/WPAssetBundleDownloader", "WPAssetBundleDownloaderUI: WPAssetBundleDownloaderUI", "WPAssetBundleDownloaderBackground: WPAssetBundleDownloaderBackground", "WPAnalyticsManager: WPAnalyticsManager, PersistentObject", "LoadingAnimPanelController: Canvas, LoadingAnimPanelController" } },
            { "AppReloadScene", new[] { "DestroyAndReload: DestroyAndReload" } },
            { "StartUpScene", new[] { "LORNETIAResourceManager: @Prefabs/Scenes/LORNETIAResourceManager", "StartupSceneController: StartupSceneController", "WPGameCenterManager: WPGameCenterManager" } },
            { "ConnectScene", new[] { "LORNETIASoundPlayer: LORNETIASoundPlayer, PersistentObject", "ConnectScreenController: ConnectScreenController", "CompanyLogoTweenController: CompanyLogoTweenController", "EventSystem: UnityEngine.EventSystems.EventSystem", "ICWaitIndicator: ICWaitIndicator", "ICDisconnectIndicator: ICDisconnectIndicator", "SimplePopupController: @Prefabs/Scenes/SimplePopupController", "TutorialPopupLoader: @Prefabs/Scenes/TutorialPopupLoader", "PubNubManagerManager: PubNubManagerManager, PersistentObject", "WPFacebookManager: WPFacebookManager", "LeagueManager: LeagueManager, PersistentObject", "OffersManager: OffersManager, PersistentObject", "ItemManager: @Prefabs/Scenes/ItemManager" } },
            { "LoadingScreen", new[] { "LoadingScreenController: LoadingScreenController", "ICWaitIndicator: ICWaitIndicator", "ICDisconnectIndicator: ICDisconnectIndicator", "SharedSpritesHolder: @Prefabs/Shared/SharedSpritesHolder" } },
            { "FrontEndScene", new[] { "MainMenuController: @Prefabs/Scenes/FrontEndScene/MainMenuController", "BottomMenuController: @Prefabs/Scenes/FrontEndScene/BottomMenuController", "FrontEndWrestlerController: @Prefabs/Scenes/FrontEndScene/FrontEndWrestlerController", "TutorialPopupLoader: @Prefabs/Scenes/TutorialPopupLoader", "TopMenuController: @Prefabs/Scenes/FrontEndScene/TopMenuController", "TopMenuTitleBarController: @Prefabs/Scenes/FrontEndScene/TopMenuTitleBarController", "MapCylinderController: @Prefabs/Scenes/FrontEndScene/MapCylinderController", "FrontEndUICamera: @Prefabs/Scenes/FrontEndScene/FrontEndUICamera", "AllianceManager: AllianceManager", "BoostController: BoostController", "ICWaitIndicator: ICWaitIndicator", "ICDisconnectIndicator: ICDisconnectIndicator", "ScreenFadeController: ScreenFadeController", "GlobalBGScreenFadeController: GlobalBGScreenFadeController", "WrestlerScreenFadeController: WrestlerScreenFadeController", "EventSystem: UnityEngine.EventSystems.EventSystem", "SharedSpritesHolder: @Prefabs/Shared/SharedSpritesHolder", "WPFacebookManager: WPFacebookManager", "ToastController: @Prefabs/Scenes/FrontEndScene/ToastController", "GachaSequenceController: @Prefabs/Scenes/FrontEndScene/GachaSequenceController" } },
            { "BattleScene", new[] { "WPGame: @Battle/Scene/WPGame", "AllianceManager: AllianceManager", "PZGame: PZGame, AudioSource", "PZGameBoard: @Battle/Scene/PZGameBoard", "PZGameCamera: Camera, PZGameCamera", "UI_Battle_HUD: @Battle/Scene/UI_Battle_HUD", "Battle_WrestlerFight: @Battle/Scene/Battle_WrestlerFight", "Battle_FightCamera: @Battle/Scene/Battle_FightCamera", "VFXManager: @Battle/Scene/VFXManager", "BattlePauseController: @Battle/Scene/BattlePauseController", "PostMatchPanelLoader: @Battle/Scene/PostMatchPanelLoader", "BattleMessagesController: BattleMessagesController", "ParticleCanvasController: ParticleCanvasController", "AbilityHelp: AbilityHelp", "SharedSpritesHolder: @Prefabs/Shared/SharedSpritesHolder", "BattleHudAbilityEffectsController: @Battle/Scene/BattleHudAbilityEffectsController", "StatusDisplayController: StatusDisplayController", "BattleInputNotification: Canvas, BattleInputNotification", "EventSystem: UnityEngine.EventSystems.EventSystem", "ICWaitIndicator: ICWaitIndicator", "ICDisconnectIndicator: ICDisconnectIndicator", "ScreenFadeController: ScreenFadeController", "BoostController: BoostController", "TutorialPopupLoader: @Prefabs/Scenes/TutorialPopupLoader" } },
        };

        public const string FirstScene = "StartUpScene";

        /// <summary>
        /// Unlike a Unity player, which runs until it quits, this host stops after a set number of
        /// frames (300 by default) or seconds. A bare integer argument sets the frame count; any
        /// other unknown argument prints the usage and returns 2.
        /// </summary>
        public static int Main(string[] args)
        {
            int frames = 300;
            float seconds = -1f;
            bool paced = true;
            for (int i = 0; i < args.Length; i++)
            {
                string a = args[i];
                if (a == "--seconds" && i + 1 < args.Length)
                {
                    seconds = float.Parse(args[++i], CultureInfo.InvariantCulture);
                }
                else if (a == "--frames" && i + 1 < args.Length)
                {
                    frames = int.Parse(args[++i], CultureInfo.InvariantCulture);
                }
                else if (a == "--fast")
                {
                    paced = false;
                }
                else if (int.TryParse(a, NumberStyles.Integer, CultureInfo.InvariantCulture, out int n))
                {
                    frames = n;
                }
                else
                {
                    Console.Error.WriteLine("usage: UnityPlayer [frames | --frames N | --seconds N] [--fast]");
                    return 2;
                }
            }

            string root = FindRepoRoot();
            Configure(root, Environment.GetEnvironmentVariable("RUN_DIR") ?? Path.Combine(root, "run"));
            Player.RealTimePacing = paced;

            Console.WriteLine("[player] repo " + root + ", loading " + FirstScene + (seconds > 0f ? ", " + seconds + " s" : ", " + frames + " frames"));
            SceneManager.sceneLoaded += (scene, mode) => Console.WriteLine("[player] scene " + scene.name + " loaded (" + mode + ")");
            SceneManager.LoadScene(FirstScene);
            if (seconds > 0f)
            {
                Player.RunSeconds(seconds);
            }
            else
            {
                Player.RunFrames(frames);
            }
            bool quitByGame = Application.QuitRequested;
            PauseApplication();
            // as a player that exits: OnApplicationQuit, then PlayerPrefs are written
            Application.Quit();
            Console.WriteLine("[player] stopped after frame " + Time.frameCount + " (" + Time.time.ToString("F1", CultureInfo.InvariantCulture) + " s), active scene " + SceneManager.GetActiveScene().name + (quitByGame ? ", quit by the game" : string.Empty));
            return 0;
        }

        /// <summary>As a phone does when the player leaves the game: the scene's objects hear that it pauses.</summary>
        public static void PauseApplication()
        {
            // A device player pauses only when the app loses focus. This host instead sends
            // OnApplicationPause(true) to the found objects once before every exit, and objects
            // without that method are passed silently.
            foreach (GameObject go in UnityEngine.Object.FindObjectsOfType<GameObject>())
            {
                go.SendMessage("OnApplicationPause", true, SendMessageOptions.DontRequireReceiver);
            }
        }

        /// <summary>Points the stand-in at the checkout (data, Resources) and a run folder (PlayerPrefs, persistent data), and registers the scenes.</summary>
        public static void Configure(string root, string run)
        {
            // Unity fixes these paths by platform. Here dataPath is the checkout's src folder,
            // Resources load from src/Resources, and PlayerPrefs are kept in a JSON file in the
            // run folder.
            Directory.CreateDirectory(run);
            Application.dataPath = Path.Combine(root, "src");
            Application.streamingAssetsPath = Path.Combine(root, "src", "StreamingAssets");
            Application.persistentDataPath = Path.Combine(run, "persistent");
            Application.temporaryCachePath = Path.Combine(run, "cache");
            Resources.RootPath = Path.Combine(root, "src", "Resources");
            PlayerPrefs.FilePath = Path.Combine(run, "PlayerPrefs.json");

            Assembly.Load(new AssemblyName("Assembly-CSharp"));
            foreach (KeyValuePair<string, string[]> scene in SceneRoots)
            {
                string[] objects = scene.Value;
                // Scenes are not loaded from scene files as in Unity. Each name maps to a builder
                // that recreates the roots from SceneRoots, so a scene holds only those objects.
                Player.Scenes[scene.Key] = () => BuildScene(objects);
            }
        }

        /// <summary>Creates the root objects of a scene from its "ObjectName: Component, ..." lines.</summary>
        private static void BuildScene(string[] objects)
        {
            foreach (string line in objects)
            {
                int colon = line.IndexOf(':');
                string name = (colon < 0 ? line : line.Substring(0, colon)).Trim();
                string rest = colon < 0 ? string.Empty : line.Substring(colon + 1).Trim();
                if (rest.StartsWith("@", StringComparison.Ordinal))
                {
                    // The copy is named after the line, without Unity's "(Clone)" suffix. A
                    // missing prefab or component type only logs a warning and is skipped.
                    GameObject prefab = Resources.Load<GameObject>(rest.Substring(1));
                    if (prefab == null)
                    {
                        Debug.LogWarning("[player] scene object " + name + ": no prefab " + rest.Substring(1));
                        continue;
                    }
                    UnityEngine.Object.Instantiate(prefab).name = name;
                    continue;
                }
                GameObject go = new GameObject(name);
                if (colon < 0)
                {
                    continue;
                }
                foreach (string part in line.Substring(colon + 1).Split(','))
                {
                    string typeName = part.Trim();
                    if (typeName.Length > 0 && go.AddComponent(typeName) == null)
                    {
                        Debug.LogWarning("[player] scene object " + name + ": no component type " + typeName);
                    }
                }
            }
        }

        /// <summary>The checkout: env REPO_ROOT, else the first folder upwards holding src/Assembly-CSharp.csproj.</summary>
        private static string FindRepoRoot()
        {
            string env = Environment.GetEnvironmentVariable("REPO_ROOT");
            if (!string.IsNullOrEmpty(env))
            {
                return Path.GetFullPath(env);
            }
            foreach (string start in new[] { Directory.GetCurrentDirectory(), AppContext.BaseDirectory })
            {
                for (DirectoryInfo d = new DirectoryInfo(start); d != null; d = d.Parent)
                {
                    if (File.Exists(Path.Combine(d.FullName, "src", "Assembly-CSharp.csproj")))
                    {
                        return d.FullName;
                    }
                }
            }
            return Directory.GetCurrentDirectory();
        }
    }
}
