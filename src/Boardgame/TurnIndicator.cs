/*
 * Shows a coloured beam and base effect on a piece during its turn. OnAssembled spawns both hidden
 * under the wobble holder, puts the beam at head height, and subscribes to new-turn and grab
 * events. OnNewTurn records whether it is this piece's turn, recolours, and shows or hides the
 * indicator. It listens for ended actions only during this piece's turn, and OnActionEnded reshows
 * the beam while action points remain. A local grab hides everything, and releasing restores it on
 * this piece's turn. OnDestroy undoes the subscriptions.
 */
using Prototyping;
using Boardgame.BoardEntities;
using Fidelity.UnityMisc;
using Boardgame;
using UnityEngine;

namespace Boardgame {
namespace BoardPiece {
public class TurnIndicator : MonoBehaviour, IBoardPieceComponent
{
	bool enableTurnIndication = true;

	GameObject indicatorBeam;
	GameObject indicatorBase;
	Transform characterBaseTransform;

	Grabbable grabbable;

	/// <summary>
	/// Unity's module struct forwards writes to its particle system, so setting startColor on this
	/// copy recolours the base effect.
	/// </summary>
	ParticleSystem.MainModule baseParticleMainModule;
	ParticleSystem.MainModule beamParticleMainModule;

	int thisPieceId;
	bool isMyTurn;
	PieceAndTurnController pieceAndTurnController;
	bool isListeningForActionEnded;
	TurnIndicatorBeamView beamView;

	public void OnAssembled(BoardPieceContext context)
	{
		pieceAndTurnController = context.gameContext.pieceAndTurnController;
		thisPieceId = context.pieceId;
		characterBaseTransform = context.wobbleHolder.transform;
		this.grabbable = context.grabbable;

		// Always uses the first base prefab in the registry.
		indicatorBeam = Instantiate(CommonRegistry.Instance.playerIndicatorBeam, characterBaseTransform);
		indicatorBase = Instantiate(CommonRegistry.Instance.playerIndicatorBases[0], characterBaseTransform);
		indicatorBeam.SetActive(false);
		indicatorBase.SetActive(false);
		indicatorBeam.transform.localPosition = Vector3.zero;
		indicatorBase.transform.localPosition = Vector3.zero;
		baseParticleMainModule = indicatorBase.GetComponent<ParticleSystem>().main;
		beamView = indicatorBeam.GetComponent<TurnIndicatorBeamView>();

		indicatorBeam.transform.parent = context.wobbleHolder.transform;

		if (context.pieceInternalAssets.headTransform != null) {
			// The beam's local y is the world distance from the wobble holder to the head; a head
			// 1.8 units away puts the beam at y 1.8, and with no head it falls back to 3.
			float height = Vector3.Distance(context.wobbleHolder.transform.position, context.pieceInternalAssets.headTransform.position);
			indicatorBeam.transform.localPosition = Vector3.zero + new Vector3(0, height, 0);
		} else {
			indicatorBeam.transform.localPosition = new Vector3(0, 3, 0);
		}

		PieceAndTurnController.OnNewTurn += OnNewTurn;

		grabbable.OnGrabStatusChanged += OnGrabStatusChanged;
	}

	void OnDestroy()
	{
		ListenForActionEnded(false);
		PieceAndTurnController.OnNewTurn -= OnNewTurn;

		if (grabbable != null) {
			grabbable.OnGrabStatusChanged -= OnGrabStatusChanged;
		}
		LeanTween.cancel(indicatorBeam);
	}

	void SetBeamColor()
	{
		if (GameHub.GetGameMode == GameHub.GameMode.PVP) {
			SetPVPColor();
		} else {
			SetPVEColor();
		}
	}

	void SetPVEColor()
	{
		// Colour is applied only when the piece maps to a player slot; otherwise the previous
		// colour stays.
		if (pieceAndTurnController.TryGetPlayerSlotFromPieceId(thisPieceId, out int slot)) {
			pieceAndTurnController.TryGetPlayerPieceIndexFromPieceId(thisPieceId, out int pieceIndex);
			var color = CommonRegistry.Instance.colorConfigs.GetColorForPlayerSlot(slot, pieceIndex);
			SetColor(color);
		}
	}

	void SetPVPColor()
	{
		// The team comes from the piece as found in the turn queue.
		var team = pieceAndTurnController.GetPiece(thisPieceId, PieceAndTurnController.SearchPiece.TurnQueue).Team;
		var color = TeamData.GetColor(team);
		SetColor(color);
	}

	void SetColor(Color color)
	{
		baseParticleMainModule.startColor = color;
		beamView.SetColor(color);
	}

	void OnGrabStatusChanged(Grabbable who, HandId handId, bool grabbing)
	{
		// Grabs by remote hands are ignored; only local grabs hide or restore the indicator.
		if (handId.HandType == HandType.Remote) {
			return;
		}

		if (grabbing) {
			indicatorBeam.SetActive(false);
			indicatorBase.SetActive(false);
			beamView.HideAndDeactivate();
		} else {
			if (enableTurnIndication && isMyTurn) {
				indicatorBase.SetActive(true);
				beamView.ActivateAndShow();
			}
		}
	}

	public void DisableTurnIndication()
	{
		enableTurnIndication = false;
	}

	public void EnableTurnIndication()
	{
		enableTurnIndication = true;
	}

	/// <summary>
	/// While indication is disabled, new turns are ignored entirely, so isMyTurn and the
	/// action-ended subscription keep their previous values.
	/// </summary>
	void OnNewTurn(int pieceId)
	{
		if (!enableTurnIndication) {
			return;
		}
		
		isMyTurn = pieceId == thisPieceId;
		SetBeamColor();
		// Subscribing and then applying isMyTurn leaves the handler subscribed only during this
		// piece's turn; the guard in ListenForActionEnded keeps it from being added twice.
		ListenForActionEnded(true);
		DoShowPlayerBeam(isMyTurn);
		ListenForActionEnded(isMyTurn);
	}

	void DoShowPlayerBeam(bool show)
	{
		if (show) {
			indicatorBeam.SetActive(true);
			beamView.ActivateAndShow();
			indicatorBase.SetActive(true);
		} else {
			// Pending tweens on the beam are cancelled before hiding, so they cannot act on it
			// while hidden.
			LeanTween.cancel(indicatorBeam);
			indicatorBeam.SetActive(false);
			beamView.HideAndDeactivate();
			indicatorBase.SetActive(false);
		}
	}

	/// <summary>
	/// The flag makes repeated calls harmless: two turns of this piece in a row add the handler
	/// once, and a removal without a prior add is skipped.
	/// </summary>
	void ListenForActionEnded(bool doListen)
	{
		if (isListeningForActionEnded == doListen) {
			return;
		}
		
		isListeningForActionEnded = doListen;

		if (doListen) {
			PieceAndTurnController.OnActionEnded += OnActionEnded;
		} else {
			PieceAndTurnController.OnActionEnded -= OnActionEnded;
		}
	}

	void OnActionEnded()
	{
		if (!pieceAndTurnController.IsCurrentPiece(thisPieceId)) {
			return;
		}

		// only animate if has more actions, otherwise empty beam affected by onEndTurn
		if (pieceAndTurnController.GetPiece(thisPieceId).GetActionPoints() <= 0) {
			return;
		}

		DoShowPlayerBeam(true);
	}

}
}
}
