/*
 * Abstract base for a mod: subclasses must supply ModInformation and Load, and may override the
 * empty OnEarlyInit hook.
 */
using Boardgame;
using static Boardgame.Modding.ModdingAPI;
// ReSharper disable MemberCanBeProtected.Global

#pragma warning disable CS1591

public abstract class DemeoMod
{
    public GameContext gameContext;
    public abstract ModInformation ModInformation { get; }
    public abstract void Load();

    public virtual void OnEarlyInit() {}
}
