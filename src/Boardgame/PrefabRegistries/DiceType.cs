/*
 * Lists the die kinds, including a coin, with None as the default 0.
 */
namespace Boardgame.PrefabRegistries
{
    public enum DiceType
    {
        None,
        D12_Anticipation,
        D12_Quick,
        Coin,
        D12Onboarding,
        Dice4Sided,
        D6,
    }
}
