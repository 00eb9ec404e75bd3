/*
 * Turns up to maxPieces randomly chosen living pieces of one configured type berserk, skipping the
 * caster. Candidates come from the turn queue. The chosen pieces are animated one after another in
 * a single sequential sequence, each ending with the berserk state being applied.
 */
namespace Boardgame.GameplayEffects
{
	using Boardgame.BoardEntities;
	using Boardgame.BoardEntities.Abilities;
	using Boardgame.Data;
	using Boardgame.GameplayEffects.Sequences;
	using Boardgame.Sequence;
	using System;
	using System.Collections.Generic;
	using DataKeys;
	using System.Linq;
	using UnityEngine;

	public class MakeBerserk : GameplaySequence
	{
		internal override Sequence.ISequenceNode BuildSequence(AbilityContext abilityContext, GameContext gameContext)
		{
			var eligiblePieces = new List<Piece>();
			foreach (var piece in gameContext.pieceAndTurnController.Pieces(PieceAndTurnController.SearchPiece.TurnQueue))
			{
				if (!piece.HasPieceType(pieceTypeToTurnBerserk))
					continue;
				if (piece.IsDead())
					continue;
				if (piece == abilityContext.attacker.piece)
					continue;
				eligiblePieces.Add(piece);
			}

			// Returning null means there is nothing to play when no candidate exists.
			if (eligiblePieces.Count == 0)
				return null;

			// The shuffle uses the ability's deterministic random, so the pick is reproducible;
			// for example, three candidates with maxPieces 1 yield one of them.
			if (eligiblePieces.Count > 1)
				abilityContext.Random.DeterministicShuffle(ref eligiblePieces);

			var setBerserkSeq = new Sequence.SequentialSequence();
			int piecesToActOn = Mathf.Min(maxPieces, eligiblePieces.Count);
			for (int i = 0; i < piecesToActOn; i++)
			{
				var piece = eligiblePieces[i];
				setBerserkSeq
					.AddSequence(new LambdaSequenceNode(piece.AnimateWobble))
					.AddSequence(new WaitSequenceNode(seconds: 0.5f))
					.AddSequence(new RotatePieceTowardsPointSequence(gameContext, piece, abilityContext.targetTile, radiansPerSecond: Mathf.PI))
					.AddSequence(new LambdaSequenceNode(() => {
						// Duration -1 is passed as the override; player pieces get PlayerBerserk
						// instead of Berserk.
						piece.EnableEffectState(piece.IsPlayer() ? DataKeys.EffectStateType.PlayerBerserk : DataKeys.EffectStateType.Berserk, overrideDuration: -1);
					}));
			}

			return setBerserkSeq;
		}

		[Header("Make berserk settings")]
		public DataKeys.PieceType pieceTypeToTurnBerserk = PieceType.Boss;
		public int maxPieces = 1;
	}
}
