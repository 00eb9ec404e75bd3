/*
 * Builds the name, colour and portrait type that the HUD shows for a portrait. GetForPiece takes
 * them from a board piece and its player slot, and GetForPlayer takes them from explicit player
 * data. Both pick the colour through GetColor, which depends on the game mode.
 */
using Boardgame.BoardEntities;
using Boardgame.BoardPiece;
using UnityEngine;

namespace Boardgame.NonVR
{
    public class PortraitSetting
    {
        public string name;
        public Color color;
        public CosmeticsArtConfig.PortraitType portrait;

        public static PortraitSetting GetForPiece(Piece piece, PieceAndTurnController pieceAndTurnController, CosmeticsArtConfig cosmeticsArtConfig)
        {
            // A piece with no player slot or piece index falls back to 0 for both. Outside PVP it
            // then gets the colour of slot 0, index 0.
            if (!pieceAndTurnController.TryGetPlayerSlotFromPieceId(piece.networkID, out int playerSlot))
                playerSlot = 0;
            if (!pieceAndTurnController.TryGetPlayerPieceIndexFromPieceId(piece.networkID, out int pieceIndex))
                pieceIndex = 0;

            return new PortraitSetting()
            {
                name = PieceDataUtil.GetPieceName(piece, pieceAndTurnController),
                color = GetColor(piece.Team, playerSlot, pieceIndex),
                portrait = cosmeticsArtConfig.GetPortraitType(piece.boardPieceId, CosmeticsArtConfig.PortraitType.Enemy)
            };
        }

        public static PortraitSetting GetForPlayer(int playerSlot, int playerPieceIndex, string playerName, DataKeys.BoardPieceId boardPieceId, CosmeticsArtConfig cosmeticsArtConfig)
        {
            // In skirmish every slot takes the local player's team. In other modes the team comes
            // from the player who owns the slot.
            var team = PlayerHub.GetPlayerTeam(GameHub.GameModeSkirmish
                           ? PlayerHub.MyPlayerID
                           : PlayerHub.GetPlayerFromSlot(playerSlot));

            return new PortraitSetting()
            {
                name = playerName,
                color = GetColor(team, playerSlot, playerPieceIndex),
                portrait = cosmeticsArtConfig.GetPortraitType(boardPieceId, CosmeticsArtConfig.PortraitType.None)
            };
        }

        /// <summary>
        /// Outside PVP the colour comes from the registry by slot and piece index. In PVP only the
        /// team counts, so slot and index are ignored.
        /// </summary>
        public static Color GetColor(Team team, int playerSlot, int playerPieceIndex = 0)
        {
            if (GameHub.GetGameMode != GameHub.GameMode.PVP)
            {
                return CommonRegistry.Instance.colorConfigs.GetColorForPlayerSlot(playerSlot, playerPieceIndex, false);
            }
            else
            {
                return TeamData.GetColor(team);
            }
        }
    }
}
