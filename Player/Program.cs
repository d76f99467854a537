// The start: does what Unity's native player does and no more. It runs the game's [RuntimeInitializeOnLoadMethod]
// methods, loads the first scene (whose objects Scenes.cs makes, since scenes themselves are not written), ticks the
// engine stand-in's player loop until the game quits or the frame budget (first argument, default 900) runs out, and
// prints the game's log and the scene reached.
using System;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;

static class Program
{
    static int Main(string[] args)
    {
        int maxFrames = args.Length > 0 ? int.Parse(args[0]) : 900;
        Assembly game = typeof(MiniSplashSceneController).Assembly;
        Application.logMessageReceived += (text, stackTrace, type) =>
        {
            if (type == LogType.Exception && !Debug.Quiet) System.Console.WriteLine(stackTrace);
        };
        SceneManager.SceneBuilder = Scenes.Build;
        EngineLoop.RunInitializeOnLoadMethods(game, RuntimeInitializeLoadType.BeforeSceneLoad);
        SceneManager.LoadScene(Scenes.First);
        EngineLoop.Tick();
        EngineLoop.RunInitializeOnLoadMethods(game, RuntimeInitializeLoadType.AfterSceneLoad);
        int frames = 1;
        for (; frames < maxFrames && !EngineLoop.QuitRequested; frames++) EngineLoop.Tick();
        System.Console.WriteLine("Player: stopped after " + frames + " frames (" + Time.time.ToString("F1") + " s of game time)"
            + (EngineLoop.QuitRequested ? ", the game quit" : "") + "; scene reached: " + SceneManager.GetActiveScene().name);
        return 0;
    }
}
