/*
 * Builds a game sequence that raises boss walls along the tile groups the level manager stores as
 * wall connection locations. A group counts as complete when every one of its tiles is occupied.
 * In add-only mode it picks up to a fixed number of incomplete groups at random. Otherwise it sets
 * a target from a per-player-count saturation, subtracts complete groups and picks from the rest.
 * For each chosen group, wall pieces already on its tiles are reset and empty tiles get new spawn
 * settings; the sequence runs the resets, waits, then spawns.
 */
using System;
using System.Collections.Generic;
using Boardgame.BoardEntities;
using Boardgame.Data;
using Boardgame.LevelLoading;
using Boardgame.Sequence;
using InspectorToolkit;
using UnityEngine;
using Utils;

namespace Boardgame.GameplayEffects
{
	public class TownBossWallAbility : GameplaySequence
	{
		/// <summary>
		/// Every newly spawned wall tile gets one of these four right-angle yaw values, chosen at
		/// random.
		/// </summary>
		private static readonly float[] wallRotations = { 0f, 90f, 180f, 270f };

		/// <summary>
		/// Piece id used both to spawn new walls and to recognise existing pieces on a wall tile as
		/// walls to reset.
		/// </summary>
		public DataKeys.BoardPieceId wallBoardPieceId;
		public float delayBetweenWalls = 0.1f;

		[Range(0f, 1f)]
		public float onePlayerWallSaturation = 0.2f;

		[Range(0f, 1f)]
		public float twoPlayerWallSaturation = 0.4f;

		[Range(0f, 1f)]
		public float threePlayerWallSaturation = 0.55f;

		[Range(0f, 1f)]
		public float fourPlayerWallSaturation = 0.7f;

		/// <summary>
		/// When true, BuildSequence adds up to numberOfWallsToAdd incomplete walls and ignores the
		/// saturation fields.
		/// </summary>
		[SerializeField]
		private bool onlyAddWalls;

		[SerializeField]
		private float timeToWaitAfterDisablingOrEnablingWalls = 1.5f;

		[ConditionalField("onlyAddWalls", false)]
		public int numberOfWallsToAdd;
		/// <summary>
		/// Hands back the level manager's list itself, not a copy, and reports whether it has any
		/// entries.
		/// </summary>
		private bool GetConnectedWalls(LevelManager levelManager, out List<Data.IntPoint2D[]> wallConnectionLocations)
		{
			wallConnectionLocations = levelManager.townBossWallConnectionLocations;
			if (wallConnectionLocations.Count > 0)
			{
				return true;
			}
			return false;
		}

