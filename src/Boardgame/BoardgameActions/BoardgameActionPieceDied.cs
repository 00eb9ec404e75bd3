/*
 * Turns a list of dead piece ids into a timed chain of death sequences, then removes those pieces
 * from the board. The constructor does all the bookkeeping up front. It records the kills and
 * moves key and end-chest state. It sorts the pieces into ordinary dead, intermediate bosses
 * (killedBosses) and the one final boss whose key opens the end chest. Ordinary dead each get a
 * PieceDiedSequence, followed by a shared wait, then the boss and final-boss sequences.
 * OnAllDeathSequencesPlayed comes last: it destroys every piece in killedPieces, a list it shares
 * with this action, and may end the turn.
 */
using static Boardgame.LevelSequence;
using System;
using System.Collections.Generic;
using Boardgame.BoardEntities;
using Boardgame.BoardEntities.Abilities;
using Boardgame.BoardEntities.AI;
using static Boardgame.BoardEntities.Stats;
using Boardgame.EndGameSequences;
using Boardgame.GameplayEffects.Sequences;
using Boardgame.PrefabRegistries;
using Boardgame.Sequence;
using UnityEngine;

namespace Boardgame.BoardgameActions
{
    public class BoardgameActionPieceDied : BoardgameAction
    {
        private readonly GameContext gameContext;
        /// <summary>
        /// Pieces that get a death presentation and are destroyed at the end. The same list object
        /// is handed to OnAllDeathSequencesPlayed.
        /// </summary>
        private List<Piece> killedPieces;
        /// <summary>
        /// End-game key objects are moved under this transform so they are detached from the dying
        /// boss's model.
        /// </summary>
        private Transform newEndKeyParent;
        /// <summary>
        /// Created on the first dead piece that holds the end-chest key and is not the last holder.
        /// It stays null when there is no such piece.
        /// </summary>
        private List<KilledBossData> killedBosses;
        /// <summary>
        /// Chooses the boss-killed presentation in AddBossKilledSequences.
        /// </summary>
        private GameType currentGameType;

        // In theory, can only store one final boss that is killed in an action, since
        // one player can only be in one game. But if something like boss rush wants to
        // kill two bosses at once, the final boss may be different!
        private readonly Piece finalBossKilled;

