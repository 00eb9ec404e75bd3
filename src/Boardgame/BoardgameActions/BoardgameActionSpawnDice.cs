/*
 * Queues dice spawning for an ability use. For Wizard_Dice only, NPC buttons are disabled at once
 * and the caster's game object is first snapped to the world center of the tile it interacts from.
 * The spawn itself sits in a lambda step, so it runs after any snap.
 */
using Boardgame.Data;
using Boardgame.SerializableEvents;
using UnityEngine;
using Boardgame.Sequence;
using Boardgame.BoardEntities;

namespace Boardgame.BoardgameActions {
    public class BoardgameActionSpawnDice : BoardgameAction {
        public BoardgameActionSpawnDice(GameContext gameContext, PlayerId ownedByPlayerId, SerializableEventUseAbility abilityEvent, bool autoRoll, int randomSeed) {
            if (abilityEvent.abilityKey == DataKeys.AbilityKey.Wizard_Dice) {
                GameObject pieceGO = gameContext.pieceAndTurnController.GetPiece(abilityEvent.pieceId).GameObject;
                gameContext.npcController.DisableNPCInteractionButtons();
                AddSequence(SnapToWorldSequenceNode.Create(pieceGO, new Data.TileRect(abilityEvent.coordToInteractFrom).GetWorldCenter(gameContext.boardModel)));
            }

            AddSequence(new LambdaSequenceNode(() => SerializableEventQueue.GetInstance().SpawnDice(ownedByPlayerId, abilityEvent, autoRoll)));
        }
    }
}
