/*
 * Plans a javelin throw for an awake piece, using the ability's ChargeUpSelector to choose between
 * a two-turn charge-up flow and an immediate throw. Both flows first check that the ability is
 * usable. Each refreshes a shared static heat map seeded with hot spots on the attack target and
 * every player piece, then requires the piece's own footprint to lie between the ability's min and
 * max range on that map. The charge-up flow keeps per-instance state: on an eligible turn it
 * enables the ChargeUp effect state, records the round and ends the turn, and in the very next
 * round it throws and clears that state. A throw queues a use-ability event, then an end-turn
 * event, and scores 4.
 */
using System.Collections.Generic;
using Boardgame.Board;
using Boardgame.Board.HeatMaps;
using Boardgame.BoardEntities.Abilities;
using Boardgame.Data;
using Boardgame.GameplayEffects;
using Boardgame.SerializableEvents;

namespace Boardgame.BoardEntities.AI
{
    public class JavelinBehaviour : Behaviour
    {
        /// <summary>
        /// Round in which the current charge-up started, or -1 when none is pending; the throw only
        /// fires in the round exactly one after it.
        /// </summary>
        private int chargeRound = -1;
        /// <summary>
        /// Set when a charge turn is taken; cleared when the ability is unusable, after the stored
        /// throw resolves, or whenever a plan neither starts nor fires a charge.
        /// </summary>
        private bool isCharging = false;

        private static HeatMapFactory factory;
        /// <summary>
        /// Static, so it is shared by every instance. The 1x1 start size forces CreateHeatMap on
        /// the first plan, and later plans reuse the map while the board size stays the same.
        /// </summary>
        private static HeatMap targetHeatMap = new HeatMap(1, 1);

        public override void PlanNextAction(BoardQuery boardQuery, PieceAndTurnController pieceAndTurnController, BoardModel boardModel)
        {
            if (!boardQuery.pieceMemory.isAwake)
                return;
            // The selector is read from the ability object on every plan, so the mode can switch
            // between turns while isCharging and chargeRound persist.
            if (AbilityFactory.GetAbility(DataKeys.AbilityKey.EnemyJavelin).gameObject.GetComponent<ChargeUpSelector>().shouldUseChargeUp())
            {
                JavelinWithChargeup(boardQuery, pieceAndTurnController, boardModel);
            }
            else
            {
                JavelinWithoutChargeup(boardQuery, pieceAndTurnController, boardModel);
            }
        }

        private void JavelinWithChargeup(BoardQuery boardQuery, PieceAndTurnController pieceAndTurnController, BoardModel boardModel)
        {
            AttackTarget target = boardQuery.FindAttackTarget();
            Piece piece = boardQuery.piece;
            
            DataKeys.AbilityKey abilityKey = DataKeys.AbilityKey.EnemyJavelin;
            int curRound = pieceAndTurnController.CurrentRound;

            //Need ability and not waiting for cooldown.
            if (!CanUseAbility(piece, abilityKey))
            {
                isCharging = false;
                return;
            }

            Ability ability = AbilityFactory.GetAbility(abilityKey);
            int maxRange = ability.maxRange;
            int minRange = ability.minRange;

            TileSet tileSet = boardModel.tileSet;
            if (tileSet.SizeX != targetHeatMap.SizeX
                || tileSet.SizeY != targetHeatMap.SizeY)
            {
                targetHeatMap = boardModel.CreateHeatMap();
            }

            factory = new HeatMapFactory(pieceAndTurnController, boardModel);
            factory.AttachTo(targetHeatMap, HeatMapFactory.PieceLookupType.AllPieces);

            // This returns before isCharging or chargeRound change, so a pending charge stays
            // recorded; it can still fire only if a later plan falls in the round right after
            // chargeRound.
            if (!target.Valid)
            {
                //Cannot see any players.
                return;
            }

            factory.AddHotSpot(target.piece.gridPos);
            List<Piece> players = pieceAndTurnController.GetPlayerPieces();
            for (int i = 0; i < players.Count; i++)
            {
                factory.AddHotSpot(players[i].gridPos);
            }

            //Considering we can cast range from current position.
            factory.UpdateMoveMap(tileSet, maxRange, piece.Team, false, false);
            // Being out of range also returns without touching the charge state.
            if (!IsInRange(targetHeatMap, boardQuery.piece.gridPos, minRange, maxRange))
            {
                return;
            }

            TileRect oldPos = piece.gridPos;
            // A new charge starts only when none is active, the piece can see the target from its
            // tile, and some player can see the piece's tile.
            if (!isCharging &&
                boardModel.CanSeeTile(piece, oldPos.min, target.piece.gridPos) &&
                pieceAndTurnController.CanAnyPlayerSeeTile(oldPos.min))
            {
                // Use the chargeup
                boardQuery.piece.EnableEffectState(DataKeys.EffectStateType.ChargeUp);
                isCharging = true;
                chargeRound = curRound;
                // The charge turn scores 13, higher than the 4 given to an actual throw.
                CurrentScore = 13f;
                // Only an end-turn event is queued here; the charge itself is carried by the
                // ChargeUp effect state and chargeRound.
                SerializableEvent setChargeState = SerializableEvent.CreateEndTurn(piece.networkID);
                events.Add(setChargeState);
                return;
            }

            //When enemy starts its next turn, use the charged javelin.
            if (chargeRound != -1 && curRound - chargeRound == 1)
            {
                //Fire the stored javelin with charge-up active.
                if (boardModel.CanSeeTile(piece, oldPos.min, target.piece.gridPos) &&
                    pieceAndTurnController.CanAnyPlayerSeeTile(oldPos.min))
                {
                    SerializableEventUseAbility use_ability = SerializableEvent.CreateUseAbility(piece.networkID, abilityKey, target.piece.gridPos.min, oldPos.min);
                    events.Add(use_ability);
                    SerializableEvent end_turn = SerializableEvent.CreateEndTurn(piece.networkID);
                    events.Add(end_turn);

                    Logger.LogAbility("Using ability: ", abilityKey);

                    CurrentScore = 4f;
                }

                // The state is cleared even when sight checks block the throw, so a blocked throw
                // needs a fresh charge.
                isCharging = false;
                chargeRound = -1;

                return;
            }
            else
            {
                // Error couldn't use the stored javelin. Start new
                chargeRound = -1;
            }

            // Reached only when this plan neither started nor fired a charge, which lets the next
            // eligible plan start a new one.
            isCharging = false;
        }

