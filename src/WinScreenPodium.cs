/*
 * Fills one podium with a player's name, colour and piece. It spawns the piece prefab at spawnSpot
 * and gives it a skin and baseplate from the player's cosmetics. Setting a podium up again
 * destroys the previous piece, and ClearPodium empties the texts and removes the piece. A lost
 * game marks the podium as downed, and the figure plays its downed pose on the next enable.
 */
using Boardgame.BoardPiece;
using Prototyping;
using UnityEngine;
using UnityEngine.UI;

public class WinScreenPodium : MonoBehaviour
{
	public struct PodiumInfo
	{
		public int podiumSlot;

		public bool isHidden;

		public string pieceName;

		public string playerName;

		public GameObject prefab;

		public Color playerColor;

		public bool gameWasWon;

		public DataKeys.BoardPieceId pieceId;

		public PlayerId playerID;
	}

	public TMPro.TMP_Text pieceNameText;

	public TMPro.TMP_Text playerNameText;

	public WinScreenHeadStats headStats;

	public Transform spawnSpot;

	private GameObject spawnedPiece;

	private Animator miniatureAnimatior;

	private bool isDowned;

	/// <summary>
	/// The texts and isDowned update even when the prefab is null. In that case no piece is
	/// spawned, and the old one has already been destroyed.
	/// </summary>
	public void SetupPodium(PodiumInfo podInfo)
	{
		pieceNameText.text = podInfo.pieceName;
		playerNameText.color = podInfo.playerColor;
		playerNameText.text = podInfo.playerName;
		isDowned = !podInfo.gameWasWon;
		if (spawnedPiece != null)
		{
			Object.Destroy(spawnedPiece);
		}
		if (!(podInfo.prefab != null))
		{
			return;
		}
		spawnedPiece = Object.Instantiate(podInfo.prefab, spawnSpot);
		SetPieceSkin(podInfo.pieceId, spawnedPiece, podInfo.playerID);
		// The added Grabbable is marked as not grabbable.
		spawnedPiece.AddComponent<Grabbable>().isGrabbable = false;
		spawnedPiece.AddComponent<WinScreenGrabbablePiece>();
		foreach (BoardPieceTag boardPieceTag in spawnedPiece.GetComponentsInChildren<BoardPieceTag>())
		{
			// If several children are tagged HeroFigure, the last one's Animator is kept.
			if (boardPieceTag.tag == BoardPieceTag.Tags.HeroFigure)
			{
				miniatureAnimatior = boardPieceTag.gameObject.GetComponent<Animator>();
			}
		}
		spawnedPiece.transform.localPosition = new Vector3(0f, 0f, 0f);
		// Turns the piece to face along the podium's negative forward axis.
		spawnedPiece.transform.rotation = Quaternion.LookRotation(-base.gameObject.transform.forward);
	}

	private void SetPieceSkin(DataKeys.BoardPieceId pieceId, GameObject piece, PlayerId playerID)
	{
		// A missing hero skin is only logged; the baseplate is swapped either way.
		DataKeys.PlayerCosmetics playerCosmeticsForPlayer = PlayerHub.GetPlayerCosmeticsForPlayer(playerID);
		HeroSkinSwap heroSkinSwap = piece.GetComponent<HeroSkinSwap>();
		GameObject heroSkinCosmetic = CosmeticHandler.GetCosmeticsForPiece(playerCosmeticsForPlayer, pieceId);
		if (heroSkinCosmetic == null)
		{
			RG.LogWarn($"Failed to switch heroSkin for piece {pieceId} since piece cosmetic was null");
		}
		else
		{
			heroSkinSwap.SwapHeroSkin(heroSkinCosmetic);
		}
		GameObject basePlateCosmetic = CosmeticHandler.GetBasePlateCosmetic(playerCosmeticsForPlayer.baseplateCosmetic);
		heroSkinSwap.SwapBaseplate(basePlateCosmetic);
	}

	private void OnEnable()
	{
		// This is the only place the parameter is set, so the pose appears when the podium is
		// enabled after SetupPodium, not during setup.
		if (isDowned && miniatureAnimatior != null)
		{
			miniatureAnimatior.SetBool("IsDowned", value: true);
		}
	}

	public void ClearPodium()
	{
		pieceNameText.text = "";
		playerNameText.text = "";
		if (spawnedPiece != null)
		{
			Object.Destroy(spawnedPiece);
			spawnedPiece = null;
		}
	}
}
