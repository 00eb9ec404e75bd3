/*
 * Maps the elven king's visual state flags onto its animator. Continuous poses are persistent
 * bools, and one-shot actions are Animator triggers. The handler registers with the piece only if
 * the tagged animator object has a PersistentAnimatorBools component. Sync applies only the bools,
 * so a resync restores poses without replaying actions. OnStateUpdated also fires the triggers
 * whose flags are set.
 */
using Prototyping;
using Boardgame.BoardEntities;
using Fidelity.UnityMisc;
using UnityEngine;


namespace Boardgame {
namespace BoardPiece {
public class ElvenKingVisualStateHandler : PieceVisualStateHandler {
	PersistentAnimatorBools animator;
	GameObject animatorGO;

	public override void OnAssembled(BoardPieceContext context)
	{
		animatorGO = context.tags.GetTagged(BoardPieceTag.Tags.AttackAnimator);
		if (animatorGO == null) {
			return;
		}

		animator = animatorGO.GetComponent<PersistentAnimatorBools>();
		if (animator == null) {
			return;
		}

		context.piece.RegisterPieceVisualStateHandler(this);
	}

	public override void Sync(PieceVisualState pieceVisualState)
	{
		UpdateAnimator(pieceVisualState, true);
	}

	public override void OnStateUpdated(PieceVisualState pieceVisualState)
	{
		UpdateAnimator(pieceVisualState, false);
	}

	/// <summary>
	/// Each bool mirrors its own flag on every call, so clearing a flag ends that pose. The flags
	/// are independent, so several bools can be true at once.
	/// </summary>
	void UpdateAnimator(PieceVisualState pieceVisualState, bool isSyncing)
	{
		if (animator == null) {
			return;
		}

		// Sitting idle
		animator.SetBool("SitIdle", pieceVisualState.HasFlag(PieceVisualStateFlag.ElvenKingSitting));

		// SittingTeleport
		animator.SetBool("Sitting_Teleport", pieceVisualState.HasFlag(PieceVisualStateFlag.ElvenKingSittingTeleport));

		// Teleport standing landing 
		animator.SetBool("Teleport_Landing_Standing", pieceVisualState.HasFlag(PieceVisualStateFlag.ElvenKingTeleportLandingStanding));

		// Standing idle
		animator.SetBool("Idle_Standing", pieceVisualState.HasFlag(PieceVisualStateFlag.ElvenKingStanding));

		// Standing teleport
		animator.SetBool("Idle_Standing_Teleport_Start", pieceVisualState.HasFlag(PieceVisualStateFlag.ElvenKingStandingTeleportStart));

		// Teleport landing sitting
		animator.SetBool("Teleport_Landing_Sitting", pieceVisualState.HasFlag(PieceVisualStateFlag.ElvenKingTeleportLandingSitting));
		
		// Downed
		animator.SetBool("Downed", pieceVisualState.HasFlag(PieceVisualStateFlag.ElvenKingDowned));

		// ShockWave
		animator.SetBool("ShockWaveState", pieceVisualState.HasFlag(PieceVisualStateFlag.ElvenKingShockWave));

		// Triggers start one-shot animations; firing them during a sync would replay actions that
		// have already happened.
		if (isSyncing) {
			return;
		}

		// ShockWave
		if (pieceVisualState.HasFlag(PieceVisualStateFlag.ElvenKingShockWaveTrigger)) {
			// The Animator is looked up on the same object as the persistent bools; if it is
			// missing, the null-conditional skips the trigger.
			animatorGO.GetComponent<Animator>()?.SetTrigger("ShockWave_Trigger");
		}

		// Sitting_Direct_Hands_Trigger
		if (pieceVisualState.HasFlag(PieceVisualStateFlag.ElvenKingDirectHandsTrigger)) {
			animatorGO.GetComponent<Animator>()?.SetTrigger("Sitting_Direct_Hands_Trigger");
		}

		// Sitting_SummonSpell_Trigger
		if (pieceVisualState.HasFlag(PieceVisualStateFlag.ElvenKingSummonSpellTrigger)) {
			animatorGO.GetComponent<Animator>()?.SetTrigger("Sitting_SummonSpell_Trigger");
		}

		// Standing_DeathBeamSpell
		if (pieceVisualState.HasFlag(PieceVisualStateFlag.ElvenKingStandingDeathBeamTrigger)) {
			animatorGO.GetComponent<Animator>()?.SetTrigger("Standing_DeathBeamSpell");
		}

		// DeathFlurrySpell
		if (pieceVisualState.HasFlag(PieceVisualStateFlag.ElvenKingDeathFlurrySpellTrigger)) {
			animatorGO.GetComponent<Animator>()?.SetTrigger("DeathFlurrySpell");
		}

		// Melee
		if (pieceVisualState.HasFlag(PieceVisualStateFlag.ElvenKingMeleeTrigger)) {
			animatorGO.GetComponent<Animator>()?.SetTrigger("Melee_Trigger");
		}
	}
}
}
}
