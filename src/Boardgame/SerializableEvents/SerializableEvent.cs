/*
 * Defines the common base for game events that are sent between clients as binary messages. It
 * also holds the enum of event kinds, the reader that turns bytes back into the matching subclass,
 * and static factories that build events. Every event carries a header of kind, piece id and
 * random seed; WriteTo and ReadFrom handle that header, and subclasses extend both for their own
 * fields. Deserialize peeks at the kind, constructs an empty subclass and lets that subclass read
 * the whole message, header included. Many factories check piece ids against the shared game
 * context, so SetGameContext must run before they are called.
 */
namespace Boardgame.SerializableEvents
{
	using Boardgame.BoardEntities;
	using Boardgame.BoardEntities.AI;
	using static Boardgame.BoardEntities.Stats;
	using Boardgame.BoardgameActions;
	using Boardgame.Data;
	using Boardgame.Networking;
	using System;
	using System.Collections.Generic;
	using System.IO;
	using System.Text;
	using UnityEngine;
    using global::Utils;

    /// <summary>
    /// Subclasses must supply the two abstract flags and may override the virtual hooks. The only
    /// constructor is protected, so every subclass constructor chains through it and draws a seed,
    /// including the parameterless constructors that Deserialize uses.
    /// </summary>
    public abstract class SerializableEvent
    {
        private static bool gameContextSet = false;
        /// <summary>
        /// Shared by all events. Factories that validate piece ids dereference it, so calling one
        /// of them before SetGameContext throws NullReferenceException. Factories without a piece
        /// check never touch it.
        /// </summary>
        protected static GameContext gameContext;
        /// <summary>
        /// A single builder with initial capacity 500, reused by every ToString call on every
        /// event. Each call clears it first, so two ToString calls must not run at the same time or
        /// their text would mix.
        /// </summary>
        protected static StringBuilder stringBuilder = new StringBuilder(500);
        /// <summary>
        /// Supplies the seed for each new event. It is public and assignable, so replacing it
        /// changes the seeds of all events created afterwards, including the empty ones Deserialize
        /// builds before their seed is overwritten.
        /// </summary>
        public static IRnd GenerateRandomSeed = Rnd.NetworkUnsafeRandom();

        /// <summary>
        /// Set only by the constructor and by ReadFrom. A locally created event holds a drawn value
        /// other than -1; a received event holds whatever the sender wrote.
        /// </summary>
        public int RandomSeed { get; private set; }
        /// <summary>
        /// Defaults to -1 when a subclass passes no id. The validating factories below check given
        /// ids before the event is built.
        /// </summary>
        public int pieceId;
        /// <summary>
        /// WriteTo casts this to char, so its wire value is the enum member's ordinal.
        /// </summary>
        public Type type;

        /// <summary>
        /// Neither this flag nor the one below has a base default, so every concrete subclass must
        /// answer both.
        /// </summary>
        public abstract bool IsAllowedOutOfTurn {
            get;
        }

        public abstract bool OnlyAllowedToBeSentByMasterClient {
            get;
        }

		/// <summary>
		/// Stores the context that every validating factory reads. A later call replaces it for all
		/// factories at once.
		/// </summary>
		public static void SetGameContext(GameContext context)
        {
            gameContext = context;
            gameContextSet = true;
        }

        /// <summary>
        /// Runs for every event, whether built by a factory or by Deserialize, and consumes exactly
        /// one draw from GenerateRandomSeed each time.
        /// </summary>
        protected SerializableEvent(Type type, int pieceId = -1) {
			this.type = type;
			this.pieceId = pieceId;
			this.RandomSeed = GenerateRandomSeed.Next();
            // A draw of -1 is replaced by 1, so a freshly built event never carries -1. ReadFrom
            // bypasses this step and can store -1 if the sender wrote it.
            if (RandomSeed == -1)
                RandomSeed = 1;
        }

        /// <summary>
        /// Writes the header in the fixed order type, pieceId, RandomSeed. Overrides must call this
        /// first and then append their own fields, because Deserialize expects the type as the
        /// first char and the base ReadFrom reads the header in this same order. The id and the
        /// seed take four bytes each; the size of the char depends on the writer's encoding.
        /// </summary>
        public virtual void WriteTo(BinaryWriter binaryWriter) {
            // Example: Move is written as char 0 and StartTurn as char 4. The largest value, 94,
            // belongs to ShowPVPTutorialShop.
            binaryWriter.Write((char)this.type);
            binaryWriter.Write(this.pieceId);
            binaryWriter.Write(this.RandomSeed);
        }

        /// <summary>
        /// Mirrors WriteTo: the field order and types must match exactly, or every later field is
        /// read from the wrong offset. The seed read here replaces the one drawn in the
        /// constructor, so sender and receiver end up holding the same value.
        /// </summary>
        public virtual void ReadFrom(BinaryReader binaryReader) {
            // Consumes the char that Deserialize only peeked at.
            this.type = (Type)binaryReader.ReadChar();
            this.pieceId = binaryReader.ReadInt32();
            this.RandomSeed = binaryReader.ReadInt32();
        }

        /// <summary>
        /// Throws by default, so only subclasses that override this can be turned into a board game
        /// action.
        /// </summary>
        public virtual BoardgameAction CreateBoardgameAction()
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// By default every event is accepted; a subclass can override this to reject itself.
        /// </summary>
        public virtual bool IsValidAction()
        {
            return true;
        }

        /// <summary>
        /// By default an event costs no action point.
        /// </summary>
        public virtual bool CostActionPoint()
        {
            return false;
        }

        /// <summary>
        /// Defaults to true, so an event counts as valid while a dice throw is pending unless a
        /// subclass overrides this.
        /// </summary>
        public virtual bool ValidWhileWaitingForDiceThrow
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Defaults to false, so user actions are not blocked while the event runs.
        /// </summary>
        public virtual bool BlockUserActionsUntilComplete
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Defaults to false; only overriding subclasses count as a starting action.
        /// </summary>
        public virtual bool IsStartingAction
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Public entry point for writing. It calls the virtual WriteTo, so the subclass override,
        /// header included, is what reaches the stream.
        /// </summary>
        public void Serialize(BinaryWriter binaryWriter)
        {
            this.WriteTo(binaryWriter);
        }

