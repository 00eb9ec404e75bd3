/*
 * Runs a single ability dice roll from creation to result. CreateDiceForAbility either resolves
 * the ability at once (the ability has no dice type, or autoRoll is set) or takes a dice prefab
 * from the pool, places it above the target tile and subscribes OnTick. OnTick polls the dice each
 * tick until it has resolved. It then shrinks the dice back into the pool, clears the stored state
 * and passes the outcome and ability to SerializableEventQueue.OnDiceResolved. The pending roll is
 * held in diceData and diceInstance, which a new call overwrites and CancelDiceRoll or
 * ClearPendingDice empty.
 */
using Boardgame.BoardEntities.Abilities;
using Boardgame.PrefabRegistries;
using Photon.Pun;
using Prototyping;
using System.IO;
using System.Linq;
using UnityEngine;

namespace Boardgame.SerializableEvents
{
    public class DiceRollingController : IGameStateSerializable
    {
        /// <summary>
        /// Added to the target tile position so the dice appears five units above it.
        /// </summary>
        private readonly Vector3 dicePositionOffset = Vector3.up * 5f;

        /// <summary>
        /// Holds who rolls, which dice is used and which ability waits for the outcome; Clear
        /// resets these to Invalid, None and null, which makes WaitingForDiceRoll false.
        /// </summary>
        private struct DiceData
        {
            public PlayerId playerId;
            public DiceType diceType;
            public SerializableEventUseAbility dicedAbility;

            public void SetData(PlayerId playerId, DiceType diceType, SerializableEventUseAbility dicedAbility)
            {
                this.playerId = playerId;
                this.diceType = diceType;
                this.dicedAbility = dicedAbility;
            }

            public void Clear()
            {
                playerId = PlayerId.Invalid;
                diceType = DiceType.None;
                dicedAbility = null;
            }
        }

        private DiceData diceData;
        private Dice diceInstance;
        public PlayerId CreatedByPlayer => diceData.playerId;

        /// <summary>
        /// Becomes true only when CreateDiceForAbility reaches SetData; it stays false on the
        /// early-return paths, which never store anything.
        /// </summary>
        public bool WaitingForDiceRoll => diceData.dicedAbility != null;

        /// <summary>
        /// Reads through the stored ability, so it throws when no roll is pending; check
        /// WaitingForDiceRoll first.
        /// </summary>
        public DataKeys.AbilityKey UsedAbility => diceData.dicedAbility.abilityKey;

        public void CreateDiceForAbility(PlayerId playerId, SerializableEventUseAbility ability, bool autoRoll, GameContext gameContext)
        {
            // The shared Photon dice view is reset and given to the rolling player as owner and
            // controller before any branch, so this also happens on the early-return paths; only
            // the rolling client itself requests ownership.
            PhotonDiceView photonDiceView = PhotonGrabbedController.Instance.GetPhotonDiceView();
            photonDiceView.Reset();

            if (playerId.Value == PhotonNetwork.LocalPlayer.ActorNumber)
            {
                photonDiceView.view.RequestOwnership();
            }

            photonDiceView.view.OwnerActorNr = playerId.Value;
            photonDiceView.view.ControllerActorNr = playerId.Value;

            // An ability without a dice type is logged and resolved at once as a Hit, so the event
            // queue is still answered.
            DiceType diceType = AbilityFactory.GetAbility(ability.abilityKey).diceType;
            if(diceType == DiceType.None)
            {
                RG.LogError("Exception!!! CreateDiceForAbility with diceType NONE is not allowed!! Ability: " + ability.abilityKey.ToString());
                SerializableEventQueue.GetInstance().OnDiceResolved(Dice.Outcome.Hit, ability);
                return;
            }

            // Auto-roll skips the physical dice: a random outcome for the type goes straight to
            // the queue and no state is stored.
            if (autoRoll)
            {
                var outcome = Dice.GetRandomOutcomeFromDice(diceType);
                SerializableEventQueue.GetInstance().OnDiceResolved(outcome, ability);
                return;
            }
            
            // With onboarding and exactly one player piece, the dice becomes the onboarding D12;
            // this runs after the auto-roll branch, so auto-rolls keep the ability's own type.
            if (gameContext.levelManager.IsOnboarding && gameContext.pieceAndTurnController.GetNumberOfPlayerPieces() == 1) 
            {
                diceType = DiceType.D12Onboarding;
            }

            GameObject go = DiceRegistry.Instance.GetPrefab(diceType);
            // Returned to the pool later by ShrinkAndDestroy through
            // AssembleDice.ReturnToObjectPool.
            PooledGameObject pooledGameObject = GameObjectPool.Instance.AquireGameObject(go, null);
           
            Vector3 position = gameContext.boardModel.GetLocalPosForTile(ability.targetTile);
            pooledGameObject.gameObject.transform.position = position + dicePositionOffset;
            AssembleDice assembleDice = pooledGameObject.gameObject.GetComponent<AssembleDice>();
            
            // The ownership flag comes from IsOwnedLocally, so on the master client it is also
            // true for active AI players.
            assembleDice.DoAssemble(playerId, pooledGameObject, diceType, IsOwnedLocally(playerId, gameContext), gameContext);
            diceData.SetData(playerId, diceType, ability);

            diceInstance = assembleDice.GetDiceScript();
            diceInstance.DiceType = diceType;

            // This playtesting switch throws only the local player's dice automatically; the
            // result still arrives through OnTick.
            if (AlmeTo.Config.Bool("Playtesting-EnableAutoRollAllDice", false) && playerId == PlayerHub.MyPlayerID)
            {
                AutoRoll();
            }

            // Subscribed only on the physical-dice path; OnTick unsubscribes itself on the first
            // tick that finds diceInstance null.
            RG.OnTickListener += OnTick;
            gameContext.npcController.DisableNPCInteractionButtons();
            gameContext.cancelMoveController.ShowCancelControls(diceInstance, playerId, playerId.Value == PhotonNetwork.LocalPlayer.ActorNumber);
        }

