/*
 * Board layer kinds; None is -1, so PoisonGas is 0.
 */
namespace Boardgame.Board
{
    public enum LayerType
    {
        None = -1,
        PoisonGas,
        AcidSlime
    }
}
