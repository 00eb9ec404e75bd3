/*
 * Turns a GameObject about world up until it faces a point, as a sequence node that finishes when
 * the rotation tween completes. The constructors turn a piece, a tile or a GameObject into the
 * object to rotate and a world point to face. OnStarted works out the turn and starts the tween,
 * and Tick does nothing. OnCancelled stops the tween if it is still running.
 */
using Boardgame.Board;
using Boardgame.BoardEntities;
using Boardgame.Data;
using Boardgame.Sequence;
using UnityEngine;

namespace Boardgame.GameplayEffects.Sequences
{
	public class RotatePieceTowardsPointSequence : SequenceNode
	{
		GameObject gameObject;
		Vector3 lookAt;
		float radiansPerSecond;
		bool isDone;

		/// <summary>
		/// Holds -1 until a tween is started, so cancelling before then does nothing.
		/// </summary>
		int tweendId = -1;

		public RotatePieceTowardsPointSequence(GameObject gameObject, Vector3 lookAt, float radiansPerSecond = Mathf.PI)
		{
			this.gameObject = gameObject;
			this.lookAt = lookAt;
			this.radiansPerSecond = radiansPerSecond;
		}

		/// <summary>
		/// Faces the minimum corner tile of the target piece's grid rectangle.
		/// </summary>
		public RotatePieceTowardsPointSequence(GameContext gameContext, Piece from, Piece to, float radiansPerSecond = Mathf.PI) : this(gameContext, from, to.gridPos.min, radiansPerSecond)
		{

		}
		
		public RotatePieceTowardsPointSequence(GameContext gameContext, Piece from, IntPoint2D to, float radiansPerSecond = Mathf.PI)
		{
			this.gameObject = from.GameObject;
			lookAt = gameContext.boardModel.GetLocalPosForTile(to);
			this.radiansPerSecond = radiansPerSecond;
		}
		
		public RotatePieceTowardsPointSequence(GameContext gameContext, GameObject gameObject, IntPoint2D lookAt, float radiansPerSecond = Mathf.PI)
		{
			this.gameObject = gameObject;
			this.lookAt = gameContext.boardModel.GetLocalPosForTile(lookAt);
			this.radiansPerSecond = radiansPerSecond;
		}

		protected override void OnStarted()
		{
			if (gameObject == null)
			{
				isDone = true;
				return;
			}

			Transform instanceTransform = gameObject.transform;

			// When the object already sits at the point there is no direction to face, so the node
			// ends at once.
			if (lookAt == instanceTransform.position)
			{
				isDone = true;
				return;
			}

			Vector3 towardsDirection = lookAt - instanceTransform.position;
			// The height difference is dropped so the object only turns and never tips.
			towardsDirection.y = 0f;
			towardsDirection = towardsDirection.normalized;

			Vector3 eulerAngles = Quaternion.LookRotation(towardsDirection, Vector3.up).eulerAngles;
			// The duration is the angle between the current facing and the target, divided by the
			// rate. Example: a 90-degree turn, π/2 radians, at the default π radians per second
			// takes 0.5 seconds. The dot product is clamped so rounding cannot push Acos outside
			// its domain.
			float animationSeconds = Mathf.Acos(Mathf.Clamp(Vector3.Dot(towardsDirection, instanceTransform.forward.normalized), -1, 1)) / radiansPerSecond;

			// An inactive object is snapped straight to the final rotation, and the node ends
			// without a tween.
			if (!gameObject.activeSelf)
			{
				instanceTransform.rotation = Quaternion.Euler(eulerAngles);
				isDone = true;
				return;
			}
			
			tweendId = LeanTween.rotate(instanceTransform.gameObject, eulerAngles, animationSeconds).setEase(LeanTweenType.easeOutQuad).setOnComplete(() =>
			{
				isDone = true;
			}).id;
		}

		public override void Tick()
		{

		}

		public override bool IsDone()
		{
			return isDone;
		}

		protected override void OnCancelled()
		{
			if(LeanTween.isTweening(tweendId))
			{
				LeanTween.cancel(tweendId);
			}
		}
	}
}
