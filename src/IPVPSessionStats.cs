/*
 * Tracks PVP wins per team for a session, with a reset and with binary save and load through
 * BinaryWriter and BinaryReader.
 */
using System.IO;
using Boardgame.BoardEntities;

public interface IPVPSessionStats
{
    void Reset();
    void AddTeamWin(Team team);
    int GetTeamWins(Team team);
    void SerializeTo(BinaryWriter writer);
    void DeserializeFrom(BinaryReader reader);
}