        /// <summary>
        /// Reads one event: it peeks at the kind, builds an empty instance of the matching
        /// subclass, and lets that instance's ReadFrom consume the whole message. Example: a stream
        /// starting with char 4 maps to StartTurn and yields a SerializableEventStartTurn with the
        /// sent id and seed. The binary reader's stream must support seeking for the peek to work.
        /// </summary>
        public static SerializableEvent Deserialize(BinaryReader binaryReader)
        {
            // PeekChar leaves the char in the stream because ReadFrom reads it again as the first
            // header field. At the end of the stream, or on a stream that cannot seek, it returns
            // -1, which matches no case below.
            Type type = (Type)binaryReader.PeekChar();
            SerializableEvent serializableEvent;
            // The cases do not follow enum order, and that does not matter. A kind without a case,
            // or a value the enum does not define, reaches the default branch and throws.
            switch (type) {
				case Type.Move:
					serializableEvent = new SerializableEventMove();
					break;
                case Type.Ability:
					serializableEvent = new SerializableEventUseAbility();
					break;
				case Type.Interact:
					serializableEvent = new SerializableEventInteract();
					break;
				case Type.EndTurn:
					serializableEvent = new SerializableEventEndTurn();
					break;
                case Type.StartTurn:
                    serializableEvent = new SerializableEventStartTurn();
                    break;
                case Type.PieceDied:
                    serializableEvent = new SerializableEventPieceDied();
                    break;
                case Type.SyncStat:
                    serializableEvent = new SerializableEventSyncStat();
                    break;
                case Type.SyncCooldown:
                    serializableEvent = new SerializableEventSyncCooldown();
                    break;
                case Type.SyncInventory:
                    serializableEvent = new SerializableEventSyncInventory();
                    break;
                case Type.Pickup:
                    serializableEvent = new SerializableEventPickup();
                    break;
                case Type.EndAction:
                    serializableEvent = new SerializableEventEndAction();
                    break;
                case Type.ConvertCardPowder:
                    serializableEvent = new SerializableEventConvertCardPowder();
                    break;
                case Type.Recovery:
                    serializableEvent = new SerializableEventRecovery();
                    break;
                case Type.SpawnDice:
                    serializableEvent = new SerializableEventSpawnDice();
                    break;
                // Case labels and class names do not always match word for word; DebugResolveDice
                // builds SerializableEventResolveDice, and RearrangeTurnQueue further down builds
                // SerializableEventReorderTurnQueue. When tracing a kind, search by its case
                // label.
                case Type.DebugResolveDice:
                    serializableEvent = new SerializableEventResolveDice();
                    break;
                case Type.StartRound:
                    serializableEvent = new SerializableEventStartRound();
                    break;
                case Type.EndRound:
                    serializableEvent = new SerializableEventEndRound();
                    break;
                case Type.SetStatusEffects:
                    serializableEvent = new SerializeableEventSetStatusEffects();
                    break;
                case Type.OnAbilityUsed:
                    serializableEvent = new SerializableEventOnAbilityUsed();
                    break;
                case Type.CancelAbility:
                    serializableEvent = new SerializableEventCancelUseAbility();
                    break;
                case Type.OnMoved:
                    serializableEvent = new SerializableEventOnMoved();
                    break;
                case Type.SyncTileLayers:
                    serializableEvent = new SerializableEventSyncTileLayers();
                    break;
                case Type.SlimeFusion:
                    serializableEvent = new SerializableEventSlimeFusion();
                    break;
                case Type.AbilityBuildUp:
                    serializableEvent = new SerializableEventAbilityBuildUp();
                    break;
                case Type.SpawnBuildUp:
                    serializableEvent = new SerializableEventSpawnBuildUp();
                    break;
                case Type.SpawnPiece:
                    serializableEvent = new SerializableEventSpawnPiece();
                    break;
                case Type.Panic:
                    serializableEvent = new SerializableEventStartPanicOnPieces();
                    break;
                case Type.EndGame:
                    serializableEvent = new SerializableEventEndGame();
                    break;
                case Type.PlayAgain:
                    serializableEvent = new SerializableEventPlayAgain();
                    break;
                case Type.SetRank:
                    serializableEvent = new SerializableEventSetRank();
                    break;
                case Type.BuyCard:
                    serializableEvent = new SerializableEventBuyCard();
                    break;
                case Type.SetBoardPieceID:
                    serializableEvent = new SerializableEventSetPlayerBoardPiece();
                    break;
                case Type.ReadyToExitShop:
                    serializableEvent = new SerializableEventReadyToExitShop();
                    break;
                case Type.FinishedShopping:
                    serializableEvent = new SerializableEventFinishedShopping();
                    break;
                case Type.PlacingUnits:
                    serializableEvent = new SerializableEventPlacingUnits();
                    break;
                case Type.OnOtherPlayerDisconnect:
                    serializableEvent = new SerializableEventOnOtherPlayerDisconnect();
                    break;
                case Type.OnLocalPlayerDisconnect:
                    serializableEvent = new SerializableEventOnLocalPlayerDisconnect();
                    break;
                case Type.RearrangeTurnQueue:
                    serializableEvent = new SerializableEventReorderTurnQueue();
                    break;
                case Type.SellCard:
                    serializableEvent = new SerializableEventSellCard();
                    break;
                case Type.TrashCard:
                    serializableEvent = new SerializableEventTrashCard();
                    break;
                case Type.OnActionBegin:
                    serializableEvent = new SerializableEventOnActionBegin();
                    break;
                case Type.AddCardToPiece:
                    serializableEvent = new SerializableEventAddCardToPiece();
                    break;
                case Type.UpdateFog:
                    serializableEvent = new SerializableEventUpdateFog();
                    break;
                case Type.UpdateFogAndSpawn:
                    serializableEvent = new SerializableEventUpdateFogAndSpawn();
                    break;
                case Type.GoToNextLevel:
                    serializableEvent = new SerializableEventGoToNextLevel();
                    break;
                case Type.NewPlayerJoin:
                    serializableEvent = new SerializableEventNewPlayerJoin();
                    break;
                case Type.MasterClientSwitched:
                    serializableEvent = new SerializableEventMasterClientSwitched();
                    break;
                case Type.EndLevel:
                    serializableEvent = new SerializableEventEndLevel();
                    break;
                case Type.StartNewGame:
                    serializableEvent = new SerializableEventStartNewGame();
                    break;
                case Type.SetPlayerCosmetics:
                    serializableEvent = new SerializableEventSetPlayerCosmetics();
                    break;
                case Type.KickPlayer:
                    serializableEvent = new SerializableEventKickPlayer();
                    break;
                case Type.PlayEndGameSequence:
                    serializableEvent = new SerializableEventPlayEndSequence();
                    break;
                case Type.SelectHero:
                    serializableEvent = new SerializableEventSelectHero();
                    break;
                case Type.RecreateReconnectedPlayerPiece:
                    serializableEvent = new SerializableEventRecreateReconnectedPlayerPiece();
                    break;
                case Type.SyncPieceMemory:
                    serializableEvent = new SerializableEventSyncPieceMemory();
                    break;
                case Type.UpdateGameHub:
                    serializableEvent = new SerializableEventUpdateGameHub();
                    break;
                case Type.ContinueGame:
                    serializableEvent = new SerializableEventContinueSavedGame();
                    break;
                case Type.SaveGame:
                    serializableEvent = new SerializableEventSaveGame();
                    break;
                case Type.SetPlayerTeam:
                    serializableEvent = new SerializableEventSetPlayerTeam();
                    break;
                case Type.FinishTeamSelection:
                    serializableEvent = new SerializableEventFinishTeamSelection();
                    break;
                case Type.BuyPVPUnit:
                    serializableEvent = new SerializableEventBuyPVPUnit();
                    break;
                case Type.BossSnakeMove:
                    serializableEvent = new SerializableEventBossSnakeMove();
                    break;
                case Type.PlayerMissTurn:
                    serializableEvent = new SerializableEventPlayerMissTurn();
                    break;
                case Type.StartPVPMatch:
                    serializableEvent = new SerializableEventStartPVPMatch();
                    break;
                case Type.PlacePVPUnit:
                    serializableEvent = new SerializableEventPlacePVPUnit();
                    break;
                case Type.Concede:
                    serializableEvent = new SerializableEventConcede();
                    break;
                case Type.PVPGameOver:
                    serializableEvent = new SerializableEventPVPGameOver();
                    break;
                case Type.Burrow:
                    serializableEvent = new SerializableEventBurrow();
                    break;
                case Type.Emerge:
                    serializableEvent = new SerializableEventEmerge();
                    break;
                case Type.DespawnPiece:
                    serializableEvent = new SerializableEventDespawnPiece();
                    break;
                case Type.StrengthenNode:
                    serializableEvent = new SerializableEventStrengthenNode();
                    break;
                case Type.WizardBossIndividualAttacks:
                    serializableEvent = new SerializableEventWizardBossIndividualAttacks();
                    break;
                case Type.NPCFinalizeInteraction:
                    serializableEvent = new SerializableEventNPCFinalizeInteraction();
                    break;
                case Type.NPCStartInteraction:
                    serializableEvent = new SerializableEventNPCStartInteraction();
                    break;
                case Type.NPCCancelInteraction:
                    serializableEvent = new SerializableEventNPCCancelInteraction();
                    break;
                case Type.NPCProgressInteraction:
                    serializableEvent = new SerializableEventNPCProgressInteraction();
                    break;
                case Type.LimitArena:
                    serializableEvent = new SerializableEventLimitArena();
                    break;
                case Type.ToggleTeamChat:
                    serializableEvent = new SerializableEventPVPTeamChat();
                    break;
                case Type.PVPCoinFlipStartMatch:
                    serializableEvent = new SerializableEventPVPCoinFlipStartMatch();
                    break;
                case Type.SetVisualStateFlag:
                    serializableEvent = new SerializableEventSetVisualStateFlag();
                    break;
                case Type.SyncGameStats:
                    serializableEvent = new SerializableEventSyncGameStats();
                    break;
                case Type.AddGoldToPiece:
                    serializableEvent = new SerializableEventAddGoldToPiece();
                    break;
                case Type.PlayAmbientEvent:
                    serializableEvent = new SerializeableEventPlayAmbientEvent();
                    break;
                case Type.SnapToTile:
                    serializableEvent = new SerializableEventSnapToTile();
                    break;
                case Type.RemoveEffectState:
                    serializableEvent = new SerializableEventRemoveEffectState();
                    break;
                case Type.UpdateBlockedUsers:
                    serializableEvent = new SerializableEventUpdateBlockedUsers();
                    break;
                case Type.StartTeamSelectMatchmaking:
                    serializableEvent = new SerializableEventStartTeamSelectMatchmaking();
                    break;
                case Type.TeamSelectMatchmakingComplete:
                    serializableEvent = new SerializableEventTeamSelectMatchmakingComplete();
                    break;
                case Type.TeamSelectPlayerReady:
                    serializableEvent = new SerializableEventTeamSelectPlayerReady();
                    break;
                case Type.TeamSelectReadyCheckComplete:
                    serializableEvent = new SerializableEventTeamSelectReadyCheckComplete();
                    break;
                case Type.TeamSelectStartMatch:
                    serializableEvent = new SerializableEventTeamSelectStartMatch();
                    break;
                case Type.TeamSelectStartMapVote:
                    serializableEvent = new SerializableEventTeamSelectStartMapVote();
                    break;
                case Type.MapVotePlayerChoice:
                    serializableEvent = new SerializableEventMapVotePlayerChoice();
                    break;
                case Type.MapVoteResult:
                    serializableEvent = new SerializableEventMapVoteResult();
                    break;
                case Type.ShowPVPTutorialShop:
                    serializableEvent = new SerializableEventShowPVPTutorialShop();
                    break;
                default:
					// The type was only peeked, so nothing has been consumed from the reader when
					// this throws.
					throw new NotImplementedException("Deserialization of " + type + " not implemented");
			}

			// Overwrites type, pieceId and RandomSeed with the sent values, then reads the
			// subclass fields if the subclass overrides ReadFrom.
			serializableEvent.ReadFrom(binaryReader);
			return serializableEvent;
		}

