/*
 * Test helpers that build AI planning state for a tagged piece and inspect what a behaviour
 * planned. SetupTestFixture and CreateBoardQueryForPiece run the same steps:
 * UpdateFogOfWar(false), refresh the piece's move heat map, then build a BoardQuery with a
 * network-unsafe random source. The BehaviourTestFixture struct holds the piece, behaviour and
 * query. Tests call WakeUpPiece, then PlanNextAction, then CreatePlan, and then read the planned
 * events through its lookup methods. BehaviourSpy forwards to the Behaviour movement helpers so
 * tests can call them directly.
 */
using Boardgame;
using Boardgame.Board;
using Boardgame.BoardEntities;
using Boardgame.BoardEntities.AI;
using Boardgame.BoardEntities.Abilities;
using Boardgame.Data;

using Boardgame.Testing;
using Boardgame.Testing.Impl;

using System;
using System.Collections.Generic;
using Boardgame.SerializableEvents;
using DataKeys;
using Behaviour = Boardgame.BoardEntities.AI.Behaviour;

public class TestAI 
{

	public static BehaviourTestFixture SetupTestFixture(TestTag.Tag pieceTag, Behaviour behaviour) {
		BrainTest.gameContext.boardModel.UpdateFogOfWar(false);

		Piece piece = BrainTest.GetPieceFromTag(pieceTag);
		// The move map is refreshed before the query is built, so the query is made after the
		// piece's heat map is current.
		BrainTest.gameContext.boardModel.levelHeatMaps.UpdateMoveMapForPiece(piece);
		BoardQuery query = BrainTest.gameContext.boardModel.CreateBoardQuery(piece.networkID, BrainTest.gameContext.pieceAndTurnController, BrainTest.gameContext.boardModel, Utils.Rnd.NetworkUnsafeRandom());

		BehaviourTestFixture fixture = new BehaviourTestFixture();
		fixture.piece = piece;
		fixture.boardQuery = query;
		fixture.behaviour = behaviour;

		return fixture;
	}

	public static BoardQuery CreateBoardQueryForPiece(TestTag.Tag tag) {
		BrainTest.gameContext.boardModel.UpdateFogOfWar(false);
		Piece piece = BrainTest.GetPieceFromTag(tag);
		BrainTest.gameContext.boardModel.levelHeatMaps.UpdateMoveMapForPiece(piece);
		return BrainTest.gameContext.boardModel.CreateBoardQuery(piece.networkID, BrainTest.gameContext.pieceAndTurnController, BrainTest.gameContext.boardModel, Utils.Rnd.NetworkUnsafeRandom());
	}

	public static Piece GetStrongestTarget(TestTag.Tag tag) {


		return InternalGetStrongest(tag, false);
	}

	public static Piece GetStrongestTargetWithMostDamage(TestTag.Tag tag) {
		return InternalGetStrongest(tag, true);
	}


	/// <summary>
	/// Collects visible priority attack targets and picks one. The two branches pass different
	/// flags: false for GetStrongestWithMostDamage and true for GetStrongest.
	/// </summary>
	static Piece InternalGetStrongest(TestTag.Tag tag, bool withMostDamage) {
		BoardQuery boardQuery = CreateBoardQueryForPiece(tag);
		List<Piece> targets = boardQuery.GetVisiblePriorityAttackTargets();
		if(withMostDamage) {
			return boardQuery.GetStrongestWithMostDamage(targets, false);
		} else {
			return boardQuery.GetStrongest(targets, true);
		}
	}

	public static AttackTarget GetAttackTargetForPiece(TestTag.Tag tag) {
		return CreateBoardQueryForPiece(tag).FindAttackTarget();
	}


	/// <summary>
	/// Being a struct, a copy of the fixture has its own events and boardQuery fields. Calls must
	/// go to the same variable that later assertions read.
	/// </summary>
	public struct BehaviourTestFixture
	{
		public Piece piece;
		public Behaviour behaviour;
		public BoardQuery boardQuery;

		/// <summary>
		/// Stays null until PlanNextAction or CreatePlan assigns it.
		/// </summary>
		public SerializableEvent[] events;

		/// <summary>
		/// Resets events to an empty array, so reads after planning never see a previous plan's
		/// events. Memory is updated with the current turn passed for both turn arguments, then
		/// Prepare runs before PlanNextAction.
		/// </summary>
		public void PlanNextAction() {
			events = new SerializableEvent[0];
			piece.pieceAI.UpdateMemory(boardQuery, BrainTest.gameContext.boardModel, BrainTest.gameContext.pieceAndTurnController.CurrentTurn, BrainTest.gameContext.pieceAndTurnController.CurrentTurn);
			behaviour.Prepare();
			behaviour.PlanNextAction(boardQuery, BrainTest.gameContext.pieceAndTurnController, BrainTest.gameContext.boardModel, BrainTest.gameContext.levelManager);
		}

		public void CreatePlan() {
			// Replaces events with whatever the behaviour turned its planned action into. The
			// tests call this after PlanNextAction.
			events = behaviour.CreatePlan(BrainTest.gameContext.pieceAndTurnController);
		}