		internal override ISequenceNode BuildSequence(AbilityContext abilityContext, GameContext gameContext)
		{
			// With no connection locations, null is returned instead of an empty sequence.
			if (GetConnectedWalls(gameContext.levelManager, out var wallConnectionLocations))
			{
				int count = wallConnectionLocations.Count;
				SequentialSequence sequentialSequence = new SequentialSequence();
				if (onlyAddWalls)
				{
					List<PieceSpawnSettings> wallsToSpawn = new List<PieceSpawnSettings>();
					List<Piece> wallsToReenable = new List<Piece>();
					List<int> incompleteWallIndices = new List<int>();
					for (int index = 0; index < count; index++)
					{
						bool hasFreeTile = false;
						for (int j = 0; j < wallConnectionLocations[index].Length; j++)
						{
							// A tile counts as free only when a search with SearchPiece.All finds
							// no piece there, so any one free tile makes the group incomplete.
							if (abilityContext.pieceAndTurnController.FindPieceWithPosition(wallConnectionLocations[index][j], PieceAndTurnController.SearchPiece.All) == null)
							{
								hasFreeTile = true;
								break;
							}
						}
						if (hasFreeTile)
						{
							incompleteWallIndices.Add(index);
						}
					}
					// The shuffle uses the ability context's random source, so which incomplete
					// walls are chosen depends on that source.
					abilityContext.Random.DeterministicShuffle(ref incompleteWallIndices);
					// Bounded by both limits, so a numberOfWallsToAdd of zero or less selects
					// nothing, and a value above the number of incomplete groups selects all of
					// them.
					for (int i = 0; i < incompleteWallIndices.Count && i < numberOfWallsToAdd; i++)
					{
						Data.IntPoint2D[] wallTiles = wallConnectionLocations[incompleteWallIndices[i]];
						foreach (Data.IntPoint2D tile in wallTiles)
						{
							Piece piece = FindPieceAtPositionIncludingInactiveOnes(gameContext.pieceAndTurnController, tile);
							// An occupied tile never gets a new spawn; only a piece with the wall
							// id is queued for reset, and any other piece keeps the tile.
							if (piece != null)
							{
								if (piece.boardPieceId == wallBoardPieceId)
								{
									wallsToReenable.Add(piece);
								}
								continue;
							}
							PieceSpawnSettings spawnSettings = new PieceSpawnSettings(wallBoardPieceId, Team.None);
							spawnSettings.SetSpawnTile(tile);
							spawnSettings.SetSpawnParticleEffect(PieceSpawnSettings.SpawnParticleEffect.EmergeFromGround);
							spawnSettings.SetFixedRotation(GetRandomRotation(abilityContext.Random));
							// Each spawned wall gets a freshly generated network id.
							spawnSettings.SetNetworkId(NetworkIDController.GenerateLocalNetworkID());
							wallsToSpawn.Add(spawnSettings);
						}
					}
					// Reset walls have the interacted flag cleared, their interactable state
					// synced and health set to max, and the pause lets that finish before the new
					// walls start spawning.
					if (wallsToReenable.Count > 0)
					{
						sequentialSequence.AddSequence(new LambdaSequenceNode(delegate
						{
							foreach (Piece wall in wallsToReenable)
							{
								wall.SetPieceVisualStateFlag(BoardPiece.PieceVisualStateFlag.InteractableInteracted, false);
								wall.GetInteractable().ForceSyncState(wall);
								wall.SetStatAbsoluteValue(Stats.Type.Health, wall.GetMaxHealth(0));
							}
						}));
						sequentialSequence.AddSequence(new WaitSequenceNode(timeToWaitAfterDisablingOrEnablingWalls));
					}
					if (wallsToSpawn.Count > 0)
					{
						sequentialSequence.AddSequence(new LambdaSequenceNode(delegate
						{
							abilityContext.pieceAndTurnController.SpawnPieces(wallsToSpawn, delayBetweenWalls);
						}));
					}
					return sequentialSequence;
				}
				// Target wall count from saturation: with 2 player pieces and 10 groups, 0.4 × 10
				// = 4 walls.
				int numberOfWallsToSpawn = GetNumberOfWallsToSpawn(abilityContext.pieceAndTurnController.GetPlayerPieces().Count, count);
				List<PieceSpawnSettings> newWalls = new List<PieceSpawnSettings>();
				List<Piece> existingWallsToReenable = new List<Piece>();
				List<int> incompleteWalls = new List<int>();
				List<int> completeWalls = new List<int>();
				int completeWallCount = 0;
				for (int k = 0; k < count; k++)
				{
					bool hasFreeTile = false;
					for (int l = 0; l < wallConnectionLocations[k].Length; l++)
					{
						if (abilityContext.pieceAndTurnController.FindPieceWithPosition(wallConnectionLocations[k][l], PieceAndTurnController.SearchPiece.All) == null)
						{
							hasFreeTile = true;
							break;
						}
					}
					if (hasFreeTile)
					{
						incompleteWalls.Add(k);
						continue;
					}
					completeWalls.Add(k);
					completeWallCount++;
				}
				// Complete groups count toward the target, so in the example above one complete
				// group leaves 3 to add, and a target at or below the complete count yields an
				// empty sequence.
				numberOfWallsToSpawn -= completeWallCount;
				if (numberOfWallsToSpawn <= 0)
				{
					return sequentialSequence;
				}
				// All indices are shuffled first, then complete ones are filtered out, so the
				// remaining groups keep their shuffled order.
				List<int> randomizedWallIndices = GetRandomizedWallIndices(count, abilityContext.Random);
				List<int> availableWallIndices = new List<int>();
				for (int m = 0; m < randomizedWallIndices.Count; m++)
				{
					if (!completeWalls.Contains(randomizedWallIndices[m]))
					{
						availableWallIndices.Add(randomizedWallIndices[m]);
					}
				}
				randomizedWallIndices = availableWallIndices;
				gameContext.pieceAndTurnController.GetNumberOfPlayerPieces();
				// Stops early if fewer incomplete groups remain than the target asks for.
				for (int n = 0; n < numberOfWallsToSpawn && n < randomizedWallIndices.Count; n++)
				{
					int index = randomizedWallIndices[n];
					Data.IntPoint2D[] wallTiles = wallConnectionLocations[index];
					foreach (Data.IntPoint2D wallTile in wallTiles)
					{
						Piece existingPiece = FindPieceAtPositionIncludingInactiveOnes(gameContext.pieceAndTurnController, wallTile);
						if (existingPiece != null)
						{
							if (existingPiece.boardPieceId == wallBoardPieceId)
							{
								existingWallsToReenable.Add(existingPiece);
							}
							continue;
						}
						PieceSpawnSettings pieceSpawnSettings = new PieceSpawnSettings(wallBoardPieceId, Team.None).SetSpawnTile(wallTile);
						pieceSpawnSettings.SetFixedRotation(GetRandomRotation(abilityContext.Random));
						pieceSpawnSettings.SetSpawnParticleEffect(PieceSpawnSettings.SpawnParticleEffect.EmergeFromGround);
						pieceSpawnSettings.SetNetworkId(NetworkIDController.GenerateLocalNetworkID());
						newWalls.Add(pieceSpawnSettings);
					}
				}
				if (existingWallsToReenable.Count > 0)
				{
					sequentialSequence.AddSequence(new LambdaSequenceNode(delegate
					{
						foreach (Piece wall in existingWallsToReenable)
						{
							wall.SetPieceVisualStateFlag(BoardPiece.PieceVisualStateFlag.InteractableInteracted, false);
							wall.GetInteractable().ForceSyncState(wall);
							wall.SetStatAbsoluteValue(Stats.Type.Health, wall.GetMaxHealth(0));
						}
					}));
					sequentialSequence.AddSequence(new WaitSequenceNode(timeToWaitAfterDisablingOrEnablingWalls));
				}
				if (newWalls.Count > 0)
				{
					sequentialSequence.AddSequence(new LambdaSequenceNode(delegate
					{
						abilityContext.pieceAndTurnController.SpawnPieces(newWalls, delayBetweenWalls);
					}));
				}
				return sequentialSequence;
			}
			return null;
		}