        /// <summary>
        /// Shows only the header; subclass fields appear only if a subclass overrides this.
        /// Example: a Move event for piece 7 with seed 42 gives "SerializableEvent(type: Move,
        /// pieceId: 7 , randomSeed: 42)".
        /// </summary>
        public override string ToString()
        {
            // Clearing the shared builder discards text left by any earlier call. The builder's
            // ToString then copies its content into a new string, so later reuse does not alter
            // the returned value.
            stringBuilder.Clear();

            stringBuilder.Append("SerializableEvent(type: ").Append(this.type);
            stringBuilder.Append(", pieceId: ").Append(this.pieceId);
            stringBuilder.Append(" , randomSeed: ").Append(this.RandomSeed).Append(")");

            return stringBuilder.ToString();
        }

        /// <summary>
        /// Checks the piece id against all pieces and throws ArgumentException if it is unknown;
        /// the target tile itself is not checked here. Most factories below repeat this check, and
        /// all of them need SetGameContext to have run.
        /// </summary>
        public static SerializableEventMove CreateMove(int pieceId, IntPoint2D targetTile, bool forceTeleport = false)
        {
            if (!gameContext.pieceAndTurnController.PieceExist(pieceId, PieceAndTurnController.SearchPiece.All))
            {
                throw new ArgumentException("No piece with pieceId exist");
            }
            return new SerializableEventMove(pieceId, targetTile, forceTeleport);
        }

