/*
 * Registers the Startup and Main scene builders, then returns Player.Run's result starting from
 * Startup.
 */
using UnityEngine;

public static class Program
{
    public static int Main(string[] args)
    {
        Player.RegisterScene("Startup", Scenes.BuildStartup);
        Player.RegisterScene("Main", Scenes.BuildMain);
        return Player.Run("Startup", args);
    }
}