		/// <summary>
		/// Builds a fresh query for the same piece id, discarding any state the old query held.
		/// </summary>
		public void ResetBoardQuery() {
			int networkId = boardQuery.PieceId;
			boardQuery = BrainTest.gameContext.boardModel.CreateBoardQuery(networkId, BrainTest.gameContext.pieceAndTurnController, BrainTest.gameContext.boardModel, Utils.Rnd.NetworkUnsafeRandom());
		}

		public int PiecePhotonId { get { return piece.networkID; } }
		public TileRect PiecePos { get { return piece.gridPos; } }
		public float CurrentScore { get { return behaviour.CurrentScore; } }



		/// <summary>
		/// Returns -1 rather than 0 while events is still null, which tells "never planned" apart
		/// from "planned nothing".
		/// </summary>
		public int NumSerializableEvents { get { if (events != null) return events.Length; else return -1; } }

		public SerializableEvent GetEvent(int i) {
			return events[i];
		}

		public Type GetEventType(int i) {
			return GetEvent(i).GetType();
		}

		/// <summary>
		/// Returns the first event tagged Ability, cast with as. It throws BrainTestException
		/// instead of returning null when there is none.
		/// </summary>
		public SerializableEventUseAbility GetUseAbilityEvent() {
			for(int i = 0; i < events.Length; i++) {
				if(events[i].type == SerializableEvent.Type.Ability) {
					return events[i] as SerializableEventUseAbility;
				}
			}
			throw new BrainTestException("Was trying to get SerializableEventUseAbility from list of events, but none existed");
		}

		public bool HasUseAbilityEvent() {
			for (int i = 0; i < events.Length; i++) {
				if (events[i].type == SerializableEvent.Type.Ability) {
					return true;
				}
			}
			return false;
		}

		public bool HasUseAbilityEventWithAbilityKey(AbilityKey abilityKey) {
			for (int i = 0; i < events.Length; i++) {
				if (events[i].type == SerializableEvent.Type.Ability) {
					if ((events[i] as SerializableEventUseAbility).abilityKey == abilityKey) {
						return true;
					}
				}
			}
			return false;
		}

		public bool HasAnyEventOfType(SerializableEvent.Type eventType) {
			for (int i = 0; i < events.Length; i++) {
				if (events[i].type == eventType) {
					return true;
				}
			}
			return false;
		}


		/// <summary>
		/// Never returns false: a missing index or a non-EndAction event throws BrainTestException.
		/// Use it as an assertion.
		/// </summary>
		public bool EventIsEndActionEvent(int i) {
			if(i >= events.Length) {
				throw new BrainTestException("No event at position " + i);
			}
			if(events[i].type != SerializableEvent.Type.EndAction) {
				throw new BrainTestException($"Event at pos {i} is NOT of type EndAction!");
			}
			return true;
		}


		public PieceMemory Memory { get { return piece.pieceAI.memory; } }

		public void WakeUpPiece() {
			Memory.WakeUp();
		}

		/// <summary>
		/// Gives the tile the piece goes to. For a move this is targetTile, and for an ability use
		/// it is coordToInteractFrom, the tile the ability is used from. Any other event type
		/// throws. i defaults to the first event.
		/// </summary>
		public IntPoint2D GetEventMoveTo(int i = 0) {
			SerializableEvent serializableEvent = GetEvent(i);
			if(serializableEvent is SerializableEventMove) {
				return ((SerializableEventMove)serializableEvent).targetTile;
			} else if( serializableEvent is SerializableEventUseAbility) {
				return ((SerializableEventUseAbility)serializableEvent).coordToInteractFrom;
			} else {
				throw new BrainTestException("Could not cast SerializableEvent into anything meaningful: " + serializableEvent);
			}
		}

		/// <summary>
		/// Same search as HasAnyEventOfType, but it throws instead of returning false when no event
		/// matches.
		/// </summary>
		public bool GetHasEventType(SerializableEvent.Type eventType) {
			for (int i = 0; i < events.Length; i++) {
				if (events[i].type == eventType) {
					return true;
				}
			}
			throw new BrainTestException("Could not find event with type " + eventType);
		}

	}

	public class BehaviourSpy : Behaviour
	{
		public MoveResult SpyMoveTowardsTile(BoardQuery boardQuery, TileRect from, TileRect to, int maxSteps, out TileRect endsUpAt, BoardModel boardModel) {
			// The last two arguments to MoveTowardsTile are both fixed to false.
			return MoveTowardsTile(boardQuery, from, to, maxSteps, out endsUpAt, boardModel, false, false);
		}

		public MoveResult SpyMoveTowardsAdjacantTile(BoardQuery boardQuery, TileRect from, TileRect to, int maxSteps, out TileRect endsUpAt, BoardModel boardModel) {
			return MoveTowardsAdjacentTile(boardQuery, from, to, maxSteps, boardModel, out endsUpAt);

		}
	}
}