        /// <summary>
        /// Makes the same piece check as CreateMove, but passes false ahead of forceTeleport, which
        /// selects the four-argument constructor instead of the three-argument one.
        /// </summary>
        public static SerializableEventMove CreateMoveUncomfirmed(int pieceId, IntPoint2D targetTile, bool forceTeleport = false)
        {
            if (!gameContext.pieceAndTurnController.PieceExist(pieceId, PieceAndTurnController.SearchPiece.All))
            {
                throw new ArgumentException("No piece with pieceId exist");
            }
            return new SerializableEventMove(pieceId, targetTile, false, forceTeleport);
        }

        /// <summary>
        /// Overload that takes a flat array of coordinate pairs. Only the piece is checked; the
        /// array's length and contents go to the constructor untested.
        /// </summary>
        public static SerializableEventMove CreateMove(int pieceId, int[] coordPairs)
        {
            if (!gameContext.pieceAndTurnController.PieceExist(pieceId, PieceAndTurnController.SearchPiece.All))
            {
                throw new ArgumentException("No piece with pieceId exist");
            }
            return new SerializableEventMove(pieceId, coordPairs);
        }

        /// <summary>
        /// Makes no piece check, so it works before any game context is set, and it returns the
        /// base type.
        /// </summary>
        public static SerializableEvent CreateOnPieceUpdatedPosition(int pieceId, IntPoint2D to)
        {
            return new SerializableEventOnMoved(pieceId, to);
        }

        /// <summary>
        /// Only the acting piece is checked; the ability key, the target and the origin tile are
        /// passed on as given. The constructor takes targetTile before abilityKey, the reverse of
        /// this method's parameter order.
        /// </summary>
        public static SerializableEventUseAbility CreateUseAbility(int pieceId, DataKeys.AbilityKey abilityKey, IntPoint2D targetTile, IntPoint2D coordToInteractFrom)
        {
            if (!gameContext.pieceAndTurnController.PieceExist(pieceId, PieceAndTurnController.SearchPiece.All))
            {
                throw new ArgumentException("No piece with pieceId exist");
            }
            return new SerializableEventUseAbility(pieceId, targetTile, abilityKey, coordToInteractFrom);
		}

		/// <summary>
		/// Makes no validation, so it needs no game context.
		/// </summary>
		public static SerializableEventCancelUseAbility CreateCancelUseAbility(int pieceId, bool updatePosition, TileRect newPos)
		{
			return new SerializableEventCancelUseAbility(pieceId, updatePosition, newPos);
		}


        /// <summary>
        /// Lacks the Create prefix but follows the same pattern: a piece check, then construction.
        /// </summary>
        public static SerializableEventDespawnPiece DespawnPiece(int pieceId, IntPoint2D targetTile, IntPoint2D coordToInteractFrom)
        {
            if (!gameContext.pieceAndTurnController.PieceExist(pieceId, PieceAndTurnController.SearchPiece.All))
            {
                throw new ArgumentException("No piece with pieceId exist");
            }

            return new SerializableEventDespawnPiece(pieceId, targetTile, coordToInteractFrom);
        }

        /// <summary>
        /// Takes a PlayerId rather than a piece id, so nothing is checked against the piece
        /// controller.
        /// </summary>
        public static SerializableEventSelectHero CreateSelectHero(PlayerId playerId, DataKeys.BoardPieceId hero) {
            return new SerializableEventSelectHero(playerId, hero);
        }

        /// <summary>
        /// Besides the acting piece, requires a piece on targetTile that has the SmallSlime piece
        /// type. A failure of either target check throws a plain Exception rather than
        /// ArgumentException.
        /// </summary>
        public static SerializableEventSlimeFusion CreateSlimeFusion(int pieceId, IntPoint2D targetTile, IntPoint2D coordToInteractFrom, int data = -1)
        {
            if (!gameContext.pieceAndTurnController.PieceExist(pieceId, PieceAndTurnController.SearchPiece.All))
            {
                throw new ArgumentException("No piece with pieceId exist");
            }

            // Only pieces in the turn queue are searched, so a slime outside the turn queue counts
            // as absent and throws.
            Piece piece = gameContext.pieceAndTurnController.FindPieceWithPosition(targetTile, PieceAndTurnController.SearchPiece.TurnQueue);
            if(piece == null)
            {
                throw new Exception("No piece to fuse with at tile " + targetTile);
            }

            if(!piece.HasPieceType(DataKeys.PieceType.SmallSlime))
            {
                // GameObject?.name yields null when the piece has no GameObject, and string
                // concatenation turns null into empty text, so the message still builds.
                throw new Exception("Piece " + piece.GameObject?.name + " at tile " + targetTile + " isn't a small slime");
            }

            return new SerializableEventSlimeFusion(pieceId, targetTile, coordToInteractFrom);
		}

