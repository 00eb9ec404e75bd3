/*
 * Static helpers for room sizes and random numeric room codes.
 */
using Boardgame;
using static Boardgame.LevelSequence;
using Photon.Pun;

public class NetworkRoomUtils
{
    public const int PVP_MAX_PLAYERS = 4;
    public const int PVP_MAX_PLAYERS_PER_TEAM = 2;
    public const int COOP_MAX_PLAYERS = 2;
    public const int ROOM_CODE_LENGTH_DEFAULT = 4;
    public const int ROOM_CODE_LENGTH_SHORT = 3;
    public const int ROOM_CODE_LENGTH_SHORTEST = 2;

    /// <summary>
    /// In PVP, a ranked game outside matchmaking allows 4 / 2 = 2 players and anything else allows
    /// 4. Outside PVP, TwoHeroes allows 2 players and other control types allow 4.
    /// </summary>
    public static byte GetNumberOfAllowedPlayers(GameType gameType, bool isMatchmadeRoom)
    {
        if (GameHub.GetGameMode == GameHub.GameMode.PVP)
        {
            if (gameType == GameType.PVPRanked && !isMatchmadeRoom)
            {
                return PVP_MAX_PLAYERS / 2;
            }
            else
            {
                return PVP_MAX_PLAYERS;
            }
        }
        else
        {
            if (GameHub.ControlType == ControlType.TwoHeroes)
            {
                return COOP_MAX_PLAYERS;
            }
            else
            {
                return PVP_MAX_PLAYERS;
            }
        }
    }

    public static string GetRandomRoomCode()
    {
        string roomCode = "";
        int numberOfActiveRooms = PhotonNetwork.CountOfRooms;

        int roomCodeLength = ROOM_CODE_LENGTH_DEFAULT;
        // Code length grows with the room count Photon reports: 2 rooms give 2 digits, 10 rooms
        // give 3 digits, and 15 or more give 4 digits.
        if (numberOfActiveRooms < 3)
        {
            roomCodeLength = ROOM_CODE_LENGTH_SHORTEST;
        }
        else if (numberOfActiveRooms < 15)
        {
            roomCodeLength = ROOM_CODE_LENGTH_SHORT;
        }

        for (int i = 0; i < roomCodeLength; i++)
        {
            // Range with int arguments excludes the upper bound, so each appended digit is 0 to 9,
            // and leading zeros are kept because the code is a string.
            roomCode += UnityEngine.Random.Range(0, 10);
        }

        return roomCode;
    }
}