        /// <summary>
        /// givePowder and triggerDeathAbilities are forwarded to each ordinary PieceDiedSequence.
        /// randomSeed is offset per piece. skipKilledByVO suppresses the hero kill voice line in
        /// the final step.
        /// </summary>
        public BoardgameActionPieceDied(GameContext gameContext, int[] deadPieces, bool givePowder, bool triggerDeathAbilities, bool skipKilledByVO, int randomSeed)
        {
            this.gameContext = gameContext;
            newEndKeyParent = PrefabRegistry.Instance.DefaultSpawnHolder;
            currentGameType = gameContext.levelManager.GetCurrentGameType();
            killedPieces = new List<Piece>();
            finalBossKilled = null;
            // Captured now so the final step can tell whether the piece whose turn it was died.
            int currentId = gameContext.pieceAndTurnController.CurrentPieceId;
            Piece keyPiece = null;
            bool retrivedKeyForEndChest = false;

            // Counts the pieces currently holding the end-chest key. A dead holder is the final
            // boss only when its death brings this count down to zero.
            int numEndGameChests = 0;
            //Find out how many chests are on the map
            foreach (Piece piece in gameContext.pieceAndTurnController.Pieces(PieceAndTurnController.SearchPiece.All, false))
            {
                if (piece.HasEffectState(DataKeys.EffectStateType.KeyEndChest))
                {
                    numEndGameChests++;
                }
            }

            for (int i = 0; i < deadPieces.Length; i++)
            {
                int pieceId = deadPieces[i];
                bool isKeyBoss = false;
                Piece piece = gameContext.pieceAndTurnController.GetPiece(pieceId, PieceAndTurnController.SearchPiece.All);
                // A downable piece whose down timer is already zero is reported as defeated.
                if (piece.IsDownable() && piece.GetDownTimer() == 0)
                {
                    MotherTracker.TrackUnitDefeated(piece, DataKeys.BoardPieceId.None, null, default(Damage?));
                }
                gameContext.pieceAndTurnController.TryGetPlayerIdFromPieceId(pieceId, out PlayerId playerId);
                Piece deadPiece = gameContext.pieceAndTurnController.GetPiece(pieceId, PieceAndTurnController.SearchPiece.All);
                gameContext.pieceAndTurnController.AddPieceToListOfKilled(deadPiece, playerId);
                // A real wizard boss (not a doppelganger) becomes an end-chest holder on death
                // even if it had no key. The count grows so the check below treats it as one.
                if (deadPiece.boardPieceId == DataKeys.BoardPieceId.WizardBoss && !deadPiece.HasEffectState(DataKeys.EffectStateType.WizardDoppelganger) && !deadPiece.HasEffectState(DataKeys.EffectStateType.KeyEndChest))
                {
                    deadPiece.EnableEffectState(DataKeys.EffectStateType.KeyEndChest);
                    numEndGameChests++;
                }
                Piece summoningWarlock = null;
                // When a warlock's minion dies, its summoner loses MinionSummoned. The
                // null-conditional makes a minion without AI count as unassociated.
                if (deadPiece.boardPieceId == DataKeys.BoardPieceId.WarlockMinion && (deadPiece.pieceAI?.memory.TryGetAssociatedPiece(gameContext.pieceAndTurnController, out summoningWarlock) ?? false))
                {
                    summoningWarlock.DisableEffectState(DataKeys.EffectStateType.MinionSummoned);
                }
                // An ordinary key is taken off the dead piece and remembered. If several dead
                // pieces carry one, only the last in the list is kept.
                if (deadPiece.HasEffectState(DataKeys.EffectStateType.Key))
                {
                    keyPiece = deadPiece;
                    deadPiece.DisableEffectState(DataKeys.EffectStateType.Key);
                }
                if (deadPiece.HasEffectState(DataKeys.EffectStateType.KeyEndChest))
                {
                    if (killedBosses == null)
                    {
                        killedBosses = new List<KilledBossData>();
                    }
                    // Pre-decrement example: with two holders on the board, the first to die gives
                    // 1 and goes to killedBosses, and the second gives 0 and becomes the final
                    // boss.
                    if (--numEndGameChests > 0)
                    {
                        // Intermediate boss: its key object is saved only if one is found under
                        // the model.
                        EndGameKeyObject endGameKeyObject = ReparentEndKey(deadPiece);
                        if (endGameKeyObject != null)
                        {
                            killedBosses.Add(new KilledBossData(deadPiece.boardPieceId, endGameKeyObject));
                        }
                    }
                    else
                    {
                        // Final boss: isKeyBoss keeps it out of killedPieces so it gets its own
                        // sequences in AddFinalBossKilledSequences. The retrieved flag blocks the
                        // ordinary key hand-off and the killed-by voice line.
                        keyPiece = deadPiece;
                        isKeyBoss = true;
                        finalBossKilled = deadPiece;
                        retrivedKeyForEndChest = true;
                        EndGameKeyObject endGameKeyObject = ReparentEndKey(deadPiece);
                        // Published on the static EndGameKeyObject.instance, even when no key
                        // object was found.
                        EndGameKeyObject.instance = endGameKeyObject;
                        // HideBossKeyAfterFinalBossKilled reads finalBossKilled, so it must run
                        // after the assignment above. It is true only for the wizard boss.
                        if (HideBossKeyAfterFinalBossKilled() && endGameKeyObject != null)
                        {
                            endGameKeyObject.gameObject.SetActive(false);
                        }
                        gameContext.serializableEventQueue.SendEventRequest(new SerializableEvents.SerializableEventPlayEndSequence(deadPiece.boardPieceId));
                    }
                    // Cleared after handling, so the piece no longer carries the end-chest state.
                    deadPiece.DisableEffectState(DataKeys.EffectStateType.KeyEndChest);
                }
                if (!isKeyBoss)
                {
                    killedPieces.Add(deadPiece);
                }
            }
            //If a piece carrying a key died, the key is handed to a player piece
            if(keyPiece != null && !retrivedKeyForEndChest)
            {
                // GiveKeyToPlayerPiece chooses the receiver now, but the key is enabled only when
                // its node plays.
                AddSequence(GiveKeyToPlayerPiece());
            }

            // If an end-level event is already queued, no per-piece death animations are added.
            // The pieces still leave the turn queue and are destroyed in the final step.
            bool endLevelEventWasQueued = gameContext.serializableEventQueue.HasEventType(SerializableEvents.SerializableEvent.Type.EndLevel);
            float waitForOverkillTime = 0f;

            if (!endLevelEventWasQueued)
            {
                var retrievedKeyFromBoss = retrivedKeyForEndChest;

                // iMax is fixed before the loop, so warlock minions appended below are destroyed
                // at the end but never get a second sequence from this loop.
                for (int i = 0, iMax = killedPieces.Count; i < iMax; i++)
                {
                    Piece pieceData = killedPieces[i];
                    // Each death starts 0.03s after the previous node. Using randomSeed + i gives
                    // each piece its own seed.
                    float seconds = 0.03f;
                    // Example: overkill durations of 0.5s and 0.2s make the wait after all deaths
                    // 1.5 + 0.5 = 2.0s.
                    waitForOverkillTime = Mathf.Max(waitForOverkillTime, pieceData.OverkillDuration);
                    AddSequence(new WaitSequenceNode(seconds));
                    AddSequence(new PieceDiedSequence(pieceData, gameContext, givePowder, triggerDeathAbilities, randomSeed + i, retrievedKeyFromBoss));
                    
                    //Check if the piece that died was a warlock, then see if we can find its minion too, to also make that die
                    if (pieceData.characterClass == DataKeys.CharacterClass.Warlock)
                    {
                        // The full deadPieces array is passed, so a minion already listed in this
                        // action is not killed a second time.
                        var minionPiece = FindAndKillWarlockMinion(gameContext, pieceData, deadPieces, randomSeed);
                        if (minionPiece != null)
                        {
                            killedPieces.Add(minionPiece);
                        }
                        
                    }
                }   
            }
            
            
            // Covers ordinary dead and found minions. The final boss is not in the list yet.
            foreach(Piece piece in killedPieces)
            {
                gameContext.pieceAndTurnController.RemovePieceFromTurnQueue(piece.networkID);
            }

            // Wait for the longest overkill duration plus an additional delay of 1.5s.
            AddSequence(new WaitSequenceNode(1.5f + waitForOverkillTime));
            // Boss presentations follow the shared wait, intermediate bosses before the final one.
            // The final boss's death sequence is queued before OnAllDeathSequencesPlayed, which
            // destroys it.
            AddBossKilledSequences(gameContext.pieceAndTurnController);
            AddFinalBossKilledSequences(givePowder, randomSeed);
            // The killed-by voice line is skipped when the final boss's key was retrieved or the
            // caller asked for it.
            AddSequence(new OnAllDeathSequencesPlayed(killedPieces, currentId, gameContext, retrivedKeyForEndChest || skipKilledByVO));    
        }

