// Engine run-time part (the player executable): loads the game's data, opens the first scene of the build list and runs the frame loop until the game quits.
using System;
using System.Diagnostics;
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Player
{
    /// <summary>
    /// usage: Player [-nonvr] [-pvp] [--frames N] [--scene NAME] [--realtime]
    ///   -nonvr       the game's own switch: BootSelector opens the desktop boot scene
    ///   -pvp         boots as the PVP build's start scene does (the boot component's isRunningPVP set)
    ///   --frames N   stops after N frames (a bounded run)
    ///   --scene NAME opens that scene of the build list first instead of scene 0 (e.g. StartupDesktop)
    ///   --lounge     opens the lounge's lobby scene (BowserLobby, MotherbrainBowserAPIIntegration) first
    ///   --realtime   paces frames to the wall clock (the default when standard input is a terminal)
    ///   --brain-tests runs the game's brain tests as its play-mode test runner starts them (BrainTests.Request)
    /// Lines on standard input are typed into the game (see TypedInput); end of input quits as Application.Quit does.
    /// </summary>
    public static class GamePlayer
    {
        public static TypedInput Input { get; private set; }
        static TextScreen s_Screen;

        /// <summary>Sets the engine up as a player does at launch and requests the first scene; frames are run by the caller.</summary>
        public static void Boot(string firstScene = null, TextReader input = null)
        {
            Input?.Stop();
            s_Screen?.Detach();
            EngineLoop.Reset();
            // The game's assembly is built as a development build (DEVELOPMENT_BUILD), so the player is one too.
            UnityEngine.Debug.isDebugBuild = true;
            GameData.Clear();
            GameData.LoadAll();
            Lobby.RegisterPrefabs();
            Registry.RegisterPrefabs();
            Level.RegisterPrefabs();
            Onboarding.RegisterPrefabs();
            VrScenes.RegisterPrefabs();
            Pvp.RegisterPrefabs();
            GameData.Link();
            Scenes.RegisterAll();
            Input = new TypedInput { ConsoleReady = ConsoleReady };
            if (input != null) Input.Listen(input);
            s_Screen = new TextScreen();
            s_Screen.Attach();
            SceneManager.sceneLoaded += (scene, mode) => UnityEngine.Debug.Log($"[Player] scene loaded: {scene.name} ({scene.path})");
            if (firstScene == null) SceneManager.LoadScene(0);
            else SceneManager.LoadScene(firstScene);
        }

        /// <summary>The game's input console has its on-screen GUI (InputConsole.RegisterGUI was called).</summary>
        static bool ConsoleReady()
        {
            var console = Build.Game.GetType("Prototyping.Logging.InputConsole");
            return console != null && console.GetField("gui", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public)?.GetValue(null) != null;
        }

        /// <summary>The class name of the state GameStartup's state machine is in (null before it exists).</summary>
        public static string GameState()
        {
            var type = Build.Game.GetType("Boardgame.GameStartup");
            var startup = type == null ? null : UnityEngine.Object.FindObjectOfType(type);
            return Build.Get(Build.Get(startup, "gameStateMachine"), "currentState")?.GetType().Name;
        }

        /// <summary>Runs frames until the game quits, the condition holds, or maxFrames have run; returns the frames run.</summary>
        public static int RunUntil(Func<bool> done, int maxFrames, bool realtime = false)
        {
            var clock = Stopwatch.StartNew();
            string state = null;
            int frames = 0;
            bool quit = false;
            Action onQuit = () => quit = true;
            Application.quitting += onQuit;
            // One frame at a time; RunUntilQuit raises the quit messages once, on the frame that asked to quit.
            while (!quit && frames < maxFrames && !(done?.Invoke() ?? false))
            {
                frames += EngineLoop.RunUntilQuit(1);
                var now = GameState();
                if (now != state && now != null) UnityEngine.Debug.Log($"[Player] game state: {now}");
                state = now;
                if (realtime)
                {
                    var ahead = frames * EngineLoop.FrameStep - clock.Elapsed.TotalSeconds;
                    if (ahead > 0) System.Threading.Thread.Sleep(TimeSpan.FromSeconds(ahead));
                }
            }
            Application.quitting -= onQuit;
            return frames;
        }

        public static int Main(string[] args)
        {
            int frames = int.MaxValue;
            string scene = null;
            bool realtime = !Console.IsInputRedirected;
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i] == "--frames" && i + 1 < args.Length) frames = int.Parse(args[++i]);
                else if (args[i] == "--scene" && i + 1 < args.Length) scene = args[++i];
                else if (args[i] == "--realtime") realtime = true;
                else if (args[i] == "--lounge") scene = "BowserLobby";
                else if (args[i] == "--brain-tests") BrainTests.Request();
            }
            Boot(scene, Console.In);
            bool quitRequested = false;
            Application.quitting += () => quitRequested = true;
            int ran = RunUntil(null, frames, realtime);
            // A bounded run ends as a quit does: the game's quit messages run and its objects are destroyed.
            if (!quitRequested) { Application.Quit(); EngineLoop.RunUntilQuit(0); }
            UnityEngine.Debug.Log($"[Player] stopped after {ran} frames, exit code {Application.ExitCode}");
            // The player process ends here, whatever threads the game left running.
            Environment.Exit(Application.ExitCode);
            return Application.ExitCode;
        }
    }
}
