// A tiny example mod: the game's mod loader finds it in the mods folder, runs its early init at start-up and its Load
// once the game's controllers are built.
using Boardgame.Modding;
using UnityEngine;

public class ExampleMod : DemeoMod
{
    public override ModdingAPI.ModInformation ModInformation { get; } = new ModdingAPI.ModInformation
    {
        name = "Example mod",
        version = "1.0",
        author = "Example author",
        description = "Logs when the game starts it and counts the achievements it finds.",
        isNetworkCompatible = true,
    };

    public override void OnEarlyInit()
    {
        Debug.Log("[ExampleMod] early init");
    }

    public override void Load()
    {
        Debug.Log($"[ExampleMod] loaded: the game knows {gameContext.achievementController.GetAllAchievements().Count} achievements");
    }
}
