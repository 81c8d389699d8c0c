/*
 * Sets the app version, registers scenes, loads the scene named by the first argument or else
 * "Initializer", and runs the frame loop.
 */
using UnityEngine;

public static class Program
{
    public const string Version = "1.0.0";

    public static void Main(string[] args)
    {
        Application.version = Version;
        Scenes.Register();
        EnginePlayer.LoadScene(args.Length > 0 ? args[0] : "Initializer");
        EnginePlayer.Run();
    }
}