        /// <summary>
        /// True for the local player, and on the master client also for any player found as the
        /// first tuple item in the room's active AI player list.
        /// </summary>
        private bool IsOwnedLocally(PlayerId playerId, GameContext gameContext)
        {
            if (PhotonNetwork.IsMasterClient)
            {
                var aiController = gameContext.gameStateMachine.RoomSession?.PlayerAIController;                
                if (aiController != null && aiController.ActiveAIPlayers.Any(p => p.Item1 == playerId))
                {
                    return true;
                }
            }

            return playerId.Value == PhotonNetwork.LocalPlayer.ActorNumber;
        }

        /// <summary>
        /// The outcome and ability are read before ClearPendingDice wipes them, and the state is
        /// cleared before OnDiceResolved runs, so the queue sees no pending roll.
        /// </summary>
        private void OnTick()
        {
            if(diceInstance == null)
            {
                RG.OnTickListener -= OnTick;
                return;
            }

            if (diceInstance.HasResolved)
            {
                var outcome = diceInstance.GetOutcome();
                var ability = diceData.dicedAbility;

                ShrinkAndDestroy(true);
                ClearPendingDice();

                SerializableEventQueue eventQueue = SerializableEventQueue.GetInstance();
                eventQueue.OnDiceResolved(outcome, ability);
            }
        }

        /// <summary>
        /// Resets the dice view, then after 3 seconds (or 0.01 when not delayed) scales the dice to
        /// 0.1 over 0.3 seconds and returns it to the pool.
        /// </summary>
        private void ShrinkAndDestroy(bool delayedShrinking)
        {
            PhotonGrabbedController.Instance.GetPhotonDiceView().Reset();

            if (diceInstance == null)
            {
                return;
            }
            var diceGameObject = diceInstance.gameObject;
            var assembleDice = diceGameObject.GetComponent<AssembleDice>();

            MotherbrainAudio.DiceDisappear();
            
            // The tweens hold the dice GameObject in local variables, so they still finish after
            // diceInstance has been cleared.
            LeanTween.delayedCall(diceGameObject, delayedShrinking ? 3 : 0.01f, () =>
            {
                LeanTween.scale(diceGameObject, Vector3.one * 0.1f, .3f).setOnComplete(() =>
                {
                    if(assembleDice.gameObject != null)
                    {
                        assembleDice.ReturnToObjectPool();
                    }
                });
            });
        }

        /// <summary>
        /// Removes the dice and clears the state without calling OnDiceResolved, so the ability
        /// gets no outcome from this path.
        /// </summary>
        public void CancelDiceRoll(bool delayedShrinking)
        {
            ShrinkAndDestroy(delayedShrinking);
            ClearPendingDice();
        }

        public void ClearPendingDice()
        {
            diceData.Clear();
            diceInstance = null;
        }

        #region Debug
        /// <summary>
        /// Both debug helpers do nothing when no dice is pending.
        /// </summary>
        public void AutoRoll()
        {
            diceInstance?.AutoThrow();
        }

        public void DebugResolveDice(Dice.Outcome outcome, bool useFakeThrow = false)
        {
            if (diceInstance != null)
            {
                if (useFakeThrow)
                {
                    diceInstance.ResolveDiceWithFakeThrow(outcome);
                } else
                {
                    diceInstance.ResolveDice(outcome);
                }
            }
        }
        #endregion

        /// <summary>
        /// The dice state is not part of the serialized game state; both methods are empty.
        /// </summary>
        public void SerializeTo(GameStateBinaryWriter writer)
        {
        }

        public void DeserializeFrom(BinaryReader reader)
        {
        }
    }
}