        /// <summary>
        /// Runs the same checks as the charge-up flow but throws from the current tile as soon as
        /// both sight conditions hold, with no round bookkeeping; it still resets isCharging when
        /// the ability is unusable.
        /// </summary>
        private void JavelinWithoutChargeup(BoardQuery boardQuery, PieceAndTurnController pieceAndTurnController, BoardModel boardModel)
        {
            AttackTarget target = boardQuery.FindAttackTarget();
            Piece piece = boardQuery.piece;
            
            DataKeys.AbilityKey abilityKey = DataKeys.AbilityKey.EnemyJavelin;

            //Need ability and not waiting for cooldown.
            if (!CanUseAbility(piece, abilityKey))
            {
                isCharging = false;
                return;
            }

            Ability ability = AbilityFactory.GetAbility(abilityKey);
            int maxRange = ability.maxRange;
            int minRange = ability.minRange;

            TileSet tileSet = boardModel.tileSet;
            if (tileSet.SizeX != targetHeatMap.SizeX
                || tileSet.SizeY != targetHeatMap.SizeY)
            {
                targetHeatMap = boardModel.CreateHeatMap();
            }

            factory = new HeatMapFactory(pieceAndTurnController, boardModel);
            factory.AttachTo(targetHeatMap, HeatMapFactory.PieceLookupType.AllPieces);

            if (!target.Valid)
            {
                //Cannot see any players.
                return;
            }

            factory.AddHotSpot(target.piece.gridPos);
            List<Piece> players = pieceAndTurnController.GetPlayerPieces();
            for (int i = 0; i < players.Count; i++)
            {
                factory.AddHotSpot(players[i].gridPos);
            }

            //Considering we can cast range from current position.
            factory.UpdateMoveMap(tileSet, maxRange, piece.Team, false, false);
            if (!IsInRange(targetHeatMap, boardQuery.piece.gridPos, minRange, maxRange))
            {
                return;
            }

            TileRect oldPos = piece.gridPos;
            // If we didnt exit by now, ability is available for use.
            if (boardModel.CanSeeTile(piece, oldPos.min, target.piece.gridPos) && 
                pieceAndTurnController.CanAnyPlayerSeeTile(oldPos.min))
            {
                SerializableEventUseAbility use_ability = SerializableEvent.CreateUseAbility(piece.networkID, abilityKey, target.piece.gridPos.min, oldPos.min);
                events.Add(use_ability);
                SerializableEvent end_turn = SerializableEvent.CreateEndTurn(piece.networkID);
                events.Add(end_turn);
                
                Logger.LogAbility("Using ability: ", abilityKey);
                
                CurrentScore = 4f;
            }
        }

        /// <summary>
        /// Takes the lowest heat value under the footprint of pos and accepts it when min &lt;=
        /// value &lt;= max, with both ends inclusive; for example, with 2..5, values 2 and 5 pass
        /// while 1 and 6 fail.
        /// </summary>
        private bool IsInRange(HeatMap map, TileRect pos, int min, int max)
        {
            int minDist = map.GetMinHeatValue(pos);
            if (minDist < min)
                return false;
            if (minDist > max)
                return false;
            return true;
        }
    }
}