        //When a warlock has died, we should look for a minion of this warlock to also kill!
        private Piece FindAndKillWarlockMinion(GameContext context, Piece warlockPiece, int[] deadPieceIds, int randomSeed)
        {
            // Returns the first minion whose AI memory links it to warlockPiece and which is not
            // in deadPieceIds. Its death sequence gives no powder and skips death abilities,
            // seeded by randomSeed plus its network id.
            foreach (var piece in context.pieceAndTurnController.Pieces(PieceAndTurnController.SearchPiece.All))
            {
                Piece associatedPiece = null;
                if (piece.boardPieceId == DataKeys.BoardPieceId.WarlockMinion
                    && piece.pieceAI?.memory?.TryGetAssociatedPiece(context.pieceAndTurnController, out associatedPiece) == true
                    && warlockPiece.networkID == associatedPiece.networkID
                    && Array.IndexOf(deadPieceIds, piece.networkID) == -1)
                {
                    //We found the association between a living minion that isn't on the list of pieces to die, but its associated with the  piece thats just died!
                    AddSequence(new PieceDiedSequence(piece, gameContext, false, false, randomSeed + piece.networkID, true));
                    return piece;
                }
            }

            // The warlock has no such minion.
            return null;
        }

        /// <summary>
        /// Picks the key receiver when called and returns a node that enables Key on it. Returns
        /// null when no player piece has health above zero.
        /// </summary>
        private ISequenceNode GiveKeyToPlayerPiece()
        {
            int currentId = gameContext.pieceAndTurnController.CurrentPieceId;
            Piece bestPiece = null;
            List<Piece> playerPieces = gameContext.pieceAndTurnController.GetPlayerPieces();

            //The living piece whose turn it is gets the key, otherwise the first living player piece
            for (int i = 0; i < playerPieces.Count; i++)
            {
                // Example: with A dead, B alive and C alive and current, C gets the key. If no
                // living piece is current, B, the first living one, is kept.
                if (playerPieces[i].GetHealth() > 0)
                {
                    if (playerPieces[i].networkID == currentId)
                    {
                        bestPiece = playerPieces[i];
                        break;
                    }
                    if (bestPiece == null)
                    {
                        bestPiece = playerPieces[i];
                    }
                }
            }
            if(bestPiece == null)
            {
                return null;
            }
            return new LambdaSequenceNode(delegate
            {
                bestPiece.EnableEffectState(DataKeys.EffectStateType.Key);
            });

        }

