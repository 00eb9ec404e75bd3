/*
 * Builds the list of achievement trackers that the game's achievement system feeds with
 * serializable game events. InitializeAchievements creates each Achievement from a definition, one
 * or two scope values, a list of event types and a dictionary that maps event types to handler
 * delegates. Every handler receives one parameters object carrying the event, the game context,
 * the achievement itself and a per-achievement state store. Handlers read the board through the
 * context's PieceAndTurnController and keep intermediate facts in that store under string keys.
 * They call UnlockAchievement or ProgressAchievement once their condition holds, and return
 * Continue or StopListening to the caller. The private helpers build per-account state keys and
 * hold the checks shared by several achievements.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Boardgame.BoardEntities;
using Boardgame.BoardEntities.Abilities;
using Boardgame.SerializableEvents;
using DataKeys;

namespace Boardgame.Achievements;

/// <summary>
/// The class has no mutable static fields, so each call to InitializeAchievements returns new
/// Achievement objects with new delegates. Everything a handler needs to carry between events is
/// stored in the achievementState passed to it, not in this class.
/// </summary>
public static class DemeoAchievementsFactory
{
	private const string LogCategory = "DemeoAchievements";

	/// <summary>
	/// Prefixes a state key with the account ID of the player who owns the piece whose turn it is.
	/// Two players tracking the same achievement then write to separate entries in the shared
	/// store. When the current piece maps to no player, accountId stays null, and C# string
	/// concatenation treats null as empty, so the bare key comes back unchanged. Example: account
	/// "A1" with key "TurnNumber" gives "A1TurnNumber".
	/// </summary>
	private static string CreateKeyForCurrentPiece(string key, Achievement.SerializableEventHandlerParameters parameters)
	{
		string accountId = null;
		// The lookup goes through CurrentPieceId, so the prefix follows the turn order rather than
		// the piece that raised the event.
		if (parameters.context.PieceAndTurnController.TryGetPlayerIdFromPieceId(parameters.context.PieceAndTurnController.CurrentPieceId, out var playerId))
		{
			accountId = PlayerHub.GetAccountIDForPlayer(playerId);
		}
		return accountId + key;
	}

	/// <summary>
	/// Same prefixing as CreateKeyForCurrentPiece, but for an explicit account. Passing the local
	/// player's account reads the entries that CreateKeyForCurrentPiece wrote while one of that
	/// player's pieces was the current piece.
	/// </summary>
	private static string CreateKeyForAccountId(string key, string accountId)
	{
		return accountId + key;
	}

	/// <summary>
	/// True when the piece whose turn it is equals the local player's active piece, compared with
	/// Piece's == operator. Handlers use it to accept only events raised during the local player's
	/// own turn, even though events from every player reach them.
	/// </summary>
	private static bool IsCurrentPlayersTurn(Achievement.SerializableEventHandlerParameters parameters)
	{
		return parameters.context.PieceAndTurnController.GetActivePieceForPlayer(PlayerHub.MyPlayerID) == parameters.context.PieceAndTurnController.CurrentPiece;
	}

	/// <summary>
	/// Precondition: the event must be a SerializableEventEndGame, because the direct cast throws
	/// InvalidCastException for any other event type. A lost game or fewer than three player pieces
	/// returns false before the type test, and then every player piece must have requiredType.
	/// Example: three HeroRogue pieces in a won game give true. Two rogues in a won game give
	/// false, and four pieces with one HeroBard among three rogues give false.
	/// </summary>
	private static bool AllHeroesOfTypeAndWonWithAtLeastThreeHeroes(Achievement.SerializableEventHandlerParameters parameters, BoardPieceId requiredType)
	{
		if (!((SerializableEventEndGame)parameters.serializableEvent).WasGameWon())
		{
			return false;
		}
		List<(PlayerId, Piece)> allPlayerPieces = parameters.context.PieceAndTurnController.GetAllPlayerPieces();
		if (allPlayerPieces.Count < 3)
		{
			return false;
		}
		// All is applied to the whole list returned by GetAllPlayerPieces, so a single hero of
		// another type anywhere in the party fails the check.
		return allPlayerPieces.All(((PlayerId, Piece) p) => p.Item2.boardPieceId == requiredType);
	}

	/// <summary>
	/// Compares only the boss identifier carried by the end-sequence event and never looks at the
	/// board. Each caller passes the single boss type it cares about, or calls it twice to accept
	/// either of two bosses.
	/// </summary>
	private static bool DefeatedRequiredBoss(SerializableEventPlayEndSequence serializableEventPlayEndSequence, BoardPieceId bossPieceId)
	{
		return serializableEventPlayEndSequence.killedBossBoardPieceId == bossPieceId;
	}

	public static List<Achievement> InitializeAchievements()
	{
		// Entries are appended in the order below, and the caller receives them in that order.
		List<Achievement> achievements = new List<Achievement>();
		AchievementLog.Log("DemeoAchievements", "AchievementContainer: InitializeAchievements");
		// StillAlive uses Adventure for both scope arguments and StartNewGame as its listed event.
		// SyncStat events are watched for the two downed stats, and a won EndGame unlocks.
		achievements.Add(new Achievement(AchievementDefinition.CreateBasic(new AchievementId(10105), "StillAlive", 1), AchievementScope.Scope.Adventure, AchievementScope.Scope.Adventure, new List<SerializableEvent.Type>
		{
			SerializableEvent.Type.StartNewGame
		}, new Dictionary<SerializableEvent.Type, Achievement.SerializableEventHandler>
		{
			{
				SerializableEvent.Type.SyncStat,
				delegate(Achievement.SerializableEventHandlerParameters parameters)
				{
					// The cast assumes the dictionary only routes SyncStat events to this
					// delegate. Any other event type would throw here.
					SerializableEventSyncStat serializableEventSyncStat = (SerializableEventSyncStat)parameters.serializableEvent;
					// Any stat other than DownedTimer and DownedCounter returns Continue. A sync
					// of either downed stat returns StopListening, the same result the EndGame
					// handler gives once it has made its check.
					return (serializableEventSyncStat.stat != Stats.Type.DownedTimer && serializableEventSyncStat.stat != Stats.Type.DownedCounter) ? HandlerAction.Continue : HandlerAction.StopListening;
				}
			},
			{
				SerializableEvent.Type.EndGame,
				delegate(Achievement.SerializableEventHandlerParameters parameters)
				{
					// Only a won game unlocks. A lost game falls straight through to StopListening
					// with no unlock call.
					if (((SerializableEventEndGame)parameters.serializableEvent).WasGameWon())
					{
						parameters.context.AchievementController.UnlockAchievement(parameters.achievement);
					}
					return HandlerAction.StopListening;
				}
			}
		}));
		// OneHeroWonder has the same shape as StillAlive, with Adventure for both scopes. The
		// StartNewGame handler filters on game mode and piece setup, and the EndGame handler is
		// the same won-game unlock.
		achievements.Add(new Achievement(AchievementDefinition.CreateBasic(new AchievementId(10104), "OneHeroWonder", 0), AchievementScope.Scope.Adventure, AchievementScope.Scope.Adventure, new List<SerializableEvent.Type>
		{
			SerializableEvent.Type.StartNewGame
		}, new Dictionary<SerializableEvent.Type, Achievement.SerializableEventHandler>
		{
			{
				SerializableEvent.Type.StartNewGame,
				delegate(Achievement.SerializableEventHandlerParameters parameters)
				{
					// Both values are read when the game starts, from the global GameHub flag and
					// from the context's GameStateMachine.
					bool gameModeSkirmish = GameHub.GameModeSkirmish;
					int singlePlayerPieces = parameters.context.GameStateMachine.singlePlayerPieces;
					// Continue results only when skirmish mode is on and singlePlayerPieces is 0.
					// Traced cases: skirmish off gives StopListening; skirmish on with
					// singlePlayerPieces 2 gives StopListening; skirmish on with 0 gives Continue.
					return (!gameModeSkirmish || singlePlayerPieces != 0) ? HandlerAction.StopListening : HandlerAction.Continue;
				}
			},
			{
				SerializableEvent.Type.EndGame,
				delegate(Achievement.SerializableEventHandlerParameters parameters)
				{
					if (((SerializableEventEndGame)parameters.serializableEvent).WasGameWon())
					{
						parameters.context.AchievementController.UnlockAchievement(parameters.achievement);
					}
					return HandlerAction.StopListening;
				}
			}
		}));
		// Miser is checked once, at EndGame, across the local player's pieces only. Its second
		// scope argument is null, as it is for most achievements here.
		achievements.Add(new Achievement(AchievementDefinition.CreateBasic(new AchievementId(10205), "Miser", 2), AchievementScope.Scope.TrainingArea, null, new List<SerializableEvent.Type>
		{
			SerializableEvent.Type.EndGame
		}, new Dictionary<SerializableEvent.Type, Achievement.SerializableEventHandler>
		{
			{
				SerializableEvent.Type.EndGame,
				delegate(Achievement.SerializableEventHandlerParameters parameters)
				{
					// A lost game returns StopListening before any gold is read.
					if (!((SerializableEventEndGame)parameters.serializableEvent).WasGameWon())
					{
						return HandlerAction.StopListening;
					}
					// GetPlayerPieces is given the local player's ID, so gold held by other
					// players' pieces is never counted.
					foreach (Piece playerPiece in parameters.context.PieceAndTurnController.GetPlayerPieces(PlayerHub.MyPlayerID))
					{
						// The threshold applies to one piece at a time, and gold is not summed.
						// Two pieces with 1000 each do not unlock, while a single piece with 1500
						// does.
						if (playerPiece.GetGoldAmount() >= 1500)
						{
							parameters.context.AchievementController.UnlockAchievement(parameters.achievement);
							return HandlerAction.Continue;
						}
					}
					return HandlerAction.StopListening;
				}
			}
		}));
		// BigBoned is a Room-scoped two-step sequence. First a Bone or WoodenBone is aimed at a
		// real boss, then a PieceDied event includes a real boss.
		achievements.Add(new Achievement(AchievementDefinition.CreateBasic(new AchievementId(10206), "BigBoned", 3), AchievementScope.Scope.Room, null, new List<SerializableEvent.Type>
		{
			SerializableEvent.Type.OnAbilityUsed
		}, new Dictionary<SerializableEvent.Type, Achievement.SerializableEventHandler>
		{
			{
				SerializableEvent.Type.OnAbilityUsed,
				delegate(Achievement.SerializableEventHandlerParameters parameters)
				{
					SerializableEventOnAbilityUsed serializableEventOnAbilityUsed = (SerializableEventOnAbilityUsed)parameters.serializableEvent;
					// Both bone variants count here. BoneAppetit below tells them apart by the
					// kind of canine they hit.
					if (serializableEventOnAbilityUsed.AbilityKey == AbilityKey.Bone || serializableEventOnAbilityUsed.AbilityKey == AbilityKey.WoodenBone)
					{
						// The target is found by tile position, with SearchPiece.All. An empty
						// tile gives null, which the next check rejects.
						Piece piece = parameters.context.PieceAndTurnController.FindPieceWithPosition(serializableEventOnAbilityUsed.TargetTile, PieceAndTurnController.SearchPiece.All);
						// The WizardDoppelganger exclusion keeps wizard copies from counting as
						// the boss. The PieceDied handler applies the same test to the dead piece.
						if (piece != null && piece.HasPieceType(PieceType.Boss) && !piece.HasEffectState(EffectStateType.WizardDoppelganger))
						{
							AchievementLog.Log("DemeoAchievements + BigBoned", $"Used ability {serializableEventOnAbilityUsed.AbilityKey} on boss {piece.boardPieceId}");
							return HandlerAction.Continue;
						}
					}
					// Any other ability, or a bone thrown at a non-boss or at an empty tile,
					// returns StopListening.
					return HandlerAction.StopListening;
				}
			},
			{
				SerializableEvent.Type.PieceDied,
				delegate(Achievement.SerializableEventHandlerParameters parameters)
				{
					int[] deadPieces = ((SerializableEventPieceDied)parameters.serializableEvent).deadPieces;
					foreach (int pieceId in deadPieces)
					{
						// Each dead ID is resolved with SearchPiece.All, and the result is used
						// without a null check. The IDs in deadPieces must therefore still resolve
						// to pieces when this runs.
						Piece deadPiece = parameters.context.PieceAndTurnController.GetPiece(pieceId, PieceAndTurnController.SearchPiece.All);
						// The dead boss does not have to be the piece that was hit with the bone.
						// Any non-doppelganger boss in the dead list unlocks.
						if (deadPiece.HasPieceType(PieceType.Boss) && !deadPiece.HasEffectState(EffectStateType.WizardDoppelganger))
						{
							parameters.context.AchievementController.UnlockAchievement(parameters.achievement);
							return HandlerAction.Continue;
						}
					}
					return HandlerAction.StopListening;
				}
			}
		}));
		// Greedy is tracked across an adventure that begins with StartNewGame. Each EndLevel looks
		// for leftover gold piles, and a won EndGame with none on the board unlocks.
		achievements.Add(new Achievement(AchievementDefinition.CreateBasic(new AchievementId(10207), "Greedy", 37), AchievementScope.Scope.Adventure, null, new List<SerializableEvent.Type>
		{
			SerializableEvent.Type.StartNewGame
		}, new Dictionary<SerializableEvent.Type, Achievement.SerializableEventHandler>
		{
			{
				SerializableEvent.Type.EndLevel,
				delegate(Achievement.SerializableEventHandlerParameters parameters)
				{
					// FindFirstPiece with SearchPiece.All stops at the first GoldPile it finds, so
					// one remaining pile is enough to fail the level.
					Piece goldPile = parameters.context.PieceAndTurnController.FindFirstPiece((Piece piece) => piece.boardPieceId == BoardPieceId.GoldPile, PieceAndTurnController.SearchPiece.All);
					// A level that ends with a GoldPile still present returns StopListening. A
					// level with no pile returns Continue.
					return (goldPile != null) ? HandlerAction.StopListening : HandlerAction.Continue;
				}
			},
			{
				SerializableEvent.Type.EndGame,
				delegate(Achievement.SerializableEventHandlerParameters parameters)
				{
					SerializableEventEndGame serializableEventEndGame = (SerializableEventEndGame)parameters.serializableEvent;
					// The board is searched again at EndGame, so gold left on the final board also
					// blocks the unlock.
					Piece goldPile = parameters.context.PieceAndTurnController.FindFirstPiece((Piece piece) => piece.boardPieceId == BoardPieceId.GoldPile, PieceAndTurnController.SearchPiece.All);
					// Both conditions are needed: the game was won, and no GoldPile remains.
					if (serializableEventEndGame.WasGameWon() && goldPile == null)
					{
						parameters.context.AchievementController.UnlockAchievement(parameters.achievement);
					}
					return HandlerAction.Continue;
				}
			}
		}));
		// BoneAppetit: a Bone must hit a canine whose config is not a Rootling, and a WoodenBone
		// must hit a canine whose config is a Rootling. Both count only on the local player's
		// turn. Every OnAbilityUsed event ends with StopListening, whether or not it unlocked.
		achievements.Add(new Achievement(AchievementDefinition.CreateBasic(new AchievementId(10301), "BoneAppetit", 4), AchievementScope.Scope.TrainingArea, null, new List<SerializableEvent.Type>
		{
			SerializableEvent.Type.OnAbilityUsed
		}, new Dictionary<SerializableEvent.Type, Achievement.SerializableEventHandler>
		{
			{
				SerializableEvent.Type.OnAbilityUsed,
				delegate(Achievement.SerializableEventHandlerParameters parameters)
				{
					SerializableEventOnAbilityUsed serializableEventOnAbilityUsed = (SerializableEventOnAbilityUsed)parameters.serializableEvent;
					if (serializableEventOnAbilityUsed.AbilityKey == AbilityKey.Bone)
					{
						Piece targetPiece = parameters.context.PieceAndTurnController.FindPieceWithPosition(serializableEventOnAbilityUsed.TargetTile, PieceAndTurnController.SearchPiece.All);
						// Canine is tested on the piece itself, but Rootling is tested on its
						// config from GetPieceConfig, so the two type checks read from different
						// sources.
						if (targetPiece != null && targetPiece.HasPieceType(PieceType.Canine) && !targetPiece.GetPieceConfig().HasPieceType(PieceType.Rootling) && IsCurrentPlayersTurn(parameters))
						{
							parameters.context.AchievementController.UnlockAchievement(parameters.achievement);
						}
					}
					else if (serializableEventOnAbilityUsed.AbilityKey == AbilityKey.WoodenBone)
					{
						Piece targetPiece = parameters.context.PieceAndTurnController.FindPieceWithPosition(serializableEventOnAbilityUsed.TargetTile, PieceAndTurnController.SearchPiece.All);
						// This mirrors the Bone branch with the Rootling test inverted, so each
						// bone kind matches exactly one kind of canine.
						if (targetPiece != null && targetPiece.HasPieceType(PieceType.Canine) && targetPiece.GetPieceConfig().HasPieceType(PieceType.Rootling) && IsCurrentPlayersTurn(parameters))
						{
							parameters.context.AchievementController.UnlockAchievement(parameters.achievement);
						}
					}
					return HandlerAction.StopListening;
				}
			}
		}));
		// ASlimyDeath is Room-scoped. A BottleOfLye thrown at a GiantSlime stores that slime's
		// networkID under "Target". A later PieceDied on the local player's turn whose dead list
		// holds that ID unlocks.
		achievements.Add(new Achievement(AchievementDefinition.CreateBasic(new AchievementId(10302), "ASlimyDeath", 5), AchievementScope.Scope.Room, null, new List<SerializableEvent.Type>
		{
			SerializableEvent.Type.Ability
		}, new Dictionary<SerializableEvent.Type, Achievement.SerializableEventHandler>
		{
			{
				SerializableEvent.Type.Ability,
				delegate(Achievement.SerializableEventHandlerParameters parameters)
				{
					SerializableEventUseAbility serializableEventUseAbility = (SerializableEventUseAbility)parameters.serializableEvent;
					// This handler reads SerializableEventUseAbility with lower-case abilityKey
					// and targetTile fields, which is a different event class from the
					// OnAbilityUsed events used above.
					if (serializableEventUseAbility.abilityKey == AbilityKey.BottleOfLye)
					{
						Piece targetPiece = parameters.context.PieceAndTurnController.FindPieceWithPosition(serializableEventUseAbility.targetTile, PieceAndTurnController.SearchPiece.All);
						if (targetPiece != null && targetPiece.HasPieceType(PieceType.GiantSlime))
						{
							// A second lye on another GiantSlime overwrites "Target", so only the
							// most recently hit slime is tracked.
							parameters.achievementState.SetStateInt(parameters.achievement, "Target", targetPiece.networkID);
							return HandlerAction.Continue;
						}
					}
					// Any other ability, or lye on a piece that is not a GiantSlime, returns
					// StopListening.
					return HandlerAction.StopListening;
				}
			},
			{
				SerializableEvent.Type.PieceDied,
				delegate(Achievement.SerializableEventHandlerParameters parameters)
				{
					SerializableEventPieceDied serializableEventPieceDied = (SerializableEventPieceDied)parameters.serializableEvent;
					// Deaths outside the local player's turn skip the check, but they still return
					// StopListening below.
					if (IsCurrentPlayersTurn(parameters))
					{
						// -1 is the default when no slime was stored, and the first test rejects
						// it.
						int stateInt = parameters.achievementState.GetStateInt(parameters.achievement, "Target", -1);
						// Example: Target 42 and deadPieces [17, 42] give IndexOf 1, which is not
						// -1, so the achievement unlocks.
						if (stateInt != -1 && Array.IndexOf(serializableEventPieceDied.deadPieces, stateInt) != -1)
						{
							parameters.context.AchievementController.UnlockAchievement(parameters.achievement);
						}
					}
					return HandlerAction.StopListening;
				}
			}
		}));
		// Tutorial unlocks at the end of a level only while the level manager is in onboarding and
		// its onboarding state machine reports the state "exit".
		achievements.Add(new Achievement(AchievementDefinition.CreateBasic(new AchievementId(10303), "Tutorial", -1), AchievementScope.Scope.TrainingArea, null, new List<SerializableEvent.Type>
		{
			SerializableEvent.Type.EndLevel
		}, new Dictionary<SerializableEvent.Type, Achievement.SerializableEventHandler>
		{
			{
				SerializableEvent.Type.EndLevel,
				delegate(Achievement.SerializableEventHandlerParameters parameters)
				{
					// The state name is compared as an exact string with ==, so it must match the
					// name the onboarding state machine returns.
					if (parameters.context.LevelManager.IsOnboarding && parameters.context.LevelManager.onboardingManager.GetFsmState() == "exit")
					{
						parameters.context.AchievementController.UnlockAchievement(parameters.achievement);
					}
					return HandlerAction.StopListening;
				}
			}
		}));
		// BrightFuture: a Torch must be used on the tile where the local player's active piece
		// stands.
		achievements.Add(new Achievement(AchievementDefinition.CreateBasic(new AchievementId(10304), "BrightFuture", 6), AchievementScope.Scope.TrainingArea, null, new List<SerializableEvent.Type>
		{
			SerializableEvent.Type.OnAbilityUsed
		}, new Dictionary<SerializableEvent.Type, Achievement.SerializableEventHandler>
		{
			{
				SerializableEvent.Type.OnAbilityUsed,
				delegate(Achievement.SerializableEventHandlerParameters parameters)
				{
					SerializableEventOnAbilityUsed serializableEventOnAbilityUsed = (SerializableEventOnAbilityUsed)parameters.serializableEvent;
					if (serializableEventOnAbilityUsed.AbilityKey == AbilityKey.Torch)
					{
						// The target may be null when the tile is empty.
						Piece targetPiece = parameters.context.PieceAndTurnController.FindPieceWithPosition(serializableEventOnAbilityUsed.TargetTile, PieceAndTurnController.SearchPiece.All);
						// The cast to object makes this a reference comparison that skips any ==
						// operator Piece may define.
						if ((object)parameters.context.PieceAndTurnController.GetActivePieceForPlayer(PlayerHub.MyPlayerID) == targetPiece)
						{
							parameters.context.AchievementController.UnlockAchievement(parameters.achievement);
						}
					}
					// All paths return StopListening, including the one that unlocked.
					return HandlerAction.StopListening;
				}
			}
		}));
		// Exterminator is built with CreateProgress, a stat name and the value 250. Instead of
		// unlocking directly, each PieceDied event adds the number of vermin among the dead
		// through ProgressAchievement.
		achievements.Add(new Achievement(AchievementDefinition.CreateProgress(new AchievementId(10401), "Exterminator", 7, "Exterminator_Stat", 250), AchievementScope.Scope.TrainingArea, null, new List<SerializableEvent.Type>
		{
			SerializableEvent.Type.PieceDied
		}, new Dictionary<SerializableEvent.Type, Achievement.SerializableEventHandler>
		{
			{
				SerializableEvent.Type.PieceDied,
				delegate(Achievement.SerializableEventHandlerParameters parameters)
				{
					// Logs the definition and the event type on every PieceDied event this handler
					// sees.
					AchievementLog.Log("DemeoAchievements", $"Achievement: {parameters.achievement.Definition} {parameters.serializableEvent.type}");
					int killedVerminCount = ((SerializableEventPieceDied)parameters.serializableEvent).deadPieces.Count(delegate(int pieceId)
					{
						Piece piece = parameters.context.PieceAndTurnController.GetPiece(pieceId, PieceAndTurnController.SearchPiece.All);
						// Team.One pieces are skipped first, so a vermin-type piece on Team.One
						// never counts.
						if (piece.Team == Team.One)
						{
							return false;
						}
						BoardPieceId boardPieceId = piece.boardPieceId;
						// The accepted set is the rat family, both spiders, RatNest and SpiderEgg.
						// Example: a dead list with two Rats, a SpiderEgg and one piece of another
						// type, none on Team.One, gives killedVerminCount 3.
						return boardPieceId == BoardPieceId.Rat || boardPieceId == BoardPieceId.PoisonousRat || boardPieceId == BoardPieceId.ScabRat || boardPieceId == BoardPieceId.RatKing || boardPieceId == BoardPieceId.Spider || boardPieceId == BoardPieceId.GiantSpider || boardPieceId == BoardPieceId.RatNest || boardPieceId == BoardPieceId.SpiderEgg;
					});
					if (killedVerminCount > 0)
					{
						AchievementLog.Log("DemeoAchievements", $"Achievement: {parameters.achievement.Definition} {killedVerminCount}");
						// The whole count for the event is passed in one call. Example: the 3
						// above becomes ProgressAchievement(achievement, 3).
						parameters.context.AchievementController.ProgressAchievement(parameters.achievement, killedVerminCount);
						return HandlerAction.Continue;
					}
					// A PieceDied event with no vermin returns StopListening without adding
					// progress.
					return HandlerAction.StopListening;
				}
			}
		}));
		// Carnage keeps an adventure-long count of Team.Two deaths under the local account's
		// "DeadPieceCount" key, and unlocks when it reaches 200.
		achievements.Add(new Achievement(AchievementDefinition.CreateBasic(new AchievementId(10501), "Carnage", 8), AchievementScope.Scope.Adventure, null, new List<SerializableEvent.Type>
		{
			SerializableEvent.Type.StartNewGame
		}, new Dictionary<SerializableEvent.Type, Achievement.SerializableEventHandler>
		{
			{
				SerializableEvent.Type.PieceDied,
				delegate(Achievement.SerializableEventHandlerParameters parameters)
				{
					int[] deadPieces = ((SerializableEventPieceDied)parameters.serializableEvent).deadPieces;
					int deadEnemyCount = 0;
					foreach (int pieceId in deadPieces)
					{
						// Only Team.Two deaths are counted. GetPiece's result is dereferenced
						// directly, so each dead ID must still resolve.
						if (parameters.context.PieceAndTurnController.GetPiece(pieceId, PieceAndTurnController.SearchPiece.All).Team == Team.Two)
						{
							deadEnemyCount++;
						}
					}
					// The key uses the local player's account, not the current piece's owner, so
					// kills on any player's turn feed one total. AddStateInt runs even when
					// deadEnemyCount is 0.
					parameters.achievementState.AddStateInt(parameters.achievement, PlayerHub.GetAccountIDForPlayer(PlayerHub.MyPlayerID) + "DeadPieceCount", deadEnemyCount);
					// Example: a stored total of 198 plus an event with 3 Team.Two deaths gives
					// 201, which is at least 200, so it unlocks and returns StopListening. At 199
					// or below it returns Continue.
					if (parameters.achievementState.GetStateInt(parameters.achievement, PlayerHub.GetAccountIDForPlayer(PlayerHub.MyPlayerID) + "DeadPieceCount", 0) >= 200)
					{
						parameters.context.AchievementController.UnlockAchievement(parameters.achievement);
						return HandlerAction.StopListening;
					}
					return HandlerAction.Continue;
				}
			}
		}));
		// WebDesigner is a Floor-scoped chain of three handlers. A WebBomb takes a snapshot of
		// which pieces were already tangled. The EndAction in the same turn credits the newly
		// tangled pieces to that player. A Spider or GiantSpider EnemyMelee on a credited piece
		// unlocks.
		achievements.Add(new Achievement(AchievementDefinition.CreateBasic(new AchievementId(10601), "WebDesigner", 9), AchievementScope.Scope.Floor, null, new List<SerializableEvent.Type>
		{
			SerializableEvent.Type.OnAbilityUsed
		}, new Dictionary<SerializableEvent.Type, Achievement.SerializableEventHandler>
		{
			{
				SerializableEvent.Type.OnAbilityUsed,
				delegate(Achievement.SerializableEventHandlerParameters parameters)
				{
					// Logs the definition and the event type on every OnAbilityUsed event this
					// handler sees.
					AchievementLog.Log("DemeoAchievements", $"Achievement: {parameters.achievement.Definition} {parameters.serializableEvent.type}");
					if (((SerializableEventOnAbilityUsed)parameters.serializableEvent).AbilityKey == AbilityKey.WebBomb)
					{
						// The turn number and the snapshot are keyed by the current piece's
						// account, so each player's web bomb is tracked separately. EndAction only
						// compares snapshots while this stored turn still matches.
						parameters.achievementState.SetStateInt(parameters.achievement, CreateKeyForCurrentPiece("TurnNumber", parameters), parameters.context.PieceAndTurnController.CurrentTurn);
						AchievementLog.Log("DemeoAchievements", $"Achievement: {parameters.achievement.Definition} TurnNumber {parameters.context.PieceAndTurnController.CurrentTurn}");
						List<int> alreadyTangledIds = new List<int>();
						// Every piece with TangledEnemy at the moment of use goes into the
						// snapshot, whoever tangled it.
						foreach (Piece tangledPiece in parameters.context.PieceAndTurnController.GetPieces(PieceAndTurnController.SearchPiece.All, (Piece p) => p.HasEffectState(EffectStateType.TangledEnemy)))
						{
							alreadyTangledIds.Add(tangledPiece.networkID);
							AchievementLog.Log("DemeoAchievements", $"Achievement: {parameters.achievement.Definition} PieceAlreadyTangled {tangledPiece} {tangledPiece.networkID}");
						}
						// The snapshot is stored as a comma-joined string, for example "4,9". With
						// no tangled pieces the list is empty, and EndAction treats the result
						// like a missing value.
						parameters.achievementState.SetState(parameters.achievement, CreateKeyForCurrentPiece("PiecesAlreadyTangled", parameters), string.Join(",", alreadyTangledIds));
						AchievementLog.Log("DemeoAchievements", $"Achievement: {parameters.achievement.Definition} PiecesAlreadyTangled {string.Join(",", alreadyTangledIds)}");
						return HandlerAction.Continue;
					}
					// Abilities other than WebBomb also return Continue, so tracking continues
					// past unrelated abilities.
					return HandlerAction.Continue;
				}
			},
			{
				SerializableEvent.Type.EndAction,
				delegate(Achievement.SerializableEventHandlerParameters parameters)
				{
					// A stored turn that differs from the current one, including the -1 default
					// when no bomb was used, returns at once and leaves state untouched.
					if (parameters.achievementState.GetStateInt(parameters.achievement, CreateKeyForCurrentPiece("TurnNumber", parameters), -1) != parameters.context.PieceAndTurnController.CurrentTurn)
					{
						return HandlerAction.Continue;
					}
					string state = parameters.achievementState.GetState(parameters.achievement, CreateKeyForCurrentPiece("PiecesAlreadyTangled", parameters), null);
					AchievementLog.Log("DemeoAchievements", $"Achievement: {parameters.achievement.Definition} piecesAlreadyTangledString {state}");
					List<int> alreadyTangledIds;
					if (!string.IsNullOrEmpty(state))
					{
						// int.Parse needs every element to be a plain integer. The only value
						// written under this key is networkIDs joined with ",".
						alreadyTangledIds = state.Split(",").Select((string s) => int.Parse(s)).ToList();
					}
					else
					{
						alreadyTangledIds = new List<int>();
					}
					// Copies the parsed list into a separate list, which is then logged and used
					// in the comparison below.
					IEnumerable<int> piecesAlreadyTangled = alreadyTangledIds.ToList();
					AchievementLog.Log("DemeoAchievements", $"Achievement: {parameters.achievement.Definition} piecesAlreadyTangled {string.Join(",", piecesAlreadyTangled)}");
					// Reads the live set of TangledEnemy pieces after the action has resolved, to
					// compare it with the snapshot taken when the bomb was used.
					IEnumerable<int> piecesCurrentlyTangled = (from p in parameters.context.PieceAndTurnController.GetPieces(PieceAndTurnController.SearchPiece.All, (Piece p) => p.HasEffectState(EffectStateType.TangledEnemy))
						select p.networkID).ToList();
					AchievementLog.Log("DemeoAchievements", $"Achievement: {parameters.achievement.Definition} piecesCurrentlyTangled {string.Join(",", piecesCurrentlyTangled)}");
					List<int> playerTangledIds = new List<int>();
					// The nested loops compute a set difference: current tangled IDs minus the
					// snapshot. Example: snapshot "4,9" with pieces 4, 9 and 12 now tangled gives
					// playerTangledIds [12].
					foreach (int tangledId in piecesCurrentlyTangled)
					{
						bool wasAlreadyTangled = false;
						foreach (int alreadyTangledId in piecesAlreadyTangled)
						{
							if (tangledId == alreadyTangledId)
							{
								wasAlreadyTangled = true;
								AchievementLog.Log("DemeoAchievements", $"Achievement: {parameters.achievement.Definition} pieceWasAlreadyTangled 1 {tangledId} {wasAlreadyTangled}");
								break;
							}
						}
						if (!wasAlreadyTangled)
						{
							playerTangledIds.Add(tangledId);
							AchievementLog.Log("DemeoAchievements", $"Achievement: {parameters.achievement.Definition} pieceWasAlreadyTangled 2 {tangledId} {wasAlreadyTangled}");
						}
					}
					// Merges in pieces credited by earlier bombs from the same account. Each one
					// is kept only if it still resolves, is still tangled and is not already
					// listed.
					string playerTangledState = parameters.achievementState.GetState(parameters.achievement, CreateKeyForCurrentPiece("PlayerTangledPieces", parameters), "");
					if (!string.IsNullOrEmpty(playerTangledState))
					{
						foreach (int storedId in playerTangledState.Split(",").Select((string s) => int.Parse(s)).ToList())
						{
							// Example: stored "7" with piece 7 still tangled turns [12] into [12,
							// 7]. If piece 7 is no longer tangled, it drops out of the list.
							if (parameters.context.PieceAndTurnController.TryGetPiece(storedId, out var outPiece, PieceAndTurnController.SearchPiece.All) && outPiece.HasEffectState(EffectStateType.TangledEnemy) && !playerTangledIds.Contains(storedId))
							{
								playerTangledIds.Add(storedId);
							}
						}
					}
					// The merged list replaces the stored one, so pieces whose tangle has ended
					// are removed from the credit list at each matching EndAction.
					parameters.achievementState.SetState(parameters.achievement, CreateKeyForCurrentPiece("PlayerTangledPieces", parameters), string.Join(",", playerTangledIds));
					AchievementLog.Log("DemeoAchievements", $"Achievement: {parameters.achievement.Definition} PlayerTangledPieces {string.Join(",", playerTangledIds)}");
					return HandlerAction.Continue;
				}
			},
			{
				SerializableEvent.Type.Ability,
				delegate(Achievement.SerializableEventHandlerParameters parameters)
				{
					// The attacker is identified as the piece whose turn it is, not by the event's
					// pieceId. Only Spider or GiantSpider turns are considered.
					Piece currentPiece = parameters.context.PieceAndTurnController.CurrentPiece;
					AchievementLog.Log("DemeoAchievements", $"Achievement: {parameters.achievement.Definition} CurrentPiece {currentPiece}");
					if (currentPiece.boardPieceId == BoardPieceId.Spider || currentPiece.boardPieceId == BoardPieceId.GiantSpider)
					{
						SerializableEventUseAbility serializableEventUseAbility = (SerializableEventUseAbility)parameters.serializableEvent;
						AchievementLog.Log("DemeoAchievements", $"Achievement: {parameters.achievement.Definition} serializableEventUseAbility.abilityKey {serializableEventUseAbility.abilityKey}");
						// Only the EnemyMelee ability counts as the spider's attack.
						if (serializableEventUseAbility.abilityKey == AbilityKey.EnemyMelee)
						{
							Piece pieceAtTarget = parameters.context.PieceAndTurnController.FindPieceWithPosition(serializableEventUseAbility.targetTile, PieceAndTurnController.SearchPiece.All);
							AchievementLog.Log("DemeoAchievements", $"Achievement: {parameters.achievement.Definition} pieceAtTarget {pieceAtTarget} is tangled {pieceAtTarget?.HasEffectState(EffectStateType.TangledEnemy)}");
							// The target must still carry TangledEnemy when the bite lands.
							if (pieceAtTarget != null && pieceAtTarget.HasEffectState(EffectStateType.TangledEnemy))
							{
								AchievementLog.Log("DemeoAchievements", $"Achievement: {parameters.achievement.Definition} pieceAtTarget.networkID {pieceAtTarget.networkID}");
								// Reads the local player's account key, so only pieces credited to
								// the local player's web bombs count, whichever spider bites them.
								string playerTangledPiecesString = parameters.achievementState.GetState(parameters.achievement, CreateKeyForAccountId("PlayerTangledPieces", PlayerHub.GetAccountIDForPlayer(PlayerHub.MyPlayerID)), null);
								if (!string.IsNullOrEmpty(playerTangledPiecesString))
								{
									AchievementLog.Log("DemeoAchievements", $"Achievement: {parameters.achievement.Definition} playerTangledPiecesString {playerTangledPiecesString}");
									// The stored string is parsed on each check. Example: "12,7"
									// with a target networkID of 7 unlocks.
									if (playerTangledPiecesString.Split(",").Select((string s) => int.Parse(s)).Contains(pieceAtTarget.networkID))
									{
										parameters.context.AchievementController.UnlockAchievement(parameters.achievement);
										return HandlerAction.Continue;
									}
								}
							}
						}
					}
					return HandlerAction.Continue;
				}
			}
		}));
		// MMMONSTERKILL is a single-event check: at least seven Team.Two pieces in one PieceDied
		// event, on the local player's turn.
		achievements.Add(new Achievement(AchievementDefinition.CreateBasic(new AchievementId(10603), "MMMONSTERKILL", 10), AchievementScope.Scope.TrainingArea, null, new List<SerializableEvent.Type>
		{
			SerializableEvent.Type.PieceDied
		}, new Dictionary<SerializableEvent.Type, Achievement.SerializableEventHandler>
		{
			{
				SerializableEvent.Type.PieceDied,
				delegate(Achievement.SerializableEventHandlerParameters parameters)
				{
					// Team.Two pieces in this one event's dead list are counted. Example: six
					// Team.Two plus one piece of another team gives 6, so nothing unlocks. Kills
					// are not carried over between events.
					if (((SerializableEventPieceDied)parameters.serializableEvent).deadPieces.Count((int deadPieceId) => parameters.context.PieceAndTurnController.GetPiece(deadPieceId, PieceAndTurnController.SearchPiece.All).Team == Team.Two) >= 7 && IsCurrentPlayersTurn(parameters))
					{
						parameters.context.AchievementController.UnlockAchievement(parameters.achievement);
					}
					return HandlerAction.StopListening;
				}
			}
		}));
		// GuardianOrder is a party-composition check at EndGame through
		// AllHeroesOfTypeAndWonWithAtLeastThreeHeroes. SorcererGuild, ShadowStrike, HuntingParty,
		// Ensemble, WarlockCoven and BarbaricHorde follow the same pattern with a different hero
		// type.
		achievements.Add(new Achievement(AchievementDefinition.CreateBasic(new AchievementId(14201), "GuardianOrder", 16), AchievementScope.Scope.TrainingArea, null, new List<SerializableEvent.Type>
		{
			SerializableEvent.Type.EndGame
		}, new Dictionary<SerializableEvent.Type, Achievement.SerializableEventHandler>
		{
			{
				SerializableEvent.Type.EndGame,
				delegate(Achievement.SerializableEventHandlerParameters parameters)
				{
					if (AllHeroesOfTypeAndWonWithAtLeastThreeHeroes(parameters, BoardPieceId.HeroGuardian))
					{
						parameters.context.AchievementController.UnlockAchievement(parameters.achievement);
					}
					return HandlerAction.StopListening;
				}
			}
		}));
		// Behemoth is Floor-scoped. It counts kills credited to each SmiteWard, keyed by the
		// ward's networkID, and unlocks when one ward reaches 15.
		achievements.Add(new Achievement(AchievementDefinition.CreateBasic(new AchievementId(14202), "Behemoth", 17), AchievementScope.Scope.Floor, null, new List<SerializableEvent.Type>
		{
			SerializableEvent.Type.PieceDied
		}, new Dictionary<SerializableEvent.Type, Achievement.SerializableEventHandler>
		{
			{
				SerializableEvent.Type.PieceDied,
				delegate(Achievement.SerializableEventHandlerParameters parameters)
				{
					int[] deadPieces = ((SerializableEventPieceDied)parameters.serializableEvent).deadPieces;
					foreach (int pieceId in deadPieces)
					{
						// Each dead piece's LastAttackerPhotonID is resolved to a piece. The kill
						// counts only when that attacker still exists and is a SmiteWard.
						if (parameters.context.PieceAndTurnController.TryGetPiece(parameters.context.PieceAndTurnController.GetPiece(pieceId, PieceAndTurnController.SearchPiece.All).LastAttackerPhotonID, out var outPiece, PieceAndTurnController.SearchPiece.All) && outPiece.boardPieceId == BoardPieceId.SmiteWard)
						{
							// A separate counter for each ward means kills by two different wards
							// never add together.
							string key = $"{outPiece.networkID}";
							parameters.achievementState.AddStateInt(parameters.achievement, key, 1);
							// The test is equality, not at-least. The counter rises by 1 per kill,
							// so it meets 15 exactly once per ward, and later kills do not call
							// UnlockAchievement again. Example: ward 31 at 14 kills a piece,
							// reaches 15 and unlocks.
							if (parameters.achievementState.GetStateInt(parameters.achievement, key, 0) == 15)
							{
								parameters.context.AchievementController.UnlockAchievement(parameters.achievement);
							}
						}
					}
					return HandlerAction.Continue;
				}
			}
		}));
		achievements.Add(new Achievement(AchievementDefinition.CreateBasic(new AchievementId(14401), "SorcererGuild", 20), AchievementScope.Scope.TrainingArea, null, new List<SerializableEvent.Type>
		{
			SerializableEvent.Type.EndGame
		}, new Dictionary<SerializableEvent.Type, Achievement.SerializableEventHandler>
		{
			{
				SerializableEvent.Type.EndGame,
				delegate(Achievement.SerializableEventHandlerParameters parameters)
				{
					if (AllHeroesOfTypeAndWonWithAtLeastThreeHeroes(parameters, BoardPieceId.HeroSorcerer))
					{
						parameters.context.AchievementController.UnlockAchievement(parameters.achievement);
					}
					return HandlerAction.StopListening;
				}
			}
		}));
		// ShockAndAwe is Adventure-scoped. It counts, per piece ID, counter-damage attacks made
		// against a piece carrying Overcharge. A count of 10 on a piece owned by the local player
		// unlocks. The count is reset when that piece casts Overcharge, and removed at the end of
		// a HeroSorcerer turn without Overcharge.
		achievements.Add(new Achievement(AchievementDefinition.CreateBasic(new AchievementId(14402), "ShockAndAwe", 21), AchievementScope.Scope.Adventure, null, new List<SerializableEvent.Type>
		{
			SerializableEvent.Type.Ability
		}, new Dictionary<SerializableEvent.Type, Achievement.SerializableEventHandler>
		{
			{
				SerializableEvent.Type.Ability,
				delegate(Achievement.SerializableEventHandlerParameters parameters)
				{
					SerializableEventUseAbility abilityEvent = (SerializableEventUseAbility)parameters.serializableEvent;
					if (abilityEvent.abilityKey == AbilityKey.Overcharge)
					{
						string key = $"{abilityEvent.pieceId}";
						// Casting Overcharge sets the caster's counter to 0 under its bare
						// pieceId. Target counters use the same bare-ID keys, so this resets the
						// count that later grows when the caster is attacked.
						parameters.achievementState.SetStateInt(parameters.achievement, key, 0);
					}
					// The attack check runs for every ability event, including the Overcharge cast
					// itself.
					if (IsPieceAttackingWithOvercharge(out var target))
					{
						string targetKey = $"{target.networkID}";
						parameters.achievementState.AddStateInt(parameters.achievement, targetKey, 1);
						// -1 would mean AddStateInt left no entry. The handler then logs an error
						// and goes on, and -1 can never equal 10.
						int attackCount = parameters.achievementState.GetStateInt(parameters.achievement, targetKey, -1);
						if (attackCount == -1)
						{
							Prototyping.RG.LogError("[Achievement] ShockAndAwe - NumAttacks state not existing even though it should.");
						}
						// Equality with 10 is met once while increments of 1 pass it, until the
						// next reset. Ownership is checked on the target, not on the attacker.
						if (attackCount == 10 && parameters.context.PieceAndTurnController.PieceBelongsToMe(target.networkID))
						{
							parameters.context.AchievementController.UnlockAchievement(parameters.achievement);
						}
					}
					return HandlerAction.Continue;
					// The attacker comes from the event's pieceId, the ability definition from its
					// key, and the target from the tile. The result is true when CounterDamage
					// classes the exchange as Damage, the target has Overcharge, and the two
					// pieces' UncharmedBaseTeam differ, so charmed pieces are judged by their
					// original side.
					bool IsPieceAttackingWithOvercharge(out Piece outTarget)
					{
						Piece piece = parameters.context.PieceAndTurnController.GetPiece(abilityEvent.pieceId, PieceAndTurnController.SearchPiece.All);
						Ability ability = AbilityFactory.GetAbility(abilityEvent.abilityKey);
						outTarget = parameters.context.PieceAndTurnController.FindPieceWithPosition(abilityEvent.targetTile, PieceAndTurnController.SearchPiece.All);
						(CounterDamage.CounterDamageType, int) counterDamage = CounterDamage.GetCounterDamage(ability.damageTags, piece, outTarget, parameters.context.BoardModel);
						if (counterDamage.Item1 == CounterDamage.CounterDamageType.Damage && outTarget.effectSink.HasEffectState(EffectStateType.Overcharge) && piece.UncharmedBaseTeam != outTarget.UncharmedBaseTeam)
						{
							return true;
						}
						return false;
					}
				}
			},
			{
				SerializableEvent.Type.EndTurn,
				delegate(Achievement.SerializableEventHandlerParameters parameters)
				{
					// The null-conditional operator makes a null current piece fail the
					// HeroSorcerer test instead of throwing.
					Piece currentPiece = parameters.context.PieceAndTurnController.CurrentPiece;
					if (currentPiece?.boardPieceId == BoardPieceId.HeroSorcerer && !currentPiece.effectSink.HasEffectState(EffectStateType.Overcharge))
					{
						// The counter removed is keyed by the EndTurn event's pieceId, the same
						// bare-ID form used by the Ability handler.
						string key = $"{parameters.serializableEvent.pieceId}";
						parameters.achievementState.RemoveState(parameters.achievement, key);
					}
					return HandlerAction.Continue;
				}
			}
		}));
		// ShadowStrike is the HeroRogue version of the EndGame party-composition check.
		achievements.Add(new Achievement(AchievementDefinition.CreateBasic(new AchievementId(14001), "ShadowStrike", 11), AchievementScope.Scope.TrainingArea, null, new List<SerializableEvent.Type>
		{
			SerializableEvent.Type.EndGame
		}, new Dictionary<SerializableEvent.Type, Achievement.SerializableEventHandler>
		{
			{
				SerializableEvent.Type.EndGame,
				delegate(Achievement.SerializableEventHandlerParameters parameters)
				{
					if (AllHeroesOfTypeAndWonWithAtLeastThreeHeroes(parameters, BoardPieceId.HeroRogue))
					{
						parameters.context.AchievementController.UnlockAchievement(parameters.achievement);
					}
					return HandlerAction.StopListening;
				}
			}
		}));
		// InPlainSight uses Floor for both scopes. GoToNextLevel records the rogues, Sneak removes
		// the rogue who used it, and at the end of a Regular or Boss level a remaining rogue owned
		// by the local player unlocks.
		achievements.Add(new Achievement(AchievementDefinition.CreateBasic(new AchievementId(14002), "InPlainSight", 12), AchievementScope.Scope.Floor, AchievementScope.Scope.Floor, new List<SerializableEvent.Type>
		{
			SerializableEvent.Type.GoToNextLevel
		}, new Dictionary<SerializableEvent.Type, Achievement.SerializableEventHandler>
		{
			{
				SerializableEvent.Type.GoToNextLevel,
				delegate(Achievement.SerializableEventHandlerParameters parameters)
				{
					// The parameterless GetPlayerPieces is used, and ownership is checked only
					// later at EndLevel with PieceBelongsToMe.
					int assassinCount = 0;
					foreach (Piece playerPiece in parameters.context.PieceAndTurnController.GetPlayerPieces())
					{
						if (playerPiece.boardPieceId == BoardPieceId.HeroRogue)
						{
							// Each rogue ID is stored under its slot index. Example: rogues 12 and
							// 30 give "0"=12, "1"=30, and "numAssassins"=2.
							parameters.achievementState.SetStateInt(parameters.achievement, $"{assassinCount}", playerPiece.networkID);
							assassinCount++;
						}
					}
					parameters.achievementState.SetStateInt(parameters.achievement, "numAssassins", assassinCount);
					return HandlerAction.Continue;
				}
			},
			{
				SerializableEvent.Type.OnAbilityUsed,
				delegate(Achievement.SerializableEventHandlerParameters parameters)
				{
					// Only Sneak disqualifies a rogue. Other abilities leave the slots unchanged.
					if (((SerializableEventOnAbilityUsed)parameters.serializableEvent).AbilityKey == AbilityKey.Sneak)
					{
						int assassinCount = parameters.achievementState.GetStateInt(parameters.achievement, "numAssassins", 0);
						for (int j = 0; j < assassinCount; j++)
						{
							if (parameters.achievementState.GetStateInt(parameters.achievement, $"{j}", 0) == parameters.serializableEvent.pieceId)
							{
								// The slot is removed but numAssassins is not lowered, so later
								// loops still visit the removed index and read the 0 default.
								parameters.achievementState.RemoveState(parameters.achievement, $"{j}");
							}
						}
					}
					return HandlerAction.Continue;
				}
			},
			{
				SerializableEvent.Type.EndLevel,
				delegate(Achievement.SerializableEventHandlerParameters parameters)
				{
					LevelDefinition.LevelType currentLevelType = parameters.context.LevelManager.GetCurrentLevelType();
					// Levels of other types skip the check but still return Continue.
					if (currentLevelType == LevelDefinition.LevelType.Regular || currentLevelType == LevelDefinition.LevelType.Boss)
					{
						int assassinCount = parameters.achievementState.GetStateInt(parameters.achievement, "numAssassins", 0);
						for (int i = 0; i < assassinCount; i++)
						{
							int assassinPieceId = parameters.achievementState.GetStateInt(parameters.achievement, $"{i}", 0);
							// Every remaining slot that resolves to a piece owned by the local
							// player calls UnlockAchievement, so two qualifying rogues make two
							// calls.
							if (parameters.context.PieceAndTurnController.TryGetPiece(assassinPieceId, out var outPiece, PieceAndTurnController.SearchPiece.All) && parameters.context.PieceAndTurnController.PieceBelongsToMe(outPiece.networkID))
							{
								parameters.context.AchievementController.UnlockAchievement(parameters.achievement);
							}
						}
					}
					return HandlerAction.Continue;
				}
			}
		}));
		// Mousetrap is Room-scoped. A ProximityMine death sets a flag, and a later PieceDied event
		// that includes any rat type unlocks.
		achievements.Add(new Achievement(AchievementDefinition.CreateBasic(new AchievementId(14003), "Mousetrap", 13), AchievementScope.Scope.Room, null, new List<SerializableEvent.Type>
		{
			SerializableEvent.Type.PieceDied
		}, new Dictionary<SerializableEvent.Type, Achievement.SerializableEventHandler>
		{
			{
				SerializableEvent.Type.PieceDied,
				delegate(Achievement.SerializableEventHandlerParameters parameters)
				{
					SerializableEventPieceDied serializableEventPieceDied = (SerializableEventPieceDied)parameters.serializableEvent;
					// When the mine is in the dead list, the handler returns right after setting
					// the flag. Rats dying in that same event are not checked, so they must die in
					// a later PieceDied event within the room.
					if (serializableEventPieceDied.deadPieces.Any((int pieceId) => parameters.context.PieceAndTurnController.GetPiece(pieceId, PieceAndTurnController.SearchPiece.All).boardPieceId == BoardPieceId.ProximityMine))
					{
						parameters.achievementState.SetStateBool(parameters.achievement, "ProximityMineExploded", value: true);
						return HandlerAction.Continue;
					}
					// The flag defaults to false, so rat deaths before any mine death fall through
					// to StopListening.
					if (parameters.achievementState.GetStateBool(parameters.achievement, "ProximityMineExploded", defaultValue: false) && serializableEventPieceDied.deadPieces.Any(delegate(int pieceId)
					{
						BoardPieceId boardPieceId = parameters.context.PieceAndTurnController.GetPiece(pieceId, PieceAndTurnController.SearchPiece.All).boardPieceId;
						// Rats here are the rat family only: Rat, PoisonousRat, ScabRat and
						// RatKing. Spiders do not count, unlike in Exterminator.
						return boardPieceId == BoardPieceId.Rat || boardPieceId == BoardPieceId.PoisonousRat || boardPieceId == BoardPieceId.ScabRat || boardPieceId == BoardPieceId.RatKing;
					}))
					{
						parameters.context.AchievementController.UnlockAchievement(parameters.achievement);
						return HandlerAction.Continue;
					}
					// A PieceDied event with no mine, or with no rats after the flag is set,
					// returns StopListening.
					return HandlerAction.StopListening;
				}
			}
		}));
		// HuntingParty is the HeroHunter version of the EndGame party-composition check.
		achievements.Add(new Achievement(AchievementDefinition.CreateBasic(new AchievementId(14301), "HuntingParty", 18), AchievementScope.Scope.TrainingArea, null, new List<SerializableEvent.Type>
		{
			SerializableEvent.Type.EndGame
		}, new Dictionary<SerializableEvent.Type, Achievement.SerializableEventHandler>
		{
			{
				SerializableEvent.Type.EndGame,
				delegate(Achievement.SerializableEventHandlerParameters parameters)
				{
					if (AllHeroesOfTypeAndWonWithAtLeastThreeHeroes(parameters, BoardPieceId.HeroHunter))
					{
						parameters.context.AchievementController.UnlockAchievement(parameters.achievement);
					}
					return HandlerAction.StopListening;
				}
			}
		}));
		// ArrowsDontGrowOnTrees uses Floor for both scopes. GoToNextLevel records the hunters as
		// comma-joined IDs, and any Arrow, PoisonedTip or HailOfArrows removes the hunter who used
		// it. At the end of a Regular or Boss level, a remaining hunter owned by the local player
		// unlocks.
		achievements.Add(new Achievement(AchievementDefinition.CreateBasic(new AchievementId(14302), "ArrowsDontGrowOnTrees", 19), AchievementScope.Scope.Floor, AchievementScope.Scope.Floor, new List<SerializableEvent.Type>
		{
			SerializableEvent.Type.GoToNextLevel
		}, new Dictionary<SerializableEvent.Type, Achievement.SerializableEventHandler>
		{
			{
				SerializableEvent.Type.GoToNextLevel,
				delegate(Achievement.SerializableEventHandlerParameters parameters)
				{
					List<int> hunterPieceIds = new List<int>();
					foreach (Piece playerPiece in parameters.context.PieceAndTurnController.GetPlayerPieces())
					{
						if (playerPiece.boardPieceId == BoardPieceId.HeroHunter)
						{
							hunterPieceIds.Add(playerPiece.networkID);
						}
					}
					// Stored as a comma-joined string such as "5,8". Each GoToNextLevel overwrites
					// it with a new list.
					parameters.achievementState.SetState(parameters.achievement, "hunterPieceIds", string.Join(",", hunterPieceIds));
					return HandlerAction.Continue;
				}
			},
			{
				SerializableEvent.Type.Ability,
				delegate(Achievement.SerializableEventHandlerParameters parameters)
				{
					AbilityKey abilityKey = ((SerializableEventUseAbility)parameters.serializableEvent).abilityKey;
					// Only these three bow abilities disqualify a hunter. Other abilities leave
					// the list as it is.
					if (abilityKey == AbilityKey.Arrow || abilityKey == AbilityKey.PoisonedTip || abilityKey == AbilityKey.HailOfArrows)
					{
						string hunterPieceIdsState = parameters.achievementState.GetState(parameters.achievement, "hunterPieceIds", "");
						if (!string.IsNullOrEmpty(hunterPieceIdsState))
						{
							string[] pieceIdsArray = hunterPieceIdsState.Split(",");
							string currentPieceId = $"{parameters.serializableEvent.pieceId}";
							// IDs are compared as strings, so the event's pieceId is formatted the
							// same way as the stored IDs.
							if (pieceIdsArray.Contains(currentPieceId))
							{
								// Rebuilds the list without the hunter who fired. Example: "5,8"
								// when hunter 5 fires Arrow becomes "8"; if hunter 8 then fires,
								// it becomes "".
								string remainingHunterPieceIds = string.Join(",", from pieceId in pieceIdsArray
									where pieceId != currentPieceId
									select pieceId);
								parameters.achievementState.SetState(parameters.achievement, "hunterPieceIds", remainingHunterPieceIds);
							}
						}
					}
					return HandlerAction.Continue;
				}
			},
			{
				SerializableEvent.Type.EndLevel,
				delegate(Achievement.SerializableEventHandlerParameters parameters)
				{
					LevelDefinition.LevelType currentLevelType = parameters.context.LevelManager.GetCurrentLevelType();
					if (currentLevelType == LevelDefinition.LevelType.Regular || currentLevelType == LevelDefinition.LevelType.Boss)
					{
						string state = parameters.achievementState.GetState(parameters.achievement, "hunterPieceIds", "");
						// An empty list means every hunter fired, and the check is skipped.
						if (!string.IsNullOrEmpty(state))
						{
							foreach (string s in state.Split(","))
							{
								int pieceId = int.Parse(s);
								if (parameters.context.PieceAndTurnController.TryGetPiece(pieceId, out var hunterPiece, PieceAndTurnController.SearchPiece.All) && parameters.context.PieceAndTurnController.PieceBelongsToMe(hunterPiece.networkID))
								{
									// One call is made per remaining hunter owned by the local
									// player, so it may run more than once.
									parameters.context.AchievementController.UnlockAchievement(parameters.achievement);
								}
							}
						}
					}
					return HandlerAction.Continue;
				}
			}
		}));
		// Ensemble is the HeroBard version of the EndGame party-composition check.
		achievements.Add(new Achievement(AchievementDefinition.CreateBasic(new AchievementId(14101), "Ensemble", 14), AchievementScope.Scope.TrainingArea, null, new List<SerializableEvent.Type>
		{
			SerializableEvent.Type.EndGame
		}, new Dictionary<SerializableEvent.Type, Achievement.SerializableEventHandler>
		{
			{
				SerializableEvent.Type.EndGame,
				delegate(Achievement.SerializableEventHandlerParameters parameters)
				{
					if (AllHeroesOfTypeAndWonWithAtLeastThreeHeroes(parameters, BoardPieceId.HeroBard))
					{
						parameters.context.AchievementController.UnlockAchievement(parameters.achievement);
					}
					return HandlerAction.StopListening;
				}
			}
		}));
		// StandingOvation is Room-scoped. SongOfRecovery takes a snapshot of the downed player
		// pieces. The EndAction of a local player's piece then counts how many of them are no
		// longer downed, and two or more unlock.
		achievements.Add(new Achievement(AchievementDefinition.CreateBasic(new AchievementId(14102), "StandingOvation", 15), AchievementScope.Scope.Room, null, new List<SerializableEvent.Type>
		{
			SerializableEvent.Type.Ability
		}, new Dictionary<SerializableEvent.Type, Achievement.SerializableEventHandler>
		{
			{
				SerializableEvent.Type.Ability,
				delegate(Achievement.SerializableEventHandlerParameters parameters)
				{
					if (((SerializableEventUseAbility)parameters.serializableEvent).abilityKey == AbilityKey.SongOfRecovery)
					{
						// Any player piece that IsDowned reports as downed at the moment of the
						// song goes into the snapshot.
						IEnumerable<string> downedHeroIds = from piece in parameters.context.PieceAndTurnController.GetPlayerPieces()
							where piece.IsDowned()
							select $"{piece.networkID}";
						string downedHeroes = string.Join(",", downedHeroIds);
						// Each SongOfRecovery overwrites the snapshot. Other abilities return
						// Continue without touching it.
						parameters.achievementState.SetState(parameters.achievement, "DownedHeroes", downedHeroes);
					}
					return HandlerAction.Continue;
				}
			},
			{
				SerializableEvent.Type.EndAction,
				delegate(Achievement.SerializableEventHandlerParameters parameters)
				{
					// An EndAction for a piece the local player does not own returns StopListening
					// before any comparison.
					if (!parameters.context.PieceAndTurnController.PieceBelongsToMe(parameters.serializableEvent.pieceId))
					{
						return HandlerAction.StopListening;
					}
					string state = parameters.achievementState.GetState(parameters.achievement, "DownedHeroes", null);
					// Without a snapshot (null default) nothing is compared, and the handler still
					// returns StopListening.
					if (state != null)
					{
						string[] oldDownedHeroes = state.Split(",");
						string[] downedHeroes = (from piece in parameters.context.PieceAndTurnController.GetPlayerPieces()
							where piece.IsDowned()
							select $"{piece.networkID}").ToArray();
						int revivedHeroCount = 0;
						// IDs are compared as strings. Example: snapshot "3,6,9" with only piece 9
						// still downed gives revivedHeroCount 2, which unlocks.
						foreach (string oldDownedHero in oldDownedHeroes)
						{
							if (!downedHeroes.Contains(oldDownedHero))
							{
								revivedHeroCount++;
							}
						}
						if (revivedHeroCount >= 2)
						{
							parameters.context.AchievementController.UnlockAchievement(parameters.achievement);
						}
					}
					return HandlerAction.StopListening;
				}
			}
		}));
		// WarlockCoven is the HeroWarlock version of the EndGame party-composition check.
		achievements.Add(new Achievement(AchievementDefinition.CreateBasic(new AchievementId(14501), "WarlockCoven", 22), AchievementScope.Scope.TrainingArea, null, new List<SerializableEvent.Type>
		{
			SerializableEvent.Type.EndGame
		}, new Dictionary<SerializableEvent.Type, Achievement.SerializableEventHandler>
		{
			{
				SerializableEvent.Type.EndGame,
				delegate(Achievement.SerializableEventHandlerParameters parameters)
				{
					if (AllHeroesOfTypeAndWonWithAtLeastThreeHeroes(parameters, BoardPieceId.HeroWarlock))
					{
						parameters.context.AchievementController.UnlockAchievement(parameters.achievement);
					}
					return HandlerAction.StopListening;
				}
			}
		}));
		// FeralExperience checks on every EndAction. It picks a minion: the current piece if it is
		// a WarlockMinion, or the minion of the current HeroWarlock when the local player owns
		// that warlock. It unlocks when the minion has MinionLevelBoost and its AI memory's
		// AssociatedPiece belongs to the local player.
		achievements.Add(new Achievement(AchievementDefinition.CreateBasic(new AchievementId(14503), "FeralExperience", 23), AchievementScope.Scope.TrainingArea, null, new List<SerializableEvent.Type>
		{
			SerializableEvent.Type.EndAction
		}, new Dictionary<SerializableEvent.Type, Achievement.SerializableEventHandler>
		{
			{
				SerializableEvent.Type.EndAction,
				delegate(Achievement.SerializableEventHandlerParameters parameters)
				{
					PieceAndTurnController pieceAndTurnController = parameters.context.PieceAndTurnController;
					Piece currentPiece = pieceAndTurnController.CurrentPiece;
					Piece piece = null;
					if (currentPiece.boardPieceId == BoardPieceId.WarlockMinion)
					{
						piece = currentPiece;
					}
					else if (currentPiece.boardPieceId == BoardPieceId.HeroWarlock && pieceAndTurnController.PieceBelongsToMe(currentPiece.networkID))
					{
						// GetMinionForPiece looks up the minion linked to the warlock's networkID.
						// A null result fails the check below.
						piece = pieceAndTurnController.GetMinionForPiece(currentPiece.networkID);
					}
					// For a minion acting on its own turn, ownership is settled only through
					// AssociatedPiece, because the minion branch does not call PieceBelongsToMe on
					// the minion itself.
					if (piece != null && piece.effectSink.HasEffectState(EffectStateType.MinionLevelBoost) && pieceAndTurnController.PieceBelongsToMe(piece.pieceAI.memory.AssociatedPiece))
					{
						parameters.context.AchievementController.UnlockAchievement(parameters.achievement);
					}
					return HandlerAction.StopListening;
				}
			}
		}));
		// BarbaricHorde is the HeroBarbarian version of the EndGame party-composition check.
		achievements.Add(new Achievement(AchievementDefinition.CreateBasic(new AchievementId(14601), "BarbaricHorde", 24), AchievementScope.Scope.TrainingArea, null, new List<SerializableEvent.Type>
		{
			SerializableEvent.Type.EndGame
		}, new Dictionary<SerializableEvent.Type, Achievement.SerializableEventHandler>
		{
			{
				SerializableEvent.Type.EndGame,
				delegate(Achievement.SerializableEventHandlerParameters parameters)
				{
					if (AllHeroesOfTypeAndWonWithAtLeastThreeHeroes(parameters, BoardPieceId.HeroBarbarian))
					{
						parameters.context.AchievementController.UnlockAchievement(parameters.achievement);
					}
					return HandlerAction.StopListening;
				}
			}
		}));
		// IntoTheLight is Room-scoped. An exploding lamp of any of the five kinds is followed by a
		// single PieceDied event with at least six Team.Two deaths on the local player's turn.
		achievements.Add(new Achievement(AchievementDefinition.CreateBasic(new AchievementId(14602), "IntoTheLight", 34), AchievementScope.Scope.Room, null, new List<SerializableEvent.Type>
		{
			SerializableEvent.Type.Ability
		}, new Dictionary<SerializableEvent.Type, Achievement.SerializableEventHandler>
		{
			{
				SerializableEvent.Type.Ability,
				delegate(Achievement.SerializableEventHandlerParameters parameters)
				{
					SerializableEventUseAbility serializableEventUseAbility = (SerializableEventUseAbility)parameters.serializableEvent;
					// All five lamp keys return Continue, and any other ability returns
					// StopListening.
					if (serializableEventUseAbility.abilityKey == AbilityKey.ExplodingOilLamp || serializableEventUseAbility.abilityKey == AbilityKey.ExplodingIceLamp || serializableEventUseAbility.abilityKey == AbilityKey.ExplodingGasLamp || serializableEventUseAbility.abilityKey == AbilityKey.ExplodingVortexLamp || serializableEventUseAbility.abilityKey == AbilityKey.ExplodingWaterLamp)
					{
						return HandlerAction.Continue;
					}
					return HandlerAction.StopListening;
				}
			},
			{
				SerializableEvent.Type.PieceDied,
				delegate(Achievement.SerializableEventHandlerParameters parameters)
				{
					int[] deadPieces = ((SerializableEventPieceDied)parameters.serializableEvent).deadPieces;
					int deadEnemyCount = 0;
					foreach (int pieceId in deadPieces)
					{
						Piece deadPiece = parameters.context.PieceAndTurnController.GetPiece(pieceId, PieceAndTurnController.SearchPiece.All);
						// A dead ID that resolves to null is skipped here rather than
						// dereferenced.
						if (deadPiece != null && deadPiece.Team == Team.Two)
						{
							deadEnemyCount++;
						}
					}
					// Example: six Team.Two deaths in one event on the local turn unlock; five do
					// not. Every path then returns StopListening.
					if (deadEnemyCount >= 6 && IsCurrentPlayersTurn(parameters))
					{
						parameters.context.AchievementController.UnlockAchievement(parameters.achievement);
					}
					return HandlerAction.StopListening;
				}
			}
		}));
		// GetOverHere is Turn-scoped. A piece is grappled, then an ability event with key None
		// targets that same piece, then that piece dies. Every stored value is keyed by the
		// current piece's account.
		achievements.Add(new Achievement(AchievementDefinition.CreateBasic(new AchievementId(14603), "GetOverHere", 25), AchievementScope.Scope.Turn, null, new List<SerializableEvent.Type>
		{
			SerializableEvent.Type.Ability
		}, new Dictionary<SerializableEvent.Type, Achievement.SerializableEventHandler>
		{
			{
				SerializableEvent.Type.Ability,
				delegate(Achievement.SerializableEventHandlerParameters parameters)
				{
					SerializableEventUseAbility serializableEventUseAbility = (SerializableEventUseAbility)parameters.serializableEvent;
					if (serializableEventUseAbility.abilityKey == AbilityKey.Grapple)
					{
						Piece grappledPiece = parameters.context.PieceAndTurnController.FindPieceWithPosition(serializableEventUseAbility.targetTile, PieceAndTurnController.SearchPiece.All);
						if (grappledPiece != null)
						{
							// Stores the grappled piece's ID. A grapple on an empty tile stores
							// nothing and falls through to the None check, which fails for a
							// Grapple key.
							parameters.achievementState.SetStateInt(parameters.achievement, CreateKeyForCurrentPiece("PlayerGrappledEnemy", parameters), grappledPiece.networkID);
							return HandlerAction.Continue;
						}
					}
					if (serializableEventUseAbility.abilityKey == AbilityKey.None)
					{
						Piece targetPiece = parameters.context.PieceAndTurnController.FindPieceWithPosition(serializableEventUseAbility.targetTile, PieceAndTurnController.SearchPiece.All);
						// -1 is the default when no grapple was recorded this turn.
						int grappledEnemyId = parameters.achievementState.GetStateInt(parameters.achievement, CreateKeyForCurrentPiece("PlayerGrappledEnemy", parameters), -1);
						// Only a None-key event on the grappled piece is recorded as
						// PlayerMeleeEnemy. An event on any other piece falls through to
						// StopListening.
						if (targetPiece != null && targetPiece.networkID == grappledEnemyId)
						{
							parameters.achievementState.SetStateInt(parameters.achievement, CreateKeyForCurrentPiece("PlayerMeleeEnemy", parameters), targetPiece.networkID);
							return HandlerAction.Continue;
						}
					}
					return HandlerAction.StopListening;
				}
			},
			{
				SerializableEvent.Type.PieceDied,
				delegate(Achievement.SerializableEventHandlerParameters parameters)
				{
					SerializableEventPieceDied serializableEventPieceDied = (SerializableEventPieceDied)parameters.serializableEvent;
					int grappledEnemyId = parameters.achievementState.GetStateInt(parameters.achievement, CreateKeyForCurrentPiece("PlayerGrappledEnemy", parameters), -1);
					int meleeEnemyId = parameters.achievementState.GetStateInt(parameters.achievement, CreateKeyForCurrentPiece("PlayerMeleeEnemy", parameters), -1);
					// Both stored IDs must match, and the grappled piece must be in the dead list.
					// Example: grappled 55, None-target 55, dead [55] unlocks on the local turn;
					// if the None event never targeted 55, the melee ID stays at its default and
					// the check fails.
					if (serializableEventPieceDied.deadPieces.Contains(grappledEnemyId) && grappledEnemyId == meleeEnemyId && IsCurrentPlayersTurn(parameters))
					{
						parameters.context.AchievementController.UnlockAchievement(parameters.achievement);
					}
					return HandlerAction.StopListening;
				}
			}
		}));
		// Lifeline is Turn-scoped. A Grapple on a downed player piece sets a flag under the
		// current piece's account key. A later Revive, HealingPotion or Rejuvenation on the local
		// player's turn then unlocks. The target of the healing ability is not checked.
		achievements.Add(new Achievement(AchievementDefinition.CreateBasic(new AchievementId(14604), "Lifeline", 35), AchievementScope.Scope.Turn, null, new List<SerializableEvent.Type>
		{
			SerializableEvent.Type.Ability
		}, new Dictionary<SerializableEvent.Type, Achievement.SerializableEventHandler>
		{
			{
				SerializableEvent.Type.Ability,
				delegate(Achievement.SerializableEventHandlerParameters parameters)
				{
					SerializableEventUseAbility serializableEventUseAbility = (SerializableEventUseAbility)parameters.serializableEvent;
					if (serializableEventUseAbility.abilityKey == AbilityKey.Grapple)
					{
						Piece grappledPiece = parameters.context.PieceAndTurnController.FindPieceWithPosition(serializableEventUseAbility.targetTile, PieceAndTurnController.SearchPiece.All);
						// The grappled piece must be both a player piece and downed. A grapple on
						// anything else falls through and returns StopListening.
						if (grappledPiece != null && grappledPiece.IsPlayer() && grappledPiece.IsDowned())
						{
							parameters.achievementState.SetStateBool(parameters.achievement, CreateKeyForCurrentPiece("GrappledDownedPlayer", parameters), value: true);
							return HandlerAction.Continue;
						}
					}
					if (serializableEventUseAbility.abilityKey == AbilityKey.Revive || serializableEventUseAbility.abilityKey == AbilityKey.HealingPotion || serializableEventUseAbility.abilityKey == AbilityKey.Rejuvenation)
					{
						// The flag defaults to false, so a healing ability without a prior
						// qualifying grapple does nothing.
						if (parameters.achievementState.GetStateBool(parameters.achievement, CreateKeyForCurrentPiece("GrappledDownedPlayer", parameters), defaultValue: false) && IsCurrentPlayersTurn(parameters))
						{
							parameters.context.AchievementController.UnlockAchievement(parameters.achievement);
						}
					}
					// Every path except a qualifying grapple returns StopListening, including the
					// healing call that unlocked.
					return HandlerAction.StopListening;
				}
			}
		}));
		// ElvenQueen is one of the boss-defeat checks, which read the killed boss straight from
		// the end-sequence event. RatKing, SerpentLord and MadElvenKing work the same way, while
		// MotherCy accepts either of two bosses.
		achievements.Add(new Achievement(AchievementDefinition.CreateBasic(new AchievementId(17001), "ElvenQueen", 26), AchievementScope.Scope.TrainingArea, null, new List<SerializableEvent.Type>
		{
			SerializableEvent.Type.PlayEndGameSequence
		}, new Dictionary<SerializableEvent.Type, Achievement.SerializableEventHandler>
		{
			{
				SerializableEvent.Type.PlayEndGameSequence,
				delegate(Achievement.SerializableEventHandlerParameters parameters)
				{
					if (DefeatedRequiredBoss((SerializableEventPlayEndSequence)parameters.serializableEvent, BoardPieceId.ElvenQueen))
					{
						parameters.context.AchievementController.UnlockAchievement(parameters.achievement);
					}
					return HandlerAction.StopListening;
				}
			}
		}));
		// RatKing unlocks when the end sequence reports BoardPieceId.RatKing as the killed boss.
		achievements.Add(new Achievement(AchievementDefinition.CreateBasic(new AchievementId(17101), "RatKing", 27), AchievementScope.Scope.TrainingArea, null, new List<SerializableEvent.Type>
		{
			SerializableEvent.Type.PlayEndGameSequence
		}, new Dictionary<SerializableEvent.Type, Achievement.SerializableEventHandler>
		{
			{
				SerializableEvent.Type.PlayEndGameSequence,
				delegate(Achievement.SerializableEventHandlerParameters parameters)
				{
					if (DefeatedRequiredBoss((SerializableEventPlayEndSequence)parameters.serializableEvent, BoardPieceId.RatKing))
					{
						parameters.context.AchievementController.UnlockAchievement(parameters.achievement);
					}
					return HandlerAction.StopListening;
				}
			}
		}));
		// FearOfTheDark uses Floor for both scopes and is tracked only when moving into level
		// index 3 of a RatKing sequence. A Torch used on that level marks the achievement not
		// obtainable, and EndLevel there unlocks.
		achievements.Add(new Achievement(AchievementDefinition.CreateBasic(new AchievementId(17102), "FearOfTheDark", 28), AchievementScope.Scope.Floor, AchievementScope.Scope.Floor, new List<SerializableEvent.Type>
		{
			SerializableEvent.Type.GoToNextLevel
		}, new Dictionary<SerializableEvent.Type, Achievement.SerializableEventHandler>
		{
			{
				SerializableEvent.Type.GoToNextLevel,
				delegate(Achievement.SerializableEventHandlerParameters parameters)
				{
					LevelSequence levelSequence = parameters.context.LevelManager.GetLevelSequence();
					AchievementLog.Log("DemeoAchievements", $"Achievement: {parameters.achievement.Definition} 1 (GoToNextLevel) GameType = {levelSequence?.gameType} and LevelIndex = {levelSequence?.CurrentLevelIndex}");
					// CurrentLevelIndex + 1 is the index being entered. Example: index 2 gives 3,
					// so Continue; index 1 gives 2, so StopListening. The null check comes first
					// because the logging above already allows a null sequence.
					if (levelSequence != null && levelSequence.gameType == LevelSequence.GameType.RatKing && levelSequence.CurrentLevelIndex + 1 == 3)
					{
						AchievementLog.Log("DemeoAchievements", $"Achievement: {parameters.achievement.Definition} 2 (GoToNextLevel) GameType = {levelSequence.gameType} and (Next)LevelIndex = {levelSequence.CurrentLevelIndex + 1}");
						return HandlerAction.Continue;
					}
					return HandlerAction.StopListening;
				}
			},
			{
				SerializableEvent.Type.Ability,
				delegate(Achievement.SerializableEventHandlerParameters parameters)
				{
					LevelSequence levelSequence = parameters.context.LevelManager.GetLevelSequence();
					AchievementLog.Log("DemeoAchievements", $"Achievement: {parameters.achievement.Definition} 1 (Ability) GameType = {levelSequence?.gameType} and LevelIndex = {levelSequence?.CurrentLevelIndex}");
					// This compares against the current index, since by now the level at index 3
					// is the one being played.
					if (levelSequence != null && levelSequence.gameType == LevelSequence.GameType.RatKing && levelSequence.CurrentLevelIndex == 3)
					{
						SerializableEventUseAbility serializableEventUseAbility = (SerializableEventUseAbility)parameters.serializableEvent;
						AchievementLog.Log("DemeoAchievements", $"Achievement: {parameters.achievement.Definition} 2 (Ability) GameType = {levelSequence.gameType} and LevelIndex = {levelSequence.CurrentLevelIndex}");
						if (serializableEventUseAbility.abilityKey == AbilityKey.Torch)
						{
							AchievementLog.Log("DemeoAchievements", $"Achievement: {parameters.achievement.Definition} AbilityKey = {serializableEventUseAbility.abilityKey}");
							// A Torch here calls SetObtainable with false and returns
							// StopListening instead of unlocking. Other abilities, or any ability
							// on another level, return Continue.
							parameters.achievementState.SetObtainable(parameters.achievement, state: false);
							return HandlerAction.StopListening;
						}
					}
					return HandlerAction.Continue;
				}
			},
			{
				SerializableEvent.Type.EndLevel,
				delegate(Achievement.SerializableEventHandlerParameters parameters)
				{
					LevelSequence levelSequence = parameters.context.LevelManager.GetLevelSequence();
					AchievementLog.Log("DemeoAchievements", $"Achievement: {parameters.achievement.Definition} 1 (EndLevel) GameType = {levelSequence?.gameType} and LevelIndex = {levelSequence?.CurrentLevelIndex}");
					// The handler does not read the obtainable flag itself. It calls
					// UnlockAchievement whenever the sequence type and level index match.
					if (levelSequence != null && levelSequence.gameType == LevelSequence.GameType.RatKing && levelSequence.CurrentLevelIndex == 3)
					{
						AchievementLog.Log("DemeoAchievements", $"Achievement: {parameters.achievement.Definition} 2 (EndLevel) GameType = {levelSequence.gameType} and LevelIndex = {levelSequence.CurrentLevelIndex}");
						parameters.context.AchievementController.UnlockAchievement(parameters.achievement);
					}
					return HandlerAction.StopListening;
				}
			}
		}));
		// MotherCy accepts either MotherCy or RootLord as the killed boss, through two
		// DefeatedRequiredBoss calls.
		achievements.Add(new Achievement(AchievementDefinition.CreateBasic(new AchievementId(17201), "MotherCy", 29), AchievementScope.Scope.TrainingArea, null, new List<SerializableEvent.Type>
		{
			SerializableEvent.Type.PlayEndGameSequence
		}, new Dictionary<SerializableEvent.Type, Achievement.SerializableEventHandler>
		{
			{
				SerializableEvent.Type.PlayEndGameSequence,
				delegate(Achievement.SerializableEventHandlerParameters parameters)
				{
					if (DefeatedRequiredBoss((SerializableEventPlayEndSequence)parameters.serializableEvent, BoardPieceId.MotherCy) || DefeatedRequiredBoss((SerializableEventPlayEndSequence)parameters.serializableEvent, BoardPieceId.RootLord))
					{
						parameters.context.AchievementController.UnlockAchievement(parameters.achievement);
					}
					return HandlerAction.StopListening;
				}
			}
		}));
		// SerpentLord unlocks on a WizardBoss kill. BeheadingOfAHydra keys off the same boss with
		// one more condition.
		achievements.Add(new Achievement(AchievementDefinition.CreateBasic(new AchievementId(17301), "SerpentLord", 30), AchievementScope.Scope.TrainingArea, null, new List<SerializableEvent.Type>
		{
			SerializableEvent.Type.PlayEndGameSequence
		}, new Dictionary<SerializableEvent.Type, Achievement.SerializableEventHandler>
		{
			{
				SerializableEvent.Type.PlayEndGameSequence,
				delegate(Achievement.SerializableEventHandlerParameters parameters)
				{
					if (DefeatedRequiredBoss((SerializableEventPlayEndSequence)parameters.serializableEvent, BoardPieceId.WizardBoss))
					{
						parameters.context.AchievementController.UnlockAchievement(parameters.achievement);
					}
					return HandlerAction.StopListening;
				}
			}
		}));
		// TrueSeeing is Floor-scoped and tracked only in a Desert sequence. The real WizardBoss
		// dying, while exactly four player pieces exist and a player piece is current, unlocks.
		achievements.Add(new Achievement(AchievementDefinition.CreateBasic(new AchievementId(17302), "TrueSeeing", 36), AchievementScope.Scope.Floor, null, new List<SerializableEvent.Type>
		{
			SerializableEvent.Type.GoToNextLevel
		}, new Dictionary<SerializableEvent.Type, Achievement.SerializableEventHandler>
		{
			{
				SerializableEvent.Type.GoToNextLevel,
				delegate(Achievement.SerializableEventHandlerParameters parameters)
				{
					LevelSequence levelSequence = parameters.context.LevelManager.GetLevelSequence();
					// A missing sequence or any game type other than Desert returns StopListening.
					return (levelSequence == null || levelSequence.gameType != LevelSequence.GameType.Desert) ? HandlerAction.StopListening : HandlerAction.Continue;
				}
			},
			{
				SerializableEvent.Type.PieceDied,
				delegate(Achievement.SerializableEventHandlerParameters parameters)
				{
					// Deaths while a non-player piece is current return Continue without any
					// check.
					if (!parameters.context.PieceAndTurnController.CurrentPiece.IsPlayer())
					{
						return HandlerAction.Continue;
					}
					int[] deadPieces = ((SerializableEventPieceDied)parameters.serializableEvent).deadPieces;
					// The test is exactly 4 on the count from GetAllPlayerPieces, so a party of
					// three never qualifies.
					if (IsRealWizardBossAmongDead(deadPieces) && parameters.context.PieceAndTurnController.GetAllPlayerPieces().Count == 4)
					{
						parameters.context.AchievementController.UnlockAchievement(parameters.achievement);
					}
					// The death of a doppelganger WizardBoss returns StopListening, and otherwise
					// Continue. This result is returned even after an unlock in the same event.
					return IsDoppelgangerOfWinzardBoss(deadPieces) ? HandlerAction.StopListening : HandlerAction.Continue;
					// Returns true when the real, non-doppelganger WizardBoss is among the dead
					// pieces.
					bool IsRealWizardBossAmongDead(int[] pieces)
					{
						foreach (int pieceId in pieces)
						{
							if (parameters.context.PieceAndTurnController.TryGetPiece(pieceId, out var deadPiece, PieceAndTurnController.SearchPiece.All) && deadPiece.boardPieceId == BoardPieceId.WizardBoss && !deadPiece.HasEffectState(EffectStateType.WizardDoppelganger))
							{
								return true;
							}
						}
						return false;
					}
					// Mirror of IsRealWizardBossAmongDead: returns true when a WizardBoss carrying
					// the WizardDoppelganger effect is among the dead.
					bool IsDoppelgangerOfWinzardBoss(int[] pieces)
					{
						foreach (int pieceId in pieces)
						{
							if (parameters.context.PieceAndTurnController.TryGetPiece(pieceId, out var deadPiece, PieceAndTurnController.SearchPiece.All) && deadPiece.boardPieceId == BoardPieceId.WizardBoss && deadPiece.HasEffectState(EffectStateType.WizardDoppelganger))
							{
								return true;
							}
						}
						return false;
					}
				}
			}
		}));
		// BeheadingOfAHydra needs a WizardBoss kill reported by the end sequence and no SnakeBoss
		// left on the board.
		achievements.Add(new Achievement(AchievementDefinition.CreateBasic(new AchievementId(17303), "BeheadingOfAHydra", 31), AchievementScope.Scope.TrainingArea, null, new List<SerializableEvent.Type>
		{
			SerializableEvent.Type.PlayEndGameSequence
		}, new Dictionary<SerializableEvent.Type, Achievement.SerializableEventHandler>
		{
			{
				SerializableEvent.Type.PlayEndGameSequence,
				delegate(Achievement.SerializableEventHandlerParameters parameters)
				{
					if (DefeatedRequiredBoss((SerializableEventPlayEndSequence)parameters.serializableEvent, BoardPieceId.WizardBoss))
					{
						// FindFirstPiece with SearchPiece.All returns null only when no SnakeBoss
						// piece is found at all.
						Piece snakeBoss = parameters.context.PieceAndTurnController.FindFirstPiece((Piece p) => p.boardPieceId == BoardPieceId.SnakeBoss, PieceAndTurnController.SearchPiece.All);
						if (snakeBoss == null)
						{
							parameters.context.AchievementController.UnlockAchievement(parameters.achievement);
							return HandlerAction.StopListening;
						}
					}
					return HandlerAction.StopListening;
				}
			}
		}));
		// MadElvenKing unlocks when the end sequence reports BossTown as the killed boss.
		achievements.Add(new Achievement(AchievementDefinition.CreateBasic(new AchievementId(17401), "MadElvenKing", 32), AchievementScope.Scope.TrainingArea, null, new List<SerializableEvent.Type>
		{
			SerializableEvent.Type.PlayEndGameSequence
		}, new Dictionary<SerializableEvent.Type, Achievement.SerializableEventHandler>
		{
			{
				SerializableEvent.Type.PlayEndGameSequence,
				delegate(Achievement.SerializableEventHandlerParameters parameters)
				{
					if (DefeatedRequiredBoss((SerializableEventPlayEndSequence)parameters.serializableEvent, BoardPieceId.BossTown))
					{
						parameters.context.AchievementController.UnlockAchievement(parameters.achievement);
					}
					return HandlerAction.StopListening;
				}
			}
		}));
		// Bloodbath is Floor-scoped and tracked only in a Town sequence. It adds up Team.Two
		// deaths under "PiecesKilled" and unlocks at 100.
		achievements.Add(new Achievement(AchievementDefinition.CreateBasic(new AchievementId(17403), "Bloodbath", 33), AchievementScope.Scope.Floor, null, new List<SerializableEvent.Type>
		{
			SerializableEvent.Type.GoToNextLevel
		}, new Dictionary<SerializableEvent.Type, Achievement.SerializableEventHandler>
		{
			{
				SerializableEvent.Type.GoToNextLevel,
				delegate(Achievement.SerializableEventHandlerParameters parameters)
				{
					LevelSequence levelSequence = parameters.context.LevelManager.GetLevelSequence();
					// A missing sequence or any game type other than Town returns StopListening.
					return (levelSequence != null && levelSequence.gameType == LevelSequence.GameType.Town) ? HandlerAction.Continue : HandlerAction.StopListening;
				}
			},
			{
				SerializableEvent.Type.PieceDied,
				delegate(Achievement.SerializableEventHandlerParameters parameters)
				{
					// The query is deferred, so GetPiece runs for each ID as the foreach walks it.
					// Each ID must resolve, because Team is read without a null check.
					IEnumerable<Piece> deadPieces = from id in ((SerializableEventPieceDied)parameters.serializableEvent).deadPieces
						select parameters.context.PieceAndTurnController.GetPiece(id, PieceAndTurnController.SearchPiece.All);
					foreach (Piece deadPiece in deadPieces)
					{
						if (deadPiece.Team == Team.Two)
						{
							// Adds 1 per Team.Two death, so the stored total is a running count
							// across events on the floor.
							parameters.achievementState.AddStateInt(parameters.achievement, "PiecesKilled", 1);
						}
					}
					int piecesKilled = parameters.achievementState.GetStateInt(parameters.achievement, "PiecesKilled", 0);
					AchievementLog.Log("DemeoAchievements", $"Achievement: {parameters.achievement.Definition} PiecesKilled {piecesKilled}");
					// Example: a stored total of 98 plus an event with 3 Team.Two deaths gives
					// 101, which unlocks and returns StopListening. Below 100 the handler returns
					// Continue.
					if (piecesKilled >= 100)
					{
						parameters.context.AchievementController.UnlockAchievement(parameters.achievement);
						return HandlerAction.StopListening;
					}
					return HandlerAction.Continue;
				}
			}
		}));
		// The list is built anew on each call, in the order the Add calls appear above.
		return achievements;
	}
}
