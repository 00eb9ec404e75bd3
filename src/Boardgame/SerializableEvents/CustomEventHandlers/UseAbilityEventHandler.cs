/*
 * Prepares an ability use before its response and announces it afterwards. Before the response it
 * finds the acting piece, consumes a pickup under a player, and spends the player's ability. For
 * AI creatures it also rolls a miss from a seeded random source and, on a miss, moves the target
 * to a failed tile. After the response it sends an on-ability-used event built from the possibly
 * redirected target.
 */
using Boardgame.BoardgameActions;
using Boardgame.BoardEntities;
using Boardgame.BoardEntities.Abilities;
using Boardgame.Data;
using Boardgame.SerializableEvents;
using Data.GameData;
using Prototyping;
using Utils;

namespace Boardgame.SerializableEvents.CustomEventHandlers
{
    public class UseAbilityEventHandler : CustomEventHandler
    {
        private IEnemyHitChanceProvider enemyHitChanceProvider;
        private PieceAndTurnController pieceAndTurnController;
        private BoardModel boardModel;
        public UseAbilityEventHandler(IEnemyHitChanceProvider enemyHitChanceProvider, PieceAndTurnController pieceAndTurnController, BoardModel boardModel)
        {
            this.enemyHitChanceProvider = enemyHitChanceProvider;
            this.pieceAndTurnController = pieceAndTurnController;
            this.boardModel = boardModel;
        }
        
        public override void BeforeResponse(SerializableEventQueue eventQueue, SerializableEvent serializableEvent)
        {
            SerializableEventUseAbility useAbility = (SerializableEventUseAbility)serializableEvent;
            Piece piece = null;
            // A missing piece only logs a warning; the pickup, the ability use and the miss roll
            // are all skipped.
            if (!pieceAndTurnController.TryGetPiece(useAbility.pieceId, out piece, PieceAndTurnController.SearchPiece.All))
            {
                RG.LogWarn("Piece " + useAbility.pieceId + " not found");
                return;
            }
            
            IntPoint2D coordToInteractFrom = useAbility.coordToInteractFrom;

            // consume pickup when interacting or attacking in melee
            if (piece.IsPlayer() && pieceAndTurnController.HasPickupAtPosition(coordToInteractFrom) && useAbility.DiceResult != Dice.Outcome.None)
            {
                // A pickup is consumed only when a dice result is already set, that is, when it is
                // not None.
                eventQueue.SendResponseEvent(SerializableEvent.CreatePickup(serializableEvent.pieceId, coordToInteractFrom, true));
            }
                
            if (piece.IsPlayer() && !piece.TryConsumeAbility(useAbility.abilityKey))
            {
                // A failed consume with the None key is expected and is not logged.
                if (useAbility.abilityKey != DataKeys.AbilityKey.None)
                {
                    RG.LogWarn("Piece " + piece.networkID + " failed to consume ability " + useAbility.abilityKey);    
                }
            }

            // Only for AI
            if (piece.IsCreature() && !piece.IsPlayer())
            {
                //Here we compensate for the new fake information provided to enemies- so they don't miss as often based on their actual knowledge  
                var newHitChance = -1f; //invalid first checkpoint
                // The callback scans hit-chance entries and records the one matching this piece
                // and ability. Without a match, newHitChance stays -1.
                this.enemyHitChanceProvider.FindEnemyHitChance(MotherbrainGlobalVars.CurrentConfig, (dto) =>
                {
                    if (dto.GetHitChance(piece.boardPieceId, useAbility.abilityKey)) //Specific request was found
                    {
                        newHitChance = dto.HitChance;
                        return false;
                    }
                    return false;
                });

                // Example: a hit chance of 0.75 gives a miss chance of 0.25, while no match passes
                // -1 on.
                float missChance = (newHitChance >= 0f) ? 1f - newHitChance : -1f; // invalid second checkpoint
                // Seeding from the event's RandomSeed makes the roll and rnd.Value repeat for the
                // same seed.
                IRnd rnd = Rnd.Factory(useAbility.RandomSeed);
                bool isMiss = rnd.PassRandomChance(RndCat.EnemyMiss, missChance);
                // Brain tests keep a miss that is already set on the event, even if the roll
                // passes.
                if (MotherbrainGlobalVars.isRunningBrainTests && useAbility.DiceResult == Dice.Outcome.Miss)
                {
                    isMiss = true;
                }
                if (isMiss)
                {
                    // The DiceResult setter stores the value only on the master client.
                    useAbility.DiceResult = Dice.Outcome.Miss;
                    IntPoint2D failedTile = BoardEntities.BoardPieceBehaviourHelper.CriticalFailController.GetFailedTile(useAbility.pieceId, useAbility.targetTile, useAbility.coordToInteractFrom, useAbility.abilityKey, rnd.Value, pieceAndTurnController, boardModel);
                    RG.Log("CritFail", $"Crit fail for Enemy! Target tile was {useAbility.targetTile}, but has now changed to {failedTile}");

                    // The redirected tile replaces the target, so AfterResponse announces the new
                    // tile.
                    useAbility.targetTile = failedTile;
                }
            }
        }

        public override void AfterResponse( SerializableEventQueue eventQueue, SerializableEvent serializableEvent)
        {
            var serializableEventUseAbility = (SerializableEventUseAbility)serializableEvent;
            eventQueue.SendResponseEvent(new SerializableEventOnAbilityUsed(serializableEventUseAbility.pieceId, 
                    serializableEventUseAbility.abilityKey, serializableEventUseAbility.coordToInteractFrom, 
                    serializableEventUseAbility.targetTile));
        }
    }
}