        /// <summary>
        /// Looks for an EndGameKeyObject under the piece's height marker and moves it under
        /// newEndKeyParent. Returns null if there is none.
        /// </summary>
        private EndGameKeyObject ReparentEndKey(Piece piecewithEndKey)
        {
            EndGameKeyObject endGameKeyObject = piecewithEndKey.GetPieceInternalAssets().characterHeightMarker.gameObject.GetComponentInChildren<EndGameKeyObject>();
            if (endGameKeyObject != null)
            {
                endGameKeyObject.Reparent(newEndKeyParent);
                return endGameKeyObject;
            }
            return null;
        }

        /// <summary>
        /// Adds one presentation per intermediate boss. In the forest it is a
        /// ForestBossKilledSequence aimed at the first end-level chest piece found. Elsewhere it is
        /// a node that hides the key object.
        /// </summary>
        private void AddBossKilledSequences(PieceAndTurnController pieceAndTurnController)
        {
            if (killedBosses == null || killedBosses.Count == 0)
            {
                return;
            }
            Piece chest = pieceAndTurnController.FindFirstPiece(p => p.HasPieceType(DataKeys.PieceType.EndLevelChest), PieceAndTurnController.SearchPiece.All);
            for (int i = 0; i < killedBosses.Count; i++)
            {
                KilledBossData killedBoss = killedBosses[i];
                switch (currentGameType)
                {
                    case GameType.Forest:
                        AddSequence(new ForestBossKilledSequence(killedBoss, chest));
                        break;
                    default:
                        AddSequence(new LambdaSequenceNode(delegate
                        {
                            killedBoss.keyObject.Hide();
                        }));
                        break;
                }
            }
        }
        /// <summary>
        /// The wizard boss gets a fake-death sequence first and the town boss an end-game sequence;
        /// other bosses get only the death. The death skips death abilities, and the piece is then
        /// added to killedPieces so it is destroyed with the rest.
        /// </summary>
        private void AddFinalBossKilledSequences(bool givePowder, int randomSeed)
        {
            if (finalBossKilled == null)
            {
                return;
            }
            if (finalBossKilled.boardPieceId == DataKeys.BoardPieceId.WizardBoss)
            {
                AddSequence(new DesertBossFakeDeathSequence(finalBossKilled, BoardPieceRegistry.Instance, GameObjectPool.Instance));
            }
            else if (finalBossKilled.boardPieceId == DataKeys.BoardPieceId.BossTown)
            {
                AddSequence(new TownEndGameSequence(finalBossKilled, gameContext.boardModel, PrefabRegistry.Instance.DefaultSpawnHolder, randomSeed));
            }
            AddSequence(new PieceDiedSequence(finalBossKilled, gameContext, givePowder, false, randomSeed, true));
            killedPieces.Add(finalBossKilled);
        }

