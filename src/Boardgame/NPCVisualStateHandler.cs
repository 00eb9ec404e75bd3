/*
 * Shows an NPC's point-of-interest arrow and reveals its fog of war from the interactable flags.
 * It acts only on flags that differ from the last state it handled, and Sync simply forwards to
 * the same path.
 */
using Prototyping;
using Boardgame.BoardEntities;
using UnityEngine;


namespace Boardgame {
namespace BoardPiece {
public class NPCVisualStateHandler : PieceVisualStateHandler {

	PieceFogOfWar fogOfWar;
	GameObject poiArrow;
	Vector3 poiArrowRevealedLocalPos;
	/// <summary>
	/// Starts as the type's default, so a flag already set in the first state counts as changed and
	/// is acted on.
	/// </summary>
	PieceVisualState lastState;

	public override void OnAssembled(BoardPieceContext context)
	{
		fogOfWar = context.fogOfWar;

		if (context.interactableShowPoiArrow) {
			var prefab = context.gameContext.poiSymbolNPC;
			var revealedHeight = context.characterHeightMarker.transform;

			poiArrow = Instantiate(prefab, transform, false);
			poiArrowRevealedLocalPos = revealedHeight.localPosition;
			var localPos = revealedHeight.localPosition;
			// Parks the arrow at local height 2 until discovery moves it to the height marker's
			// position.
			localPos.y = 2; // hide when not revealed.
			poiArrow.transform.localPosition = localPos;
		}

		context.piece.RegisterPieceVisualStateHandler(this);
	}

	public override void Sync(PieceVisualState pieceVisualState)
	{
		OnStateUpdated(pieceVisualState);
	}

	public override void OnStateUpdated(PieceVisualState pieceVisualState)
	{
		if (
			pieceVisualState.HasFlag(PieceVisualStateFlag.InteractableInteracted) != 
			lastState.HasFlag(PieceVisualStateFlag.InteractableInteracted)
		) {
			if (poiArrow != null) {
				poiArrow.SetActive(!pieceVisualState.HasFlag(PieceVisualStateFlag.InteractableInteracted)); // visible when not interacted.
			}
		}

		if (
			pieceVisualState.HasFlag(PieceVisualStateFlag.InteractableDiscovered) != 
			lastState.HasFlag(PieceVisualStateFlag.InteractableDiscovered)
		) {
			SetDiscoveredVisibleState(pieceVisualState.HasFlag(PieceVisualStateFlag.InteractableDiscovered));
		}

		lastState = pieceVisualState;
	}

	/// <summary>
	/// Only discovery is handled; losing the flag later leaves the fog revealed and the arrow in
	/// place.
	/// </summary>
	void SetDiscoveredVisibleState(bool discovered) {
		if (discovered) {
			if (fogOfWar != null && !fogOfWar.IsVisible) {
				fogOfWar.OnRevealed();
			}
			if (poiArrow != null) {
				poiArrow.transform.localPosition = poiArrowRevealedLocalPos;
			}
		}
	}
}
}
}