		private static float GetRandomRotation(IRnd rng)
		{
			return rng.RandomElement(wallRotations);
		}

		/// <summary>
		/// Rounds saturation times the total group count to the nearest whole number, using
		/// MathUtils.RoundToInt.
		/// </summary>
		private int GetNumberOfWallsToSpawn(int numberOfPlayerPieces, int totalNumberOfWalls)
		{
			return MathUtils.RoundToInt(GetWallSaturationForNumberOfPlayers(numberOfPlayerPieces) * (float)totalNumberOfWalls);
		}

		private List<int> GetRandomizedWallIndices(int wallConnectionLocationCount, IRnd rnd)
		{
			List<int> wallIndices = new List<int>();
			for (int i = 0; i < wallConnectionLocationCount; i++)
			{
				wallIndices.Add(i);
			}
			rnd.DeterministicShuffle(ref wallIndices);
			return wallIndices;
		}

		/// <summary>
		/// Any count other than 1 to 4, including zero, falls back to the four-player saturation.
		/// </summary>
		private float GetWallSaturationForNumberOfPlayers(int numberOfPlayerPieces)
		{
			switch (numberOfPlayerPieces)
			{
			case 1:
				return onePlayerWallSaturation;
			case 2:
				return twoPlayerWallSaturation;
			case 3:
				return threePlayerWallSaturation;
			case 4:
				return fourPlayerWallSaturation;
			default:
				return fourPlayerWallSaturation;
			}
		}

		/// <summary>
		/// Returns the first piece whose grid minimum corner equals the tile, so a piece covering
		/// several tiles only matches at that corner; the true argument to Pieces widens the
		/// search, which the method name says covers inactive pieces.
		/// </summary>
		private Piece FindPieceAtPositionIncludingInactiveOnes(PieceAndTurnController pieceAndTurnController, Data.IntPoint2D tile)
		{
			foreach (Piece item in pieceAndTurnController.Pieces(PieceAndTurnController.SearchPiece.All, true))
			{
				if (item.gridPos.min == tile)
				{
					return item;
				}
			}
			return null;
		}
	}
}
