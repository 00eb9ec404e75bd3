/*
 * Builds the playable sequence for a wave ability: after the spell's init, buildup and projectile
 * steps, a parallel group plays per-tile effects and per-piece hits. BuildSequence stretches the
 * aim to a minimum length. BuildLines traces a middle line plus parallel side lines, and
 * AddHitPiecesFromLines sorts struck pieces into pushed and damage-only lists. The push setting
 * then picks landing tiles, and the Add*Sequences methods turn everything into timed nodes. The
 * lists, board references and leftDir/rightDir are instance state rebuilt on each call, so these
 * steps must run in that order within one BuildSequence.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Boardgame;
using Boardgame.BoardEntities;
using Boardgame.BoardEntities.Abilities;
using Boardgame.Data;
using Boardgame.GameplayEffects;
using Boardgame.Sequence;
using Boardgame.Board;
using RGEditor;
using UnityEngine;
using Utils;

public class Tsunami : AbilitySequenceBuilder {
	/// <summary>
	/// Chooses how CalculateNewPiecePositions moves pushed pieces; a value outside these three
	/// throws there.
	/// </summary>
	private enum PiecePushSetting {
		DontPush, 
		PushStraight, 
		PushToTheSides
	}

	/// <summary>
	/// Inputs shared by both AddSideLines calls; fakePointToCheckDistanceTo is a point about 100
	/// tiles out along the aim, and sourceDistanceToTarget is the source's distance to it.
	/// </summary>
	private class SideLinesData {
		public IntPoint2D sourceTile;
		public int maxLines;
		public float sourceDistanceToTarget;
		public IntPoint2D fakePointToCheckDistanceTo;
		public int maxDistance;
		public IntPoint2D targetTile;
	}

	/// <summary>
	/// One row of wave tiles in order of travel; timeDelay is when its first tile plays,
	/// dirFromMiddle is the side it lies on ((0,0) for the middle line) and distToMiddle counts
	/// rows out from the middle.
	/// </summary>
	private class Line {
		public List<IntPoint2D> tiles;
		public float timeDelay;
		public IntPoint2D dirFromMiddle;
		public int distToMiddle;

		public Line(List<IntPoint2D> tiles, float timeDelay, IntPoint2D dirFromMiddle, int distToMiddle) {
			this.tiles = tiles;
			this.timeDelay = timeDelay;
			this.dirFromMiddle = dirFromMiddle;
			this.distToMiddle = distToMiddle;
		}
	}

	/// <summary>
	/// A struck piece; lineAndSegmentIndices packs the line index into x and the tile's index
	/// within that line into y, and posAfterPush is filled in only by the push calculations.
	/// </summary>
	private class HitPiece {
		public Piece piece;
		public IntPoint2D posAfterPush;
		public float pushDelay;
		public IntPoint2D lineAndSegmentIndices;

		public HitPiece(Piece piece, float pushDelay, IntPoint2D lineAndSegmentIndices) {
			this.piece = piece;
			this.pushDelay = pushDelay;
			this.lineAndSegmentIndices = lineAndSegmentIndices;
		}
	}

	/// <summary>
	/// Number of rows across the wave; each side gets (width - 1) / 2 rows, so 5 gives two per side
	/// and 4 gives one, though the sideways push distance uses width / 2.
	/// </summary>
	[SerializeField] private int tsunamiWidth;
	[SerializeField] private float waveSegmentDelay;
	[SerializeField, Tooltip("The extra delay used for each of the side lines (left and right of the middle line). Can be tweaked to create an arrow shaped wave etc.")] private float sideLineDelayMultiplier;
	[SerializeField] private float extraVisualDelayForAffectingPieces;
	[SerializeField, Tooltip("In other words, this is the *minimum* length of the tsunami, regardless of what tile was targeted")]
	private int extendTsunamiUpToLength;
	/// <summary>
	/// Each tile rolls random.Value once while building, and the effect is applied when that roll
	/// is below this value.
	/// </summary>
	[SerializeField, Range(0.0f, 1f)] private float probabilityForTileEffectPerTile;
	[SerializeField] private TileEffect tileEffectToApply;
	[SerializeField] private TileEffect tileEffectToRemove = TileEffect.None;
	[SerializeField] private bool removeTileEffect;
	[SerializeField] private bool replaceTileEffects;
	/// <summary>
	/// Replacement only runs when removeTileEffect is off.
	/// </summary>
	[ConditionalField(nameof(replaceTileEffects), null, true)] public TileEffect tilesToReplace;
	[ConditionalField(nameof(replaceTileEffects), null, true)] public TileEffect replaceTilesToThis;
	[SerializeField] private int minDamage;
	[SerializeField] private int maxDamage;
	/// <summary>
	/// When set, each hit rolls its own damage between minDamage and maxDamage instead of using the
	/// ability's damage.
	/// </summary>
	[SerializeField] private bool customDamageOverride;
	[SerializeField] private DataKeys.VFXId vfxEffectOnAffectedTiles;
	[SerializeField] private PiecePushSetting piecePushSetting;
	/// <summary>
	/// Context of the current cast, read by the target checks and the seeded left/right pick.
	/// </summary>
	private Boardgame.GameplayEffects.AbilityContext abilityContext;

	private ParticleEmitter particleEmitter = new ParticleEmitter();

	// from all lines
	private List<HitPiece> piecesHitAndPushedByTsunami = new List<HitPiece>();
	/// <summary>
	/// Pieces that are struck but not pushed because they are Immovable; the push pass treats their
	/// tiles as blocked, since CanPieceEndUpHere rejects any occupied tile.
	/// </summary>
	private List<HitPiece> piecesOnlyDamagedByTsunami = new List<HitPiece>();
	private PieceAndTurnController pieceAndTurnController;
	private BoardModel boardModel;
	/// <summary>
	/// Perpendicular unit steps set by BuildLines; the sideways push reuses them to pick a side for
	/// pieces on the middle line.
	/// </summary>
	private IntPoint2D leftDir;
	private IntPoint2D rightDir;
	/// <summary>
	/// Marks the middle line and a zero aim.
	/// </summary>
	private static readonly IntPoint2D directionNotSpecified = new IntPoint2D(0, 0);

	/// <summary>
	/// The same component builds every cast, so the lists are cleared first; otherwise entries from
	/// an earlier cast would add extra hits.
	/// </summary>
	internal override ISequenceNode BuildSequence(Boardgame.GameplayEffects.AbilityContext abilityContext, GameContext gameContext) {
		piecesHitAndPushedByTsunami.Clear();
		piecesOnlyDamagedByTsunami.Clear();
		pieceAndTurnController = gameContext.pieceAndTurnController;
		boardModel = gameContext.boardModel;
		this.abilityContext = abilityContext;
		SpellSequence spellSequence = GetComponent<SpellSequence>();
		spellSequence.Setup(abilityContext, gameContext);
		SequentialSequence mainSequence = new SequentialSequence();
		mainSequence.AddSequence(spellSequence.GetInitSequence(abilityContext));
		mainSequence.AddSequence(spellSequence.GetBuildupSequence(abilityContext));
		mainSequence.AddSequence(spellSequence.GetProjectileSequence(abilityContext));
		ParallelSequence inParallel = new ParallelSequence();
		mainSequence.AddSequence(inParallel);
		IntPoint2D tile = abilityContext.targetTile;
		IntPoint2D start = abilityContext.attacker.piecePosition;
		IntPoint2D dir = tile - start;
		// Example: attacker at (0,0), target (1,0) and extendTsunamiUpToLength 5 give distance 5,
		// and the loop steps the target to (5,0). With aim (2,1) it steps to (4,2), then (6,3),
		// overshooting, but TryAddLine still caps each line at tsunamiDistance + 1 route tiles.
		int tsunamiDistance = Math.Max(IntPoint2D.ChessboardDistance(start, tile), extendTsunamiUpToLength);
		// If the target equals the attacker's tile, dir is zero and the target is not stepped.
		while (dir != directionNotSpecified && IntPoint2D.ChessboardDistance(start, tile) < tsunamiDistance) {
			tile += dir;
		}
		IRnd random = abilityContext.Random;
		// BuildLines also sets leftDir and rightDir, which the sideways push needs.
		List<Line> tsunamiLines = BuildLines(start, tile, tsunamiWidth, tsunamiDistance);
		AddHitPiecesFromLines(tsunamiLines);
		CalculateNewPiecePositions(tsunamiLines);
		// Order matters for the shared random source: VFX rolls are drawn first, then pushed hits,
		// then damage-only hits, so reordering these calls changes which value each roll gets.
		AddVFXSequences(inParallel, random, tsunamiLines);
		AddPushPieceAndDamageSequences(abilityContext, gameContext, spellSequence, inParallel, random);
		AddDamageOnlySequences(abilityContext, gameContext, spellSequence, inParallel, random);
		return mainSequence;
	}

	/// <summary>
	/// Scans every tile of every line; an empty tile or a piece that is neither movable nor
	/// damageable adds nothing.
	/// </summary>
	private void AddHitPiecesFromLines(List<Line> tsunamiLines) {
		for (int lineInd = 0; lineInd < tsunamiLines.Count; lineInd++) {
			Line line = tsunamiLines[lineInd];
			for (int segInd = 0; segInd < line.tiles.Count; segInd++) {
				Piece piece = pieceAndTurnController.FindPieceWithPosition(line.tiles[segInd], PieceAndTurnController.SearchPiece.All);
				// Example: line delay 0.2, segment 3, waveSegmentDelay 0.1 and extra 0.05 give a
				// hit at 0.55 after the parallel group starts, just after the wave VFX on that
				// tile at 0.5.
				float pushDelay = line.timeDelay + segInd * waveSegmentDelay + extraVisualDelayForAffectingPieces;
				if (IsPieceMoveableTarget(piece)) {
					piecesHitAndPushedByTsunami.Add(new HitPiece(piece, pushDelay, new IntPoint2D(lineInd, segInd)));
				}else if (IsPieceDamagableTarget(piece)) {
					piecesOnlyDamagedByTsunami.Add(new HitPiece(piece, pushDelay, new IntPoint2D(lineInd, segInd)));
				}
			}
		}
	}

	private void CalculateNewPiecePositions(List<Line> tsunamiLines) {
		switch (piecePushSetting) {
			case PiecePushSetting.PushStraight:
				CalculateForwardHitPiecesNewPositions(tsunamiLines);
				break;
			case PiecePushSetting.PushToTheSides:
				CalculateSideHitPiecesNewPositions(tsunamiLines);
				break;
			case PiecePushSetting.DontPush:
				break;
			default:
				throw new Exception($"Invalid piecePushSetting: {piecePushSetting}");
		}
	}

	/// <summary>
	/// Walks the piece's own line forward from the next tile, counting free tiles until one cannot
	/// be entered. Tiles holding other pushed pieces are passed over without counting, so pushed
	/// pieces pile up in their original order. Example on a clear 7-tile line with pushed pieces at
	/// 2 and 4: the first counts 3, 5 and 6 and lands on index 5, the second counts 5 and 6 and
	/// lands on 6.
	/// </summary>
	private void CalculateForwardHitPiecesNewPositions(List<Line> tsunamiLines) {
		foreach (HitPiece hitPiece in piecesHitAndPushedByTsunami) {
			Line line = tsunamiLines[hitPiece.lineAndSegmentIndices.x];
			int pieceIndex = hitPiece.lineAndSegmentIndices.y;
			int lineSegmentsCount = line.tiles.Count;
			int maxSegmentsToPushPieces = 0;
			for (int segmentInd = pieceIndex + 1; segmentInd < lineSegmentsCount; segmentInd++) {
				if (HitPieceExistsOnTile(line.tiles[segmentInd]))
					continue;
				// Any other piece, including damage-only ones, blocks the push here, as does a
				// wall between the previous tile and this one.
				if (!CanPieceEndUpHere(line.tiles[segmentInd], line.tiles[segmentInd - 1]))
					break;
				maxSegmentsToPushPieces += 1;
			}
			hitPiece.posAfterPush = line.tiles[pieceIndex + maxSegmentsToPushPieces];
		}
	}

	/// <summary>
	/// Pushes each piece sideways, off the wave, along a Bresenham route reaching one tile past the
	/// outer row. The distance is width / 2 - distToMiddle + 1, so with width 5 a middle-line piece
	/// goes up to 3 tiles and one on the outermost row goes 1.
	/// </summary>
	private void CalculateSideHitPiecesNewPositions(List<Line> tsunamiLines) {
		foreach (HitPiece hitPiece in piecesHitAndPushedByTsunami) {
			Line line = tsunamiLines[hitPiece.lineAndSegmentIndices.x];
			IntPoint2D dirFromMiddle = line.dirFromMiddle;
			if (dirFromMiddle == directionNotSpecified) {
				// Middle-line pieces pick left or right from a generator seeded by randomSeed plus
				// the product of the piece's x and y, rather than from the shared random source.
				dirFromMiddle = Rnd.Factory(abilityContext.randomSeed + hitPiece.piece.gridPos.min.x * hitPiece.piece.gridPos.min.y).Range(0, 2) == 0 ? leftDir : rightDir;
			}
			IntPoint2D newPieceTile = hitPiece.piece.gridPos.min + (tsunamiWidth / 2 - line.distToMiddle + 1) * dirFromMiddle;
			IntPoint2D[] route = IntPoint2D.Bresenhams(hitPiece.piece.gridPos.min, newPieceTile);
			if (route.Length == 0)
				continue;
			int maxSegmentsToPushPieces = 0;
			// route[0] is taken as the piece's own tile, so counting starts at 1 and a count of 0
			// leaves the piece in place; skipped and counted tiles work as in the forward push.
			for (int i = 1; i < route.Length; i++) {
				if (HitPieceExistsOnTile(route[i]))
					continue;
				if (!CanPieceEndUpHere(route[i], route[i - 1]))
					break;
				maxSegmentsToPushPieces += 1;
				// Stops after the first counted tile that lies outside every wave line, so a piece
				// travels at most one tile beyond the wave.
				if (!TileGotHitByTsunami(route[i], tsunamiLines)) break;
			}

			hitPiece.posAfterPush = route[maxSegmentsToPushPieces];
		}
	}

	/// <summary>
	/// For each pushed piece: wait its delay, then, unless pushing is off, tween to the landing
	/// tile and commit the new position, then play the hit; all pieces run side by side in the
	/// parallel group.
	/// </summary>
	private void AddPushPieceAndDamageSequences(Boardgame.GameplayEffects.AbilityContext abilityContext, GameContext gameContext, SpellSequence spellSequence, ParallelSequence inParallel, IRnd random) {
		for (var i = 0; i < piecesHitAndPushedByTsunami.Count; i++) {
			HitPiece hitPiece = piecesHitAndPushedByTsunami[i];
			Piece piece = hitPiece.piece;
			IntPoint2D pieceTilePos = piece.gridPos.min;
			SequentialSequence subSequence = new SequentialSequence();
			subSequence.AddSequence(new WaitSequenceNode(hitPiece.pushDelay));
			if (piecePushSetting != PiecePushSetting.DontPush) {
				IntPoint2D posAfterPush = hitPiece.posAfterPush;
				// Tween time scales with chessboard distance, so pieces move at wave speed: 3
				// tiles at waveSegmentDelay 0.1 take 0.3.
				int distToMove = (posAfterPush - piece.gridPos.min).LargestAbsoluteComponent();
				var moveSequenceNode = new TweenSequenceNode(LeanTween.moveLocal(piece.GameObject, new TileRect(posAfterPush).GetWorldCenter(abilityContext.boardModel), distToMove * waveSegmentDelay));
				subSequence.AddSequence(moveSequenceNode);
				subSequence.AddSequence(new UpdatePiecePositionSequence(piece.networkID, posAfterPush, abilityContext.randomSeed, gameContext));
				// The hit then targets the landing tile rather than the starting one.
				pieceTilePos = posAfterPush;
			}

			subSequence.AddSequence(spellSequence.GetHitSequence(gameContext, GetSubContext(abilityContext, new Target(piece), pieceTilePos, random)));
			inParallel.AddSequence(subSequence);
		}
	}

	/// <summary>
	/// Damage-only pieces stay put and are hit at their current tile after the same delay scheme.
	/// </summary>
	private void AddDamageOnlySequences(Boardgame.GameplayEffects.AbilityContext abilityContext, GameContext gameContext, SpellSequence spellSequence, ParallelSequence inParallel, IRnd random) {
		foreach (HitPiece hitPiece in piecesOnlyDamagedByTsunami) {
			Piece piece = hitPiece.piece;
			SequentialSequence subSequence = new SequentialSequence();
			subSequence.AddSequence(new WaitSequenceNode(hitPiece.pushDelay));
			subSequence.AddSequence(spellSequence.GetHitSequence(gameContext, GetSubContext(abilityContext, new Target(piece), piece.gridPos.min, random)));
			inParallel.AddSequence(subSequence);
		}
	}

	/// <summary>
	/// Queues one delayed action per wave tile; the effect roll is made now, during building, while
	/// the board changes happen only when the action runs.
	/// </summary>
	private void AddVFXSequences(ParallelSequence inParallel, IRnd random, List<Line> tsunamiLines) {
		foreach (Line line in tsunamiLines) {
			for (int i = 0; i < line.tiles.Count; i++) {
				IntPoint2D tile = line.tiles[i];
				bool applyTileEffect = random.Value < probabilityForTileEffectPerTile;
				// Unlike the piece hits, this delay leaves out extraVisualDelayForAffectingPieces.
				float delay = i * waveSegmentDelay + line.timeDelay;
				var lambda = new LambdaSequenceNode(() => {
					GameObject tsunamiVfx = VFXRegistry.Instance.GetVFX(vfxEffectOnAffectedTiles);
					Vector3 worldPos = boardModel.GetLocalPosForTile(tile);
					particleEmitter.Emit(tsunamiVfx, worldPos);
					if (applyTileEffect) {
						boardModel.AddTileLayer(tileEffectToApply, new TileRect(tile));
					}

					if (removeTileEffect) {
						boardModel.RemoveTileLayer(tileEffectToRemove, tile);
					}

					// Replacement is skipped whenever removal is on, and it only touches tiles
					// that already hold tilesToReplace.
					if (!removeTileEffect && replaceTileEffects && boardModel.ContainsLayer(tilesToReplace, new TileRect(tile))) {
						boardModel.RemoveTileLayer(tilesToReplace, tile);
						boardModel.AddTileLayer(replaceTilesToThis, new TileRect(tile));
					}
				});
				inParallel.AddSequence(WaitSequenceNode.AddDelay(lambda, delay));
			}
		}
	}


	/// <summary>
	/// Compares against the pushed pieces' current positions (gridPos.min), not their computed
	/// landing tiles, scanning the whole list on each call.
	/// </summary>
	private bool HitPieceExistsOnTile(IntPoint2D tile) {
		foreach (HitPiece hitPiece in piecesHitAndPushedByTsunami) {
			if (hitPiece.piece.gridPos.min == tile)
				return true;
		}
		return false;
	}

	/// <summary>
	/// Builds a single-target context for one hit: damage is either inherited or freshly rolled,
	/// the move set holds one move from the attacker's tile to targetTile costed by chessboard
	/// distance, and a new seed is drawn from random.
	/// </summary>
	private Boardgame.GameplayEffects.AbilityContext GetSubContext(Boardgame.GameplayEffects.AbilityContext abilityContext, Target target, IntPoint2D targetTile, IRnd random) {
		Damage damage = abilityContext.damage;
		if (customDamageOverride) {
			// maxDamage + 1 is passed as the upper bound, matching the Range(0, 2) left/right
			// pick, so min 3 and max 5 roll 3, 4 or 5.
			int rolledDamage = random.Range(minDamage, maxDamage + 1);
			damage = abilityContext.damage.CloneWithNewDamage(rolledDamage, rolledDamage);
		}

		TileRect tileRect = new TileRect(abilityContext.attacker.piecePosition);
		MoveSet moves = new MoveSet(tileRect);
		moves.AddMove(targetTile, IntPoint2D.ChessboardDistance(abilityContext.attacker.piecePosition, targetTile));

		return new Boardgame.GameplayEffects.AbilityContext(
			damage,
			abilityContext.attacker,
			new[] { target },
			Array.Empty<Boardgame.BoardgameActions.AbilityBounce>(),
			targetTile,
			moves,
			abilityContext.animationHitTime,
			random.Next(),
			abilityContext.pieceAndTurnController,
			abilityContext.boardModel,
			abilityContext.overkillController
		);
	}

	/// <summary>
	/// Adds the middle line first, then side lines offset one axis step at a time, perpendicular to
	/// the aim's larger component. For aim (5,2) the offsets are (0,1) and (0,-1); for (2,5), a
	/// diagonal or a zero aim they are (1,0) and (-1,0).
	/// </summary>
	private List<Line> BuildLines(IntPoint2D source, IntPoint2D targetTile, int width, int maxDistance) {
		List<Line> lines = new List<Line>();
		IntPoint2D targetDir = targetTile - source;
		// Scaling the unit aim by 100 gives a distant point used to measure how far ahead or
		// behind each side row starts; a zero aim normalizes to zero, so that point is then the
		// source itself.
		Vector2 normDir = new Vector2(targetDir.x, targetDir.y).normalized * 100;
		TryAddLine(lines, source, targetTile, 0, maxDistance, directionNotSpecified, 0);
		int horizontalLinesCount = (width - 1) / 2;
		int verticalDir = Math.Abs(targetDir.y) < Math.Abs(targetDir.x) ? 0 : 1;
		int horizontalDir = Math.Abs(targetDir.x) > Math.Abs(targetDir.y) ? 1 : 0;
		IntPoint2D fakeLongerTile = source + new IntPoint2D(Mathf.RoundToInt(normDir.x), Mathf.RoundToInt(normDir.y));
		float distToFakeTile = IntPoint2D.Distance(source, fakeLongerTile);
		IntPoint2D dirLeft = new IntPoint2D(verticalDir, horizontalDir);
		leftDir = dirLeft;
		rightDir = -dirLeft;
		SideLinesData sideLinesData = new SideLinesData{
			sourceTile = source,
			maxLines = horizontalLinesCount,
			sourceDistanceToTarget = distToFakeTile,
			fakePointToCheckDistanceTo = fakeLongerTile,
			maxDistance = maxDistance,
			targetTile = targetTile
		};
		AddSideLines(leftDir, sideLinesData, lines);
		AddSideLines(rightDir, sideLinesData, lines);
		// Side delays go negative when a row starts ahead of the middle one; shifting every line
		// by the smallest delay moves the earliest to 0 and keeps the same spacing.
		float minDelay = lines.Min(line => line.timeDelay);
		if (minDelay < 0){
			lines.ForEach(line => line.timeDelay += -minDelay);
		}
		return lines;
	}

	/// <summary>
	/// Steps each row's start and end tiles sideways together, so every side row runs parallel to
	/// the middle one; the first start tile that stops the wave ends all further rows on that side.
	/// </summary>
	private void AddSideLines(IntPoint2D dirFromSource, SideLinesData sideLinesData, List<Line> lines) {
		IntPoint2D tile = sideLinesData.sourceTile;
		IntPoint2D firstTileInLine = sideLinesData.targetTile;
		IntPoint2D prevLineStartTile = IntPoint2D.Invalid;
		for (int i = 0; i < sideLinesData.maxLines; i++) {
			prevLineStartTile = tile; 
			tile += dirFromSource;
			firstTileInLine += dirFromSource;
			if (ShouldStopWaveEntirely(tile, prevLineStartTile))
				break;
			// The delay is how much closer the row start is to the far point than the source is,
			// in segment delays, plus sideLineDelayMultiplier per row out. Example: aim (1,0),
			// source (0,0) and row start (0,1) are about 100.005 from (100,0), so the first term
			// is about -0.005 * waveSegmentDelay.
			float timeDelay = (sideLinesData.sourceDistanceToTarget - IntPoint2D.Distance(tile, sideLinesData.fakePointToCheckDistanceTo)) * waveSegmentDelay + (i + 1) * sideLineDelayMultiplier;
			TryAddLine(lines, tile, firstTileInLine, timeDelay, sideLinesData.maxDistance, dirFromSource, i + 1);
		}
	}

	/// <summary>
	/// Follows the Bresenham route from source to targetTile, keeps at most maxDistance + 1 tiles
	/// and cuts the line at the first tile that stops the wave. A line left with no tiles is not
	/// added, so line indices refer only to rows that exist.
	/// </summary>
	private void TryAddLine(List<Line> lines, IntPoint2D source, IntPoint2D targetTile, float timeDelay, int maxDistance, IntPoint2D dirFromMiddle, int distFromMiddle) {
		IntPoint2D[] route = IntPoint2D.Bresenhams(source, targetTile);
		List<IntPoint2D> hitList = null;
		int lengthHitList = Math.Min(route.Length, maxDistance + 1);
		for (int i = 0; i < lengthHitList; i++) {
			IntPoint2D tile = route[i];
			IntPoint2D prevTile;
			// For the first tile, the source itself serves as the previous tile for the wall
			// check.
			if (i == 0)
				prevTile = source;
			else
				prevTile = route[i-1];
			if (ShouldStopWaveEntirely(tile, prevTile))
				break;
			hitList ??= new List<IntPoint2D>();
			hitList.Add(tile);
		}

		if (hitList == null || hitList.Count == 0)
			return;
		lines.Add(new Line(hitList, timeDelay, dirFromMiddle, distFromMiddle));
	}

	/// <summary>
	/// With pushing on, any unwalkable tile or wall crossing ends a line, since pieces must be able
	/// to travel it. With pushing off, a line ends only at tiles that are both unwalkable and
	/// view-blocking, besides missing tiles and view-blocking interactables.
	/// </summary>
	private bool ShouldStopWaveEntirely(IntPoint2D tile, IntPoint2D previousTile) {
		// Is there an interactable blocking visibility? stop wave
		Piece piece = pieceAndTurnController.FindPieceWithPosition(tile, PieceAndTurnController.SearchPiece.All);
		if (piece != null && piece.IsInteractable()) {
			Interactable interactableComponent = piece.GetInteractable();
			if (interactableComponent != null && interactableComponent.blocksVisibility)
				return true;
		}

		// If tile doesn't exist, stop wave
		if (!boardModel.TileExist(tile))
			return true;

		// If tsunami is pushing pieces, check walkability when stopping the wave
		if (piecePushSetting != PiecePushSetting.DontPush)
			return !boardModel.IsWalkable(tile) || boardModel.tileSet.WallInTheWayOfMove(previousTile, tile);

		return !boardModel.IsWalkable(tile) && boardModel.tileSet.BlocksView(tile);
	}

	/// <summary>
	/// A landing tile must exist, be walkable, have no wall between it and the previous tile, and
	/// hold no piece at all.
	/// </summary>
	private bool CanPieceEndUpHere(IntPoint2D tile, IntPoint2D previousTile) {
		// Boardmodel contains the tile?
		if (!boardModel.TileExist(tile))
			return false;
		// Tile walkable?
		if (!boardModel.IsWalkable(tile) || boardModel.tileSet.WallInTheWayOfMove(previousTile, tile))
			return false;
		// Is there a piece?
		return pieceAndTurnController.FindPieceWithPosition(tile, PieceAndTurnController.SearchPiece.All) == null;
	}

	/// <summary>
	/// Movable means damageable and also not carrying the Immovable piece type.
	/// </summary>
	private bool IsPieceMoveableTarget(Piece piece) {
		return IsPieceDamagableTarget(piece) && !piece.HasPieceType(DataKeys.PieceType.Immovable);
	}

	/// <summary>
	/// Damageable means present, not the attacker, and a valid effect target for the attacker's
	/// team.
	/// </summary>
	private bool IsPieceDamagableTarget(Piece piece) {
		return piece != null && piece != abilityContext.attacker.piece && AbilityObject.IsValidEffect(piece, abilityContext.attacker.piece.Team);
	}

	private bool TileGotHitByTsunami(IntPoint2D tile, List<Line> lines) {
		foreach (Line line in lines) {
			foreach (IntPoint2D lineTile in line.tiles) {
				if (lineTile == tile)
					return true;
			}
		}

		return false;
	}
}
