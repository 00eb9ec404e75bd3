/*
 * Decides whether an ability use needs a dice roll. MagicMissile and Grapple depend on the piece
 * standing on the target tile, and every other ability rolls.
 */
using Boardgame;
using Boardgame.BoardEntities;
using Boardgame.BoardEntities.Abilities;
using Boardgame.SerializableEvents;

namespace Boardgame
{
public static class DiceRollController
{
    public static bool ShouldRollDice(SerializableEventUseAbility useAbility, GameContext gameContext)
    {
        switch (useAbility.abilityKey)
        {
            case DataKeys.AbilityKey.MagicMissile:
                return ShouldRollDiceMagicMissile(useAbility, gameContext);
            case DataKeys.AbilityKey.Grapple:
                return ShouldRollDiceGrapple(useAbility, gameContext);
            default:
                return true;
        }
    }

    /// <summary>
    /// Rolls only if a piece is on the target tile and either the ability has a valid effect on it
    /// for the user's team or it is a Portal.
    /// </summary>
    private static bool ShouldRollDiceMagicMissile(SerializableEventUseAbility useAbility, GameContext gameContext)
    {
        var user = gameContext.pieceAndTurnController.GetPiece(useAbility.pieceId);
        var magicMissileTargetPiece =
            gameContext.pieceAndTurnController.FindPieceWithPosition(useAbility.targetTile);
        return magicMissileTargetPiece != null
               && (AbilityFactory.GetAbility(useAbility.abilityKey)
                       .IsValidEffect(magicMissileTargetPiece, user.Team)
                   || magicMissileTargetPiece.HasPieceType(DataKeys.PieceType.Portal));
    }

    /// <summary>
    /// Piece types that never cause a roll when grappled.
    /// </summary>
    static DataKeys.PieceType[] GrappleNoRoll = new[]
    { DataKeys.PieceType.ExplodingLamp, DataKeys.PieceType.Pickup };

    /// <summary>
    /// Needs a target piece on another team than the user's that is neither an exploding lamp nor a
    /// pickup.
    /// </summary>
    private static bool ShouldRollDiceGrapple(SerializableEventUseAbility useAbility, GameContext gameContext)
    {
        var user = gameContext.pieceAndTurnController.GetPiece(useAbility.pieceId);
        var grappleTargetPiece =
            gameContext.pieceAndTurnController.FindPieceWithPosition(useAbility.targetTile);
        return grappleTargetPiece != null &&
               user.Team != grappleTargetPiece.Team &&
               !grappleTargetPiece.HasAnyOf(GrappleNoRoll);
    }
}
}