        private bool HideBossKeyAfterFinalBossKilled()
        {
            if (finalBossKilled == null)
            {
                return false;
            }
            if (finalBossKilled.boardPieceId == DataKeys.BoardPieceId.WizardBoss)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Plays one piece's death. Visual and side effects fire as soon as the sequence starts,
        /// while the queued waits and abilities play in order.
        /// </summary>
        public class PieceDiedSequence : SequentialSequence
        {
            public const float PIECE_DIE_ANIM_DURATION = 1.3f;

            private Piece piece;

            private readonly GameContext gameContext;

            private readonly bool givePowder;

            private readonly bool triggerDeathAbilities;

            private GameObject pieceGO;

            private int randomSeed;

            private bool skipOnDeathAbilities;

            private PieceAndTurnController pieceAndTurnController;

            public PieceDiedSequence(Piece piece, GameContext gameContext, bool givePowder, bool triggerDeathAbilities, int randomSeed, bool skipOnDeathAbilities = false)
            {
                this.piece = piece;
                this.gameContext = gameContext;
                this.triggerDeathAbilities = triggerDeathAbilities;
                this.pieceAndTurnController = gameContext.pieceAndTurnController;
                this.givePowder = givePowder;
                this.pieceGO = piece.GameObject;
                this.randomSeed = randomSeed;
                this.skipOnDeathAbilities = skipOnDeathAbilities;
                // The label reads the GameObject name, so piece.GameObject must be set when this
                // is constructed.
                base.SetDebugLabel("PieceDied: " + this.pieceGO.name);
            }

            protected override void PopulateOnStart()
            {
                // Only this wait is queued. The audio, VFX and tweens below are called directly
                // when PopulateOnStart runs.
                this.AddSequence(new WaitSequenceNode(this.piece.OverkillDuration));
                MotherbrainAudio.OnPieceDiedStart(this.piece, this.randomSeed);
                // A custom death VFX plays at the piece's local transform and hides the model at
                // once with zero scale. Otherwise the model shrinks to zero over 1.3s with
                // ease-in-back.
                if (this.piece.GetPieceConfig().CustomDeathVfx != DataKeys.VFXId.None)
                {
                    Transform transform = this.pieceGO.transform;
                    this.piece.GetPieceConfig().CustomDeathVfx.Play(transform.localPosition, transform.localRotation, transform.localScale, null);
                    this.pieceGO.transform.localScale = Vector3.zero;
                }
                else
                {
                    LeanTween.scale(this.pieceGO, Vector3.zero, PIECE_DIE_ANIM_DURATION).setEase(LeanTweenType.easeInBack);
                }
                // Card powder is given only outside PVP and onboarding. The piece's uncharmed base
                // team must be Two, givePowder must be set, and its power index must reach the
                // configured minimum.
                if (GameHub.GetGameMode != GameHub.GameMode.PVP && this.piece.UncharmedBaseTeam == Team.Two && this.givePowder && !GameHub.IsOnboarding && this.piece.GetPieceConfig().PowerIndex >= global::Data.GameData.AIDirectorConfig.CardEnergy_PowerRankRequiredToGiveEnergy)
                {
                    this.pieceAndTurnController.CardPowder.OnEnemyKilled(this.pieceAndTurnController.GetNumberOfPlayerPieces(), this.piece);
                }
                // In PVP a dead hero plays a line that depends on who owns it, then spawns a
                // tombstone through the SpawnTombstone ability at its footprint's min tile.
                if (GameHub.GetGameMode == GameHub.GameMode.PVP && this.piece.IsPlayer())
                {
                    if (this.pieceAndTurnController.PieceBelongsToMe(this.piece.networkID))
                    {
                        MotherbrainAudio.PVPPlayYourHeroHasDied(this.randomSeed);
                    }
                    else
                    {
                        MotherbrainAudio.PVPPlayAHeroHasDied(this.randomSeed);
                    }
                    Boardgame.BoardEntities.Abilities.Ability ability = AbilityFactory.GetAbility(DataKeys.AbilityKey.SpawnTombstone);
                    this.AddSequence(ability.CreateAbilitySequence(this.gameContext, this.piece, new AbilityBounce[0], this.piece.gridPos.min, this.randomSeed, Dice.Outcome.None));
                }
                // A dying grappling totem frees every piece linked in its AI memory.
                if (this.piece.boardPieceId == DataKeys.BoardPieceId.GrapplingTotem)
                {
                    List<Piece> grappledPieces = new List<Piece>();
                    this.piece.pieceAI.memory.GetExistingAssociatedPieces(this.pieceAndTurnController, grappledPieces);
                    foreach (Piece piece in grappledPieces)
                    {
                        piece.DisableEffectState(DataKeys.EffectStateType.GrappledByTotem);
                    }
                }
                // Visuals, powder, tombstone and totem release have already happened when this
                // returns.
                if (this.skipOnDeathAbilities)
                {
                    return;
                }
                DataKeys.AbilityKey[] useWhenKilled = this.piece.GetPieceConfig().UseWhenKilled;
                // Each ability is wrapped in a lambda, so the ability and the Overkilled check are
                // read when that node plays, after the waits. Its sequence is then appended to
                // this sequence.
                if (this.triggerDeathAbilities && useWhenKilled.Length != 0)
                {
                    this.AddSequence(new WaitSequenceNode(0.1f));
                    for (int i = 0; i < useWhenKilled.Length; i++)
                    {
                        DataKeys.AbilityKey abilityKey = useWhenKilled[i];
                        this.AddSequence(new LambdaSequenceNode(delegate
                        {
                            Boardgame.BoardEntities.Abilities.Ability deathAbility = AbilityFactory.GetAbility(abilityKey);
                            // Abilities flagged doesNotActivateOnDeathIfOverkilled fire only while
                            // Overkilled is zero or less.
                            if (!deathAbility.doesNotActivateOnDeathIfOverkilled || this.piece.GetStat(Boardgame.BoardEntities.Stats.Type.Overkilled, 0) <= 0)
                            {
                                this.AddSequence(deathAbility.CreateAbilitySequence(this.gameContext, this.piece, new AbilityBounce[0], this.piece.gridPos.min, this.randomSeed, Dice.Outcome.None));
                            }
                        }));
                    }
                }
            }
        }

        /// <summary>
        /// Final step: destroys every killed piece, plays the current hero's kill voice line, ends
        /// the turn if the current piece died and refreshes fog of war.
        /// </summary>
        public class OnAllDeathSequencesPlayed : SequentialSequence
        {
            private List<Piece> allKilledPieces;

            /// <summary>
            /// Network id of the piece whose turn it was when the action was built.
            /// </summary>
            private int wasCurrentPiece;

            private GameContext gameContext;

            private readonly bool skipKilledByVO;

            public OnAllDeathSequencesPlayed(List<Piece> allPiecesThatDied, int wasCurrentPiece, GameContext gameContext, bool skipKilledByVO)
            {
                this.allKilledPieces = allPiecesThatDied;
                this.wasCurrentPiece = wasCurrentPiece;
                this.gameContext = gameContext;
                this.skipKilledByVO = skipKilledByVO;
            }

            protected override void PopulateOnStart()
            {
                bool currentPieceDied = false;
                bool updatesFogOfWar = false;
                // Seed example: round 3 with killed ids 12 and 20 gives 3 + (84 + 0) + (140 + 10)
                // = 237.
                int voRandomSeed = this.gameContext.pieceAndTurnController.CurrentRound;
                PieceAndTurnController pieceAndTurnController = this.gameContext.pieceAndTurnController;
                for (int i = 0; i < this.allKilledPieces.Count; i++)
                {
                    voRandomSeed += this.allKilledPieces[i].networkID * 7 + i * 10;
                    currentPieceDied |= (this.allKilledPieces[i].networkID == this.wasCurrentPiece);
                    updatesFogOfWar |= this.allKilledPieces[i].HasPieceType(DataKeys.PieceType.UpdateFogOfWar);
                    MotherbrainAudio.OnPieceDiedEnd(this.allKilledPieces[i]);
                    pieceAndTurnController.DestroyPiece(this.allKilledPieces[i]);
                }
                Piece piece;
                // The voice line goes to the piece whose turn it was, if it can still be found
                // after the destroys above.
                if (!this.skipKilledByVO && this.gameContext.pieceAndTurnController.TryGetPiece(this.wasCurrentPiece, out piece, PieceAndTurnController.SearchPiece.All))
                {
                    MotherbrainAudio.HeroVOOnEnemyKill(piece, voRandomSeed);
                }
                if (currentPieceDied)
                {
                    // A turn is ended only when the dead piece was the current one.
                    pieceAndTurnController.TryEndTurn(this.wasCurrentPiece);
                }
                if (updatesFogOfWar)
                {
                    this.gameContext.boardModel.UpdateFogOfWar(false);
                }
            }
        }
    }
}