        /// <summary>
        /// Works like CreateSlimeFusion, but tests the target's boardPieceId for SmallCorruption
        /// instead of its piece types.
        /// </summary>
        public static SerializableEventStrengthenNode StrengthenNode(int pieceId, IntPoint2D targetTile, IntPoint2D coordToInteractFrom, int data = -1)
        {
            if (!gameContext.pieceAndTurnController.PieceExist(pieceId, PieceAndTurnController.SearchPiece.All))
            {
                throw new ArgumentException("No piece with pieceId exist");
            }

            Piece piece = gameContext.pieceAndTurnController.FindPieceWithPosition(targetTile,
                PieceAndTurnController.SearchPiece.TurnQueue);
            if (piece == null)
            {
                throw new Exception("No piece to strengthen " + targetTile);
            }

            if (!(piece.boardPieceId == DataKeys.BoardPieceId.SmallCorruption))
            {
                throw new Exception
                    (  "Piece " + piece.GameObject?.name 
                        + " at tile " + targetTile + " isn't a small corruption node"
                    );
            }

            return new SerializableEventStrengthenNode(pieceId, targetTile, coordToInteractFrom);
        }


        /// <summary>
        /// Requires some turn-queue piece on targetTile, of any kind. The startHp of -1 and the
        /// optionalPiece of None are passed through unchanged when callers omit them.
        /// </summary>
        public static SerializableEventBurrow CreateBurrow(int pieceId, IntPoint2D targetTile, IntPoint2D coordToInteractFrom, int startHp = -1, 
            DataKeys.BoardPieceId optionalPiece = DataKeys.BoardPieceId.None)
        {
            if (!gameContext.pieceAndTurnController.PieceExist(pieceId, PieceAndTurnController.SearchPiece.All))
            {
                throw new ArgumentException("No piece with pieceId exist");
            }

            Piece piece = gameContext.pieceAndTurnController.FindPieceWithPosition(targetTile, PieceAndTurnController.SearchPiece.TurnQueue);
            if (piece == null) {
                throw new Exception("No piece found" + targetTile);
            }

            return new SerializableEventBurrow(pieceId, targetTile, coordToInteractFrom, startHp, optionalPiece);
        }

        /// <summary>
        /// Makes the same checks as CreateBurrow, without the optional piece.
        /// </summary>
        public static SerializableEventEmerge CreateEmerge(int pieceId, IntPoint2D targetTile, IntPoint2D coordToInteractFrom, int startHp = -1)
        {
            if (!gameContext.pieceAndTurnController.PieceExist(pieceId, PieceAndTurnController.SearchPiece.All))
            {
                throw new ArgumentException("No piece with pieceId exist");
            }

            Piece piece = gameContext.pieceAndTurnController.FindPieceWithPosition(targetTile, PieceAndTurnController.SearchPiece.TurnQueue);
            if (piece == null)
            {
                throw new Exception("No piece found" + targetTile);
            }

            return new SerializableEventEmerge(pieceId, targetTile, coordToInteractFrom, startHp);
        }

        /// <summary>
        /// Unlike the fusion and burrow factories, it searches NonTurnQueue pieces, and the piece
        /// it finds must return a non-null interactable.
        /// </summary>
        public static SerializableEventInteract CreateInteract(int pieceId, IntPoint2D targetTile, IntPoint2D coordToInteractFrom)
        {
            if (!gameContext.pieceAndTurnController.PieceExist(pieceId, PieceAndTurnController.SearchPiece.All))
            {
                throw new ArgumentException("No piece with pieceId exist");
            }


            Piece piece = gameContext.pieceAndTurnController.FindPieceWithPosition(targetTile, PieceAndTurnController.SearchPiece.NonTurnQueue);
            if (piece == null)
            {
                throw new Exception("No piece to interact with at tile " + targetTile);
            }

            if(piece.GetInteractable() == null)
            {
                throw new Exception("Piece " + piece.GameObject?.name + " at tile " + targetTile + " isn't an interactable");
            }

            return new SerializableEventInteract(pieceId, targetTile, coordToInteractFrom);
        }

        /// <summary>
        /// Only the acting piece is checked; whether anything lies on targetTile is not.
        /// </summary>
        public static SerializableEventPickup CreatePickup(int pieceId, IntPoint2D targetTile, bool hasNoActionPointCost = false)
        {
            if (!gameContext.pieceAndTurnController.PieceExist(pieceId, PieceAndTurnController.SearchPiece.All))
            {
                throw new ArgumentException("No piece with pieceId exist");
            }
            return new SerializableEventPickup(pieceId, targetTile, hasNoActionPointCost);
        }

        /// <summary>
        /// These piece-check factories for ending a turn, ending an action and starting a turn
        /// differ only in the event they build.
        /// </summary>
        public static SerializableEventEndTurn CreateEndTurn(int pieceId)
        {
            if (!gameContext.pieceAndTurnController.PieceExist(pieceId, PieceAndTurnController.SearchPiece.All))
            {
                throw new ArgumentException("No piece with pieceId exist");
            }
            return new SerializableEventEndTurn(pieceId);
        }

        public static SerializableEventEndAction CreateEndAction(int pieceId)
        {
            if (!gameContext.pieceAndTurnController.PieceExist(pieceId, PieceAndTurnController.SearchPiece.All))
            {
                throw new ArgumentException("No piece with pieceId exist");
            }
            return new SerializableEventEndAction(pieceId);
        }

        /// <summary>
        /// newRound is passed on without any range check.
        /// </summary>
        public static SerializableEventStartTurn CreateStartTurn(int pieceId, int newRound)
        {
            if (!gameContext.pieceAndTurnController.PieceExist(pieceId, PieceAndTurnController.SearchPiece.All))
            {
                throw new ArgumentException("No piece with pieceId exist");
            }
            return new SerializableEventStartTurn(pieceId, newRound);
        }

        /// <summary>
        /// Takes the ability event the dice belong to. Nothing is validated, so no game context is
        /// needed.
        /// </summary>
        public static SerializableEventSpawnDice CreateSpawnDice(PlayerId ownedByPlayer, SerializableEventUseAbility ability, bool autoRoll = false)
        {
            return new SerializableEventSpawnDice(ownedByPlayer, ability, autoRoll);
        }

        /// <summary>
        /// Converts the list to an array and reuses the array overload; a null list throws
        /// NullReferenceException before any check.
        /// </summary>
        public static SerializableEventPieceDied CreatePieceDied(List<int> pieceIds, bool givePowder, bool triggerDeathAbilities, bool skipKilledByVO=false)
        {
            return CreatePieceDied(pieceIds.ToArray(), givePowder, triggerDeathAbilities, skipKilledByVO);
        }

