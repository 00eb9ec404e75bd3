/*
 * Raises or lowers boss hands. It looks for a valid piece on the target tile and, failing that,
 * takes every piece on the board that passes the same target filter. Hands are handled one after
 * another: for each, it may play a heal sound, heal and wait, then switches the hand's statuses
 * and visual flags and plays the reached sound. A one-second wait closes the sequence. When no
 * hand is found, no steps are added at all.
 */
using System.Collections.Generic;
using Boardgame;
using Boardgame.Board;
using Boardgame.BoardEntities;
using Boardgame.BoardEntities.Abilities;
using Boardgame.Data;
using Boardgame.Sequence;
using Fidelity.UnityMisc;
using UnityEngine;
using DataKeys;

namespace Boardgame.GameplayEffects.Sequences
{
	[System.Serializable]
	public class RaiseOrLowerHandsSettings
	{
		public SoundTriggerCollection onTargetReachedSound;
		
		public SoundTriggerCollection onHealSound;
		
		public EffectStateType[] statusesToAdd;
		
		public EffectStateType[] statusesToRemove;
		
		public BoardPiece.PieceVisualStateFlag[] newVisualStateFlags;
		
		/// <summary>
		/// Healing is skipped when this is zero or below, and for hands already at their starting
		/// health.
		/// </summary>
		public int healAmount;
		
		public float waitAfterHeal = 1f;
	}

	public class EnemyRaiseOrLowerHandsSequence : SequentialSequence
	{
		const float waitBeforeEnding = 1;

		public EnemyRaiseOrLowerHandsSequence(GameContext gameContext, RaiseOrLowerHandsSettings settings, int randomSeed, IntPoint2D target, Team attackerTeam, List<Ability.TeamMode> validTargetTeams, List<PieceType> validTargetTypes, List<PieceType> invalidTargetTypes)
		{
			Piece piece = gameContext.pieceAndTurnController.FindPieceWithPosition(target, PieceAndTurnController.SearchPiece.All);

			// A valid piece on the target tile limits the effect to that hand; otherwise every
			// valid hand is affected. Example: targeting an empty tile affects every matching hand
			// on the board.
			Piece[] foundHands = IsValidHand(piece, validTargetTeams, validTargetTypes, invalidTargetTypes, attackerTeam)
				? new Piece[] { piece } : FindAllValidHands(gameContext.pieceAndTurnController, validTargetTeams, validTargetTypes, invalidTargetTypes, attackerTeam);

			if (foundHands.Length == 0)
			{
				return;
			}

			// Built once and shared by every hand's switch step.
			BossHandSwitchStateData switchStateData = new BossHandSwitchStateData(settings.statusesToRemove, settings.statusesToAdd, settings.newVisualStateFlags);
			
			foreach (Piece hand in foundHands)
			{
				// Example: healAmount 3 on a hand at 4 of 10 health queues the heal sound, the
				// heal and the wait, while a hand at 10 of 10 goes straight to the state switch.
				if (settings.healAmount > 0 && hand.GetHealth() < hand.GetPieceConfig().StartHealth)
				{
					AddSequence(new LambdaSequenceNode(() =>
					{		
						settings.onHealSound.InjectHapticModule(gameContext.hapticModule);
						settings.onHealSound.Play(hand.GetPieceInternalAssets().pieceAnimator.transform, randomSeed);
					}));
					AddSequence(new Heal.HealSequence(hand, settings.healAmount, gameContext.pieceAndTurnController));
					AddSequence(new WaitSequenceNode(settings.waitAfterHeal));
				}

				AddSequence(new LambdaSequenceNode(() =>
				{		
					EnemyBossHandSwitchStateHelper.SwitchState(hand, switchStateData);
				}));
				
				// This parallel sequence holds only the reached sound.
				ParallelSequence soundAndTween = new ParallelSequence();
				
				soundAndTween.AddSequence(new LambdaSequenceNode(() =>
				{		
					settings.onTargetReachedSound.InjectHapticModule(gameContext.hapticModule);
					settings.onTargetReachedSound.Play(hand.GetPieceInternalAssets().pieceAnimator.transform, randomSeed);
				}));

				AddSequence(soundAndTween);
			}
			
			AddSequence(new WaitSequenceNode(waitBeforeEnding));
		}
		
		/// <summary>
		/// A null piece, as on an empty target tile, is never valid.
		/// </summary>
		private bool IsValidHand(Piece piece, List<Ability.TeamMode> validTeamModes, List<PieceType> validTargetTypes, List<PieceType> invalidTargetTypes, Team attackerTeam)
		{
			return piece != null 
			       && AreaOfEffect.IsValidTarget(validTargetTypes, invalidTargetTypes, validTeamModes, piece, attackerTeam);
		}
		
		Piece[] FindAllValidHands(PieceAndTurnController pieceAndTurnController, List<Ability.TeamMode> validTeamModes, List<PieceType> validTargetTypes, List<PieceType> invalidTargetTypes, Team attackerTeam)
		{
			return pieceAndTurnController.GetPieces(p => AreaOfEffect.IsValidTarget(validTargetTypes, invalidTargetTypes, validTeamModes, p, attackerTeam));
		}
		
	}
}
