/*
 * Plans a melee attack in a random direction for a piece that players can see. PlanNextAction
 * picks a usable ability with the MeleeAttack attribute. GetRandomVisibleAndReachableAttackTarget
 * then picks a free neighbour at random, stretches that step to the ability's max range and walks
 * the line to find a valid, visible tile. On success one CreateUseAbility event is queued with
 * score 3; any failure plans nothing. The piece and its position are stored in fields so the
 * helpers can share them.
 */
using System.Collections.Generic;
using Boardgame.Data;
using Boardgame.SerializableEvents;
using DataKeys;
using Boardgame.BoardEntities.Abilities;

namespace Boardgame.BoardEntities.AI
{
    public class AttackRandomTileBehaviour : Behaviour
    {

    private const string LOG_CAT = "AttackRandomTileBehaviour";
    private const Ability.AbilityAttribute validAbilityAttribute = Ability.AbilityAttribute.MeleeAttack;

    private Ability     selectedAbility;
    private Piece   piece;

    private IntPoint2D  pos                                        = IntPoint2D.Invalid;

    public override void PlanNextAction(Board.BoardQuery boardQuery, PieceAndTurnController pieceAndTurnController, BoardModel boardModel)
    {
      piece = boardQuery.piece;
      pos = piece.gridPos.min;

      if (!boardQuery.IsVisibleInFow())
            {
                Logger.Log("Abort, no players can see me");

                return;
            }

            AbilityKey key = TryGetUsableAbilityWithAttribute(boardQuery.piece, validAbilityAttribute);
            if (key == AbilityKey.Invalid)
            {
                Logger.LogAbilityAttribute("Could not find ability with attribute: ", validAbilityAttribute);
                return;
            }
            selectedAbility = AbilityFactory.GetAbility(key);
            IntPoint2D target = GetRandomVisibleAndReachableAttackTarget(boardQuery, pieceAndTurnController, boardModel);
      // no targets
      if (target == IntPoint2D.Invalid)
      {
        Logger.Log("No targets in range");
        return;
      }
      events.Add(SerializableEvent.CreateUseAbility(
          boardQuery.PieceId,
          selectedAbility.abilityKey,
          target, pos));
      CurrentScore = 3f;
    }

    /// <summary>
    /// Example: at (5,5) with neighbour (6,5) picked, dirVec is (1,0). With maxRange 3 the
    /// projection is (8,5), and Bresenhams gives the tiles along that line. A free neighbour must
    /// be walkable and not interactable, so no free neighbour means no target.
    /// </summary>
    private IntPoint2D    GetRandomVisibleAndReachableAttackTarget(Board.BoardQuery boardQuery, PieceAndTurnController pieceAndTurnController, BoardModel boardModel)
    {
      IntPoint2D[]                neighbourTiles = pos.GetNeighbouringTiles();
      List<IntPoint2D>  availableTargets = new List<IntPoint2D>();
      foreach (IntPoint2D tile in neighbourTiles)
      {
        if (IsWalkableAndNotInteractable(tile, boardModel))
        {
          availableTargets.Add(tile);
        }
      }
      if (availableTargets.Count == 0)
      {
        return IntPoint2D.Invalid;
      }
      IntPoint2D dirVec = rnd.RandomElement(availableTargets) - pos;
      IntPoint2D projectedTile = pos + dirVec * selectedAbility.maxRange;
      IntPoint2D[] pathOfTiles = IntPoint2D.Bresenhams(pos, projectedTile);
      // find projection tile
      int projIdx = -1;
      // Keeps the last index before the first blocked tile, so tiles past a wall or interactable
      // object are cut off. -1 means the first tile of the path is already blocked.
      for (int i = 0; i < pathOfTiles.Length; i++)
      {
        if (!IsWalkableAndNotInteractable(pathOfTiles[i], boardModel))
        {
          break;
        }
        projIdx = i;
      }
      if (projIdx == -1)
      {
        return IntPoint2D.Invalid;
      }
      projectedTile = IntPoint2D.Invalid;
      // Searches from the furthest reachable tile back toward the piece, so the farthest tile that
      // is both targetable and visible wins.
      for (int i = projIdx; i >= 0; i--)
      {
        if (CanUseAbilityOnTile(boardQuery, pathOfTiles[i], pieceAndTurnController) &&
            CanSeeTile(pathOfTiles[i], boardModel))
        {
          projectedTile = pathOfTiles[i];
          break;
        }
      }
      // A result on the piece's own tile is rejected unless the ability may target self.
      if (projectedTile == pos && !selectedAbility.mayTargetSelf)
      {
        projectedTile = IntPoint2D.Invalid;
      }
      Logger.Log(string.Format("Target tile: {0}", projectedTile));
      return projectedTile;
    }

    private bool  IsWalkableAndNotInteractable(IntPoint2D tile, BoardModel boardModel)
    {
      return boardModel.IsWalkable(tile) && !boardModel.IsInteractable(tile);
    }

    /// <summary>
    /// An occupied tile is judged by the ability's rules for the occupant against the caster's
    /// team; an empty tile only by mayTargetEmptyTiles.
    /// </summary>
    private bool  CanUseAbilityOnTile(Board.BoardQuery boardQuery, IntPoint2D tile, PieceAndTurnController pieceAndTurnController)
    {
      Piece p = pieceAndTurnController.FindPieceWithPosition(tile, PieceAndTurnController.SearchPiece.All);
      if (p != null)
      {
        return selectedAbility.IsValidTarget(p, boardQuery.piece.Team);
      }
      return selectedAbility.mayTargetEmptyTiles;
    }

    private bool  CanSeeTile(IntPoint2D tile, BoardModel boardModel)
    {
      return boardModel.CanSeeTile(piece, pos, tile);
    }

    }
}