        /// <summary>
        /// Checks every id and throws on the first unknown one, so no event is built if any id is
        /// missing. An empty array passes with no checks, and duplicate ids are not rejected.
        /// </summary>
        public static SerializableEventPieceDied CreatePieceDied(int[] pieces, bool givePowder, bool triggerDeathAbilities, bool skipKilledByVO=false)
        {
            for(int i = 0; i < pieces.Length; i++)
            {
                if (!gameContext.pieceAndTurnController.PieceExist(pieces[i], PieceAndTurnController.SearchPiece.All))
                {
                    throw new ArgumentException("No piece with pieceId exist");
                }
            }
            return new SerializableEventPieceDied(pieces, givePowder, triggerDeathAbilities, skipKilledByVO);
        }

        public static SerializableEventConvertCardPowder CreateConvertCardPowder(float unsyncedTotalValue, int cardsPerPlayer)
        {
            return new SerializableEventConvertCardPowder(unsyncedTotalValue, cardsPerPlayer);
        }

        /// <summary>
        /// Stats.Type is written in full because, inside this class, a bare Type resolves to the
        /// nested event enum.
        /// </summary>
        public static SerializableEventSyncStat CreateSyncPiece(int pieceId, Boardgame.BoardEntities.Stats.Type stat, float baseValue, float modifier)
        {
            if (!gameContext.pieceAndTurnController.PieceExist(pieceId, PieceAndTurnController.SearchPiece.All))
            {
                throw new ArgumentException("No piece with pieceId exist");
            }
            return new SerializableEventSyncStat(pieceId, stat, baseValue, modifier);
        }

        /// <summary>
        /// The cooldown value is passed on without a range check; only the piece is validated.
        /// </summary>
        public static SerializableEventSyncCooldown CreateSyncCooldown(int pieceId, DataKeys.AbilityKey abilityToCooldown, int value)
        {
            if (!gameContext.pieceAndTurnController.PieceExist(pieceId, PieceAndTurnController.SearchPiece.All))
            {
                throw new ArgumentException("No piece with pieceId exist");
            }
            return new SerializableEventSyncCooldown(pieceId, abilityToCooldown, value);
        }

        /// <summary>
        /// Only the piece is validated; the inventory reference goes straight to the constructor.
        /// </summary>
        public static SerializableEventSyncInventory CreateSyncInventory(int pieceId, Inventory inventory)
        {
            if (!gameContext.pieceAndTurnController.PieceExist(pieceId, PieceAndTurnController.SearchPiece.All))
            {
                throw new ArgumentException("No piece with pieceId exist");
            }
            return new SerializableEventSyncInventory(pieceId, inventory);
        }

        /// <summary>
        /// Wraps a single state into a status-effects event: an add array of length one, an empty
        /// remove array, and a durations array holding overrideDuration at the matching index.
        /// Example: adding a state with no override sends durations [-1].
        /// </summary>
        public static SerializableEvent CreateAddEffectState(int pieceId, DataKeys.EffectStateType effectState, int overrideDuration = -1)
        {
            return CreateSetEffectStatuses(pieceId, new DataKeys.EffectStateType[] { effectState }, new DataKeys.EffectStateType[] { }, new int[]{ overrideDuration });
        }

        /// <summary>
        /// Builds the same status-effects class, with an empty add array, through the overload that
        /// has no durations array. It does not use SerializableEventRemoveEffectState.
        /// </summary>
        public static SerializableEvent CreateRemoveEffectState(int pieceId, DataKeys.EffectStateType effectState)
        {
            return CreateSetEffectStatuses(pieceId, new DataKeys.EffectStateType[] { }, new DataKeys.EffectStateType[] { effectState });
        }

        /// <summary>
        /// The two overloads differ only in whether override durations are included; neither
        /// compares the array lengths.
        /// </summary>
        public static SerializableEvent CreateSetEffectStatuses(int pieceId, DataKeys.EffectStateType[] effectsToAdd, DataKeys.EffectStateType[] effectsToRemove)
        {
            return new SerializeableEventSetStatusEffects(pieceId, effectsToAdd, effectsToRemove);
        }

        public static SerializableEvent CreateSetEffectStatuses(int pieceId, DataKeys.EffectStateType[] effectsToAdd, DataKeys.EffectStateType[] effectsToRemove, int[] effectStatesToOverrideDurations)
        {
            return new SerializeableEventSetStatusEffects(pieceId, effectsToAdd, effectsToRemove, effectStatesToOverrideDurations);
        }

        public static SerializableEvent CreateSyncTileLayers()
        {
            return new SerializableEventSyncTileLayers();
        }

        public static SerializableEvent CreateAbilityBuildUp(int pieceId)
        {
            return new SerializableEventAbilityBuildUp(pieceId);
        }

        public static SerializableEvent CreateSpawnBuildUp(int pieceId, int durationOverride = -1)
        {
            return new SerializableEventSpawnBuildUp(pieceId, durationOverride);
        }

        /// <summary>
        /// Single-spawn and multi-spawn overloads; the list version also takes the delay between
        /// spawns. Neither performs a piece check.
        /// </summary>
        public static SerializableEvent CreatePieceSpawned(PieceSpawnSettings spawnSettings)
        {
            return new SerializableEventSpawnPiece(spawnSettings);
        }

        public static SerializableEvent CreatePieceSpawned(List<PieceSpawnSettings> spawnSettings, float delayBetweenSpawns)
        {
            return new SerializableEventSpawnPiece(spawnSettings, delayBetweenSpawns);
        }


        public static SerializableEvent CreateEndGame(bool gameWasWon)
        {
            return new SerializableEventEndGame(gameWasWon);
        }

        public static SerializableEvent CreatePlayAgain()
        {
            return new SerializableEventPlayAgain();
        }

        public static SerializableEvent CreateSetRank(PlayerId playerId, int rank)
        {
            return new SerializableEventSetRank(playerId, rank);
        }

        /// <summary>
        /// The id here is a BoardPieceId data key, not a runtime piece id, so the piece controller
        /// is not consulted.
        /// </summary>
        public static SerializableEvent CreateSetPlayerBoardPiece(PlayerId playerID, DataKeys.BoardPieceId pieceId)
        {
            return new SerializableEventSetPlayerBoardPiece(playerID, pieceId);
        }

