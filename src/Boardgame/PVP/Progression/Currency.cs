namespace Boardgame.PVP.Progression
{
    /// <summary>
    /// Data that represents the amount of in-game currency.
    /// </summary>
    public record Currency(int Amount);
}
