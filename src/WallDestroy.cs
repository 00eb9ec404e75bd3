/*
 * Despawns connected wall pieces when the acting piece sits in a wall group. Each group from the
 * level manager that contains the attacker's tile has its other tiles looked up, and every piece
 * there with board piece id wall_piece gets a despawn action. All despawns run in parallel,
 * followed by a 0.5 second wait. With no groups it returns null; with groups but no match it still
 * returns the wait.
 */
using System.Collections.Generic;
using Boardgame;
using Boardgame.BoardEntities;
using Boardgame.Data;
using Boardgame.GameplayEffects;
using Boardgame.LevelLoading;
using Boardgame.Sequence;
using RGEditor;

public class WallDestroy : GameplaySequence {

	public DataKeys.BoardPieceId wall_piece;

	private bool GetConnectedWalls(LevelManager levelManager, out List<IntPoint2D[]> wallConnectionLocations){
		wallConnectionLocations = levelManager.townBossWallConnectionLocations;
		if (wallConnectionLocations.Count > 0){
			return true;
		}
		return false;
	} 

	internal override ISequenceNode BuildSequence(AbilityContext abilityContext, GameContext gameContext) {
		List<IntPoint2D[]> wallConnectionLocations;
		if (GetConnectedWalls(gameContext.levelManager, out wallConnectionLocations)){
			SequentialSequence sequence = new SequentialSequence();
			ParallelSequence wallDeathSeq = new ParallelSequence();
			foreach (IntPoint2D[] connectedWalls in wallConnectionLocations){
				bool containDestroyedWall = false;
				for(int i = 0; i < connectedWalls.Length; i ++){
					if (connectedWalls[i] == abilityContext.attacker.piecePosition) containDestroyedWall = true;
				}
				if (containDestroyedWall){
					for(int i = 0; i < connectedWalls.Length; i ++){
						if (connectedWalls[i] != abilityContext.attacker.piecePosition){
							Piece wall = abilityContext.pieceAndTurnController.FindPieceWithPosition(connectedWalls[i], PieceAndTurnController.SearchPiece.All);
							// The piece is found while building and captured per iteration, so
							// each action despawns the piece that stood there at build time.
							if (wall != null && wall.boardPieceId == wall_piece){
								wallDeathSeq.AddSequence(new LambdaSequenceNode(() => {
									abilityContext.pieceAndTurnController.DespawnPiece(wall);
								}));
							} 
						}
					}
				}
			}
			sequence.AddSequence(wallDeathSeq);
			sequence.AddSequence(new WaitSequenceNode(0.5f));
			return sequence;
		} else {
			return null;
		}
	}
}