        /// <summary>
        /// The buyer id and slot index are not checked here, unlike CreateAddCardToPiece, which
        /// validates its piece.
        /// </summary>
        public static SerializableEvent CreateBuyCard(DataKeys.AbilityKey card, int cost, int buyerPieceId, int cardSlotIndex)
        {
            return new SerializableEventBuyCard(card, cost, buyerPieceId, cardSlotIndex);
        }

        public static SerializableEvent CreateReadyToExitShop(PlayerId playerId, Dictionary<PlayerId, int> playersReadyToExitCount, int pieceId)
        {
            return new SerializableEventReadyToExitShop(playerId, playersReadyToExitCount, pieceId);
        }

        public static SerializableEvent CreateIsPlacingUnits(PlayerId playerId, int pieceId)
        {
            return new SerializableEventPlacingUnits(playerId, pieceId);
        }

		public static SerializableEvent CreateFinishedShopping(PlayerId playerId, int pieceId)
		{
			return new SerializableEventFinishedShopping(playerId, pieceId);
		}

        public static SerializableEvent CreateOnOtherPlayerDisconnect(BoardgameActionOnOtherPlayerDisconnect.DisconnectState state, PlayerId disconnectedPlayerId)
        {
            return new SerializableEventOnOtherPlayerDisconnect(state, disconnectedPlayerId);
        }

        public static SerializableEvent CreateOnLocalPlayerDisconnect(BoardgameActionOnLocalPlayerDisconnect.DisconnectContext context)
        {
            return new SerializableEventOnLocalPlayerDisconnect(context);
        }

        /// <summary>
        /// The seller id is not checked against the piece controller; the trash factory below
        /// behaves the same way.
        /// </summary>
        public static SerializableEvent CreateSellCard(DataKeys.AbilityKey card, int cost, int sellerId)
        {
            return new SerializableEventSellCard(card, cost, sellerId);
        }

        public static SerializableEvent CreateTrashCard(DataKeys.AbilityKey card, int trasherId)
        {
            return new SerializableEventTrashCard(card, trasherId);
        }

        public static SerializableEvent CreateOnActionBegin(int pieceId)
        {
            if (!gameContext.pieceAndTurnController.PieceExist(pieceId, PieceAndTurnController.SearchPiece.All))
            {
                throw new ArgumentException("No piece with pieceId exist");
            }
            return new SerializableEventOnActionBegin(pieceId);
        }

        /// <summary>
        /// Checks the piece, and its error message includes the rejected id, unlike most factories
        /// in this class.
        /// </summary>
        public static SerializableEvent CreateAddCardToPiece(DataKeys.AbilityKey card, int pieceId, bool isReplenishable, MotherTracker.Context cardSource)
        {
            if (!gameContext.pieceAndTurnController.PieceExist(pieceId, PieceAndTurnController.SearchPiece.All))
            {
                throw new ArgumentException(string.Format("No piece with pieceId {0} exist. Can't give card.",pieceId));
            }
            return new SerializableEventAddCardToPiece(card, pieceId, isReplenishable, cardSource);
        }

        /// <summary>
        /// Next-level mode carries -1 as the level index; only the specific-index mode below
        /// supplies a real one.
        /// </summary>
        public static SerializableEvent CreateGoToNextLevel(int senderPieceId)
        {
            return new SerializableEventGoToNextLevel(senderPieceId, BoardGameActionGoToNextLevel.LoadMode.NextLevel, -1);
        }

        /// <summary>
        /// levelIndex is not range-checked here.
        /// </summary>
        public static SerializableEvent CreateGoToCustomLevelIndex(int senderPieceId, int levelIndex)
        {
            return new SerializableEventGoToNextLevel(senderPieceId, BoardGameActionGoToNextLevel.LoadMode.SpecificIndex, levelIndex);
        }

        public static SerializableEvent CreateMasterClientSwitched()
        {
            return new SerializableEventMasterClientSwitched();
        }

        public static SerializableEvent CreateSetPlayerCosmetics(PlayerId playerId, DataKeys.PlayerCosmetics playerCosmetics, DataKeys.CosmeticType cosmeticType)
        {
            return new SerializableEventSetPlayerCosmetics(playerId, playerCosmetics, cosmeticType);
        }

        public static SerializableEvent CreateNewPlayerJoin(PlayerId joiningPlayerNetworkID, string joiningPlayerAccountID, 
            string joiningPlayerNickName, string joiningPlayerBackendId, MotherbrainPlatform joinigPlayerPlatform)
        {
            return new SerializableEventNewPlayerJoin(joiningPlayerNetworkID, joiningPlayerAccountID, joiningPlayerNickName, joiningPlayerBackendId, joinigPlayerPlatform);
        }

        /// <summary>
        /// Identifies the player by PlayerId; no piece or player validation happens here.
        /// </summary>
        public static SerializableEvent CreateKickPlayer(PlayerId playerToKickID, KickPlayerMode kickPlayerMode)
        {
            return new SerializableEventKickPlayer(playerToKickID, kickPlayerMode);
        }

        /// <summary>
        /// Unlike the sync factories above, it makes no piece check for pieceId.
        /// </summary>
        public static SerializableEvent CreateSyncPieceMemory(int pieceId, PieceMemory memoryToSync)
        {
            return new SerializableEventSyncPieceMemory(pieceId, memoryToSync);
        }

        public static SerializableEvent CreateUpdateGameHub()
        {
            return new SerializableEventUpdateGameHub();
        }

        public static SerializableEvent CreateRecovery()
        {
            return new SerializableEventRecovery();
        }

		public static SerializableEvent CreatePlayerMissTurn(int pieceId)
		{
			return new SerializableEventPlayerMissTurn(pieceId);
		}

		/// <summary>
		/// Builds the event from the PlayerId alone, with no validation.
		/// </summary>
		public static SerializableEvent CreateConcede(PlayerId playerID)
		{
			return new SerializableEventConcede(playerID);
		}

