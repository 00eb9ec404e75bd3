/*
 * Base for views shown over a board piece: Initialize records the piece id, the owning info and
 * the transform, lets the subclass build its view, then hides it. Show notifies
 * OnVisibilityChanged and toggles the GameObject, and ShowForDuration shows the view, then hides
 * it after HideDelay seconds unless the piece is still touched or shown for a held card.
 * Subclasses also implement PollForChange for repeated updates.
 */
using System.Collections;
using Boardgame.BoardEntities;
using UnityEngine;

namespace Boardgame.BoardPiece;

public abstract class PlayerFacingInfo : MonoBehaviour
{
	[System.Serializable]
	public struct ViewVisibility
	{
		public bool showOnTouch;

		public bool showOnGrab;

		public bool alwaysShow;
	}

	[HideInInspector]
	public bool isShowingForDuration;

	protected Coroutine showCoroutine;

	[SerializeField]
	private float showDelay;

	public ViewVisibility defaultVisibility;

	public ViewVisibility downedVisibility;

	public Transform pieceTrans { get; private set; }

	public int pieceId { get; private set; }

	public AbovePieceInfo abovePieceInfo { get; private set; }

	public float ShowDelay => showDelay;

	public void Initialize(Piece piece, AbovePieceInfo abovePieceInfo, Transform pieceTrans, PieceAndTurnController pieceAndTurnController)
	{
		pieceId = piece.networkID;
		this.abovePieceInfo = abovePieceInfo;
		this.pieceTrans = pieceTrans;
		InitializeView(piece, pieceAndTurnController);
		Show(doShow: false);
	}

	protected abstract void InitializeView(Piece piece, PieceAndTurnController pieceAndTurnController);

	public void Show(bool doShow)
	{
		// The hook runs before activation changes, so on hiding the subclass is still active when
		// notified.
		OnVisibilityChanged(doShow);
		base.gameObject.SetActive(doShow);
	}

	protected virtual void OnVisibilityChanged(bool visible)
	{
	}

	public void ShowForDuration()
	{
		// Show comes first because Unity coroutines only start on an active GameObject.
		Show(doShow: true);
		// Restarting the timer makes repeated calls extend the visible time instead of stacking
		// hides.
		if (showCoroutine != null)
		{
			StopCoroutine(showCoroutine);
		}
		showCoroutine = StartCoroutine(ShowCoroutine());
	}

	private IEnumerator ShowCoroutine()
	{
		isShowingForDuration = true;
		yield return new WaitForSeconds(HideDelay);
		isShowingForDuration = false;
		if (!abovePieceInfo.IsTouching && !abovePieceInfo.IsShowingDueToHeldCard)
		{
			Show(doShow: false);
		}
	}

	protected virtual float HideDelay => 2f;

	public abstract bool PollForChange(PieceAndTurnController pieceAndTurnController);
}
