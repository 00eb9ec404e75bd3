/*
 * Lets a type write its game state into a GameStateBinaryWriter.
 */
namespace Boardgame
{
    public interface IGameStateSerializable
    {
        void SerializeTo(GameStateBinaryWriter writer);
    }
}