		/// <summary>
		/// This factory and the cancel and progress factories below check the piece and then pass
		/// true as the constructor's last argument, so callers cannot change that value.
		/// </summary>
		public static SerializableEventNPCFinalizeInteraction CreateNPCFinalizeInteraction(int pieceId)
		{
			if (!gameContext.pieceAndTurnController.PieceExist(pieceId, PieceAndTurnController.SearchPiece.All))
			{
				throw new ArgumentException("No piece with pieceId exist");
			}
			return new SerializableEventNPCFinalizeInteraction(pieceId, true);
		}

		/// <summary>
		/// Validates only the acting piece. npcCoord is not checked for an NPC. A button click starts
		/// from where the piece stands (no movement); a drop walks there and costs an action point.
		/// </summary>
		public static SerializableEventNPCStartInteraction CreateNPCStartInteraction(int currentPieceId, IntPoint2D npcCoord,
            IntPoint2D currentPlayerPieceCoord, bool interactionStartedByButtonClick, bool interactionStartedByPlayerDrop)
		{
			if (!gameContext.pieceAndTurnController.PieceExist(currentPieceId, PieceAndTurnController.SearchPiece.All))
			{
				throw new ArgumentException("No piece with pieceId exist");
			}
			return new SerializableEventNPCStartInteraction(currentPieceId, npcCoord, currentPlayerPieceCoord, skipMovement: interactionStartedByButtonClick, costsAP: interactionStartedByPlayerDrop);
		}

		public static SerializableEventNPCCancelInteraction CreateNPCCancelInteraction(int pieceId)
		{
			if (!gameContext.pieceAndTurnController.PieceExist(pieceId, PieceAndTurnController.SearchPiece.All))
			{
				throw new ArgumentException("No piece with pieceId exist");
			}
			return new SerializableEventNPCCancelInteraction(pieceId, true);
		}

		public static SerializableEvent CreateEnablePVPTeamChat(bool enable, Team pvpTeam)
		{
			return new SerializableEventPVPTeamChat(enable, pvpTeam);
		}

		public static SerializableEventNPCProgressInteraction CreateNPCProgressInteraction(int pieceId, DataKeys.AbilityKey tradedCard)
		{
			if (!gameContext.pieceAndTurnController.PieceExist(pieceId, PieceAndTurnController.SearchPiece.All))
			{
				throw new ArgumentException("No piece with pieceId exist");
			}
			return new SerializableEventNPCProgressInteraction(pieceId, tradedCard, true);
		}

		/// <summary>
		/// The gold amount comes first and the piece id second, the reverse of most factories here.
		/// Only the piece is validated; the amount is not.
		/// </summary>
		public static SerializableEvent CreateAddGoldToPiece(int goldAmount, int pieceId)
        {
            if (!gameContext.pieceAndTurnController.PieceExist(pieceId, PieceAndTurnController.SearchPiece.All))
            {
                throw new ArgumentException(string.Format("No piece with pieceId {0} exist. Can't give gold.", pieceId));
            }
            return new SerializableEventAddGoldToPiece(goldAmount, pieceId);
        }

        /// <summary>
        /// The index is passed on without a range check and needs no game context.
        /// </summary>
        public static SerializableEvent CreatePlayAmbientEvent(int ambientEventIndex)
        {
            return new SerializeableEventPlayAmbientEvent(ambientEventIndex);
        }

        public static SerializableEvent CreateShowPVPTutorialShop()
        {
            return new SerializableEventShowPVPTutorialShop();
        }

        /// <summary>
        /// Wire ids for events. WriteTo sends each member's ordinal as a char, so inserting or
        /// reordering members shifts the id of every later member, and both ends must use the same
        /// order. Move is 0 and the last member is 94.
        /// </summary>
        public enum Type
        {
            Move,
            Ability,
            Interact,
            EndTurn,
            StartTurn,
            PieceDied,
            SyncStat,
            SyncCooldown,
            SyncInventory,
            Pickup,
            EndAction,
            ConvertCardPowder,
            Recovery,
            SpawnDice,
            DebugResolveDice,
            StartRound,
            EndRound,
            SetStatusEffects,
            OnAbilityUsed,
            OnMoved,
            SyncTileLayers,
            SlimeFusion,
            AbilityBuildUp,
            SpawnBuildUp,
            SpawnPiece,
            Panic,
            EndGame,
            PlayAgain,
            SetRank,
            BuyCard,
            ReadyToExitShop,
            OnOtherPlayerDisconnect,
            OnLocalPlayerDisconnect,
            RearrangeTurnQueue,
            SetBoardPieceID,
            SellCard,
            TrashCard,
            OnActionBegin,
            AddCardToPiece,
            UpdateFog,
            UpdateFogAndSpawn,
            GoToNextLevel,
            NewPlayerJoin,
            MasterClientSwitched,
            EndLevel,
            StartNewGame,
            SetPlayerCosmetics,
            KickPlayer,
            PlayEndGameSequence,
            SelectHero,
            RecreateReconnectedPlayerPiece,
            SyncPieceMemory,
            UpdateGameHub,
            SaveGame,
            ContinueGame,
            BossSnakeMove,
            PlayerMissTurn,
            SetPlayerTeam,
            FinishTeamSelection,
            BuyPVPUnit,
            StartPVPMatch,
            PlacePVPUnit,
            Concede,
            PVPGameOver,
            Burrow,
            Emerge,
            DespawnPiece,
            StrengthenNode,
            WizardBossIndividualAttacks,
            NPCFinalizeInteraction,
            NPCStartInteraction,
            NPCCancelInteraction,
            NPCProgressInteraction,
            LimitArena,
            CancelAbility,
            PlacingUnits,
            ToggleTeamChat,
            PVPCoinFlipStartMatch,
            SyncGameStats,
            FinishedShopping,
            SetVisualStateFlag,
            AddGoldToPiece,
            PlayAmbientEvent,
            SnapToTile,
            RemoveEffectState,
            UpdateBlockedUsers,
            StartTeamSelectMatchmaking,
            TeamSelectMatchmakingComplete,
            TeamSelectPlayerReady,
            TeamSelectReadyCheckComplete,
            TeamSelectStartMatch,
            TeamSelectStartMapVote,
            MapVotePlayerChoice,
            MapVoteResult,
            /// <summary>
            /// Appending after this member keeps every existing id unchanged. Each new member also
            /// needs a case in Deserialize, or reading it throws.
            /// </summary>
            ShowPVPTutorialShop,
        }
    }
}
