/*
 * Drives a boss hand piece's visuals from its visual state flags. On assembly it finds the tagged
 * animator object, records that object's local position and scale as the in-air pose, and
 * registers with the piece. Sync and OnStateUpdated then do the same three things: move and scale
 * the animator object between the ground and air pose, set the pose bools, and show the baseplate
 * crystal only while the hand is airborne. Sync snaps to the pose at once, while OnStateUpdated
 * tweens to it.
 */
using Fidelity.UnityMisc;
using Prototyping;
using Boardgame.BoardEntities;
using UnityEngine;


namespace Boardgame {
namespace BoardPiece {
public class BossHandVisualStateHandler : PieceVisualStateHandler {
	PersistentAnimatorBools animator;
	GameObject animatorGO;
	/// <summary>
	/// The on-ground pose is this fixed uniform scale at the local origin.
	/// </summary>
	Vector3 handOnGroundLocalScale = new Vector3(0.4f, 0.4f, 0.4f);
	Vector3 handInAirDefaultLocalScale;
	Vector3 handInAirDefaultLocalPos;
	/// <summary>
	/// Units per second for the move tween; a 3-unit drop takes 3 / 15 = 0.2 seconds.
	/// </summary>
	const float verticalMoveSpeed = 15;
	GameObject baseplateCrystalGO;

	/// <summary>
	/// Each early return leaves the handler unregistered, so it gets no state callbacks. The in-air
	/// defaults are read from whatever pose the object has at assembly.
	/// </summary>
	public override void OnAssembled(BoardPieceContext context)
	{
		animatorGO = context.tags.GetTagged(BoardPieceTag.Tags.AttackAnimator);
		if (animatorGO == null) {
			LogWarn("GameObject with AttackAnimator tag not found on boss hand.");
			return;
		}

		animator = animatorGO.GetComponent<PersistentAnimatorBools>();
		if (animator == null) {
			LogWarn("Boss hand animator not found. Is there an AttackAnimator tag on the same GameObject as the animator object?");
			return;
		}

		baseplateCrystalGO = Find.ChildByName(context.pieceTransform, "WobbleHolder/MadElvenKingHandCrystal");
        handInAirDefaultLocalPos = animator.gameObject.transform.localPosition;
        handInAirDefaultLocalScale = animator.gameObject.transform.localScale;

		context.piece.RegisterPieceVisualStateHandler(this);
	}

	public override void Sync(PieceVisualState pieceVisualState)
	{
		UpdatePiecePositionAndScale(pieceVisualState, false);
		UpdateAnimator(pieceVisualState);
        UpdateBaseplateCrystalVisibility(pieceVisualState);
	}

	public override void OnStateUpdated(PieceVisualState pieceVisualState)
	{
		UpdatePiecePositionAndScale(pieceVisualState);
		UpdateAnimator(pieceVisualState);
        UpdateBaseplateCrystalVisibility(pieceVisualState);
	}

	void UpdatePiecePositionAndScale(PieceVisualState pieceVisualState, bool useTransition = true)
	{
		if (animatorGO == null || animator == null) { Log($"No animator found!"); return; }
		var currentLocalPos = animatorGO.transform.localPosition;
        var isHandOnGround = pieceVisualState.HasFlag(PieceVisualStateFlag.HandOnGround);
		var newLocalPos = isHandOnGround ? Vector3.zero : handInAirDefaultLocalPos;
		Log($"isHandOnGround: {isHandOnGround}, newLocalPos {newLocalPos}");
		var newScale = isHandOnGround ? handOnGroundLocalScale : handInAirDefaultLocalScale;

		if (useTransition) {
			Log("Should use transition");

			// Duration grows with distance so the speed stays constant; from (0,3,0) to the origin
			// this is 3 / 15 = 0.2 s, and 0 s if already in place.
			var posVectorLength = (currentLocalPos - newLocalPos).magnitude;
			var transitionTime = posVectorLength / verticalMoveSpeed;

			// move
			LeanTween.moveLocal(animatorGO, newLocalPos, transitionTime).setEaseOutBounce();

			// scale
			LeanTween.scale(animator.gameObject, newScale, transitionTime);
		} else {
			Log("Should NOT use transition");
			animatorGO.transform.localPosition = newLocalPos;
			animatorGO.transform.localScale = newScale;
		}
	}

	/// <summary>
	/// Every bool is written on each call, so a cleared flag turns its pose off again.
	/// </summary>
	void UpdateAnimator(PieceVisualState pieceVisualState)
	{
		if (animator == null) {
			return;
		}

		// HealIdle
		animator.SetBool("HealIdle", pieceVisualState.HasFlag(PieceVisualStateFlag.HandHealPose));
		// SmashPrepare
		animator.SetBool("SmashPrepare", pieceVisualState.HasFlag(PieceVisualStateFlag.HandTelegraphSmashPose));
		// ChargePrepare
		animator.SetBool("ChargePrepare", pieceVisualState.HasFlag(PieceVisualStateFlag.HandTelegraphChargePose));
    }

    void UpdateBaseplateCrystalVisibility(PieceVisualState pieceVisualState) {
        baseplateCrystalGO.SetActive(!pieceVisualState.HasFlag(PieceVisualStateFlag.HandOnGround));
    }

	void Log(string msg)
	{
		Debug.Log($"BossHandVisualStateHandler {msg}");
	}

	void LogWarn(string msg)
	{
		Debug.LogWarning($"BossHandVisualStateHandler {msg}");
	}
}
}
}
