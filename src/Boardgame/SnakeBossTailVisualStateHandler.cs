/*
 * Hides and shows the snake boss tail from the SnakeBossHiding flag. The animator's Spawn bool is
 * set to the opposite of the flag, and the box collider is shifted down by its own height while
 * hiding. A missing animator or collider only logs a warning: the handler still registers and
 * skips that part. Sync takes the same path as updates.
 */
using Prototyping;
using Boardgame.BoardEntities;
using Fidelity.UnityMisc;
using UnityEngine;


namespace Boardgame {
namespace BoardPiece {
public class SnakeBossTailVisualStateHandler : InteractableVisualStateHandler {

	PersistentAnimatorBools animator;
	BoxCollider pieceCollider;
	Vector3 pieceColliderCenterWhenVisible;
	Vector3 pieceColliderCenterWhenHidden;

	public override void OnAssembled(BoardPieceContext context)
	{
		animator = context.tags.TryGetComponentOnTaggedGameObject<PersistentAnimatorBools>(BoardPieceTag.Tags.AttackAnimator);
		if (animator == null) {
			RG.LogWarn("Snake boss tail animator not found. Is there an AttackAnimator tag on the same GameObject as the animator object?");
		}

		pieceCollider  = context.piece.GameObject.GetComponent<BoxCollider>();
		if (pieceCollider == null) {
			RG.LogWarn("Snake boss tail box collider not found. Is there a BoxCollider component on the tail GameObject?");
		} else {
			pieceColliderCenterWhenVisible = pieceCollider.center;
			// For a center y of 0.5 and a size y of 1, the hidden center is -0.5, so the box spans
			// -1..0 instead of 0..1 and sits just below its visible place.
			pieceColliderCenterWhenHidden = new Vector3(
				pieceCollider.center.x,
				pieceCollider.center.y - pieceCollider.size.y,
				pieceCollider.center.z
			);
		}

		context.piece.RegisterPieceVisualStateHandler(this);
	}

	public override void Sync(PieceVisualState pieceVisualState)
	{
		OnStateUpdated(pieceVisualState);
	}

	public override void OnStateUpdated(PieceVisualState pieceVisualState)
	{
		UpdateAnimator(pieceVisualState);
		ToggleColliderOnOrOff(pieceVisualState);
	}

	void UpdateAnimator(PieceVisualState pieceVisualState)
	{
		if (animator == null) {
			return;
		}

		if (pieceVisualState.HasFlag(PieceVisualStateFlag.SnakeBossHiding)) {
			animator.SetBool("Spawn", false);
		} else {
			animator.SetBool("Spawn", true);
		}
	}

	void ToggleColliderOnOrOff(PieceVisualState pieceVisualState) {
		if (pieceCollider == null) {
			return;
		}

		if (pieceVisualState.HasFlag(PieceVisualStateFlag.SnakeBossHiding)) {
			pieceCollider.center = pieceColliderCenterWhenHidden;
		} else {
			pieceCollider.center = pieceColliderCenterWhenVisible;
		}
	}
}
}
}
