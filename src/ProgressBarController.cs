/*
 * Draws rank progress for the shared logic in ProgressBarControllerBase. It shows a rank number
 * with its localized name, an XP label, an XP bar that grows by stretching a mask along x, and a
 * row of cosmetic cards, one per rank in the visible window. The base class chooses the window
 * start, the current rank and the fractional progress, then calls the overridden Set methods. This
 * class only turns those numbers into text, mask scale, card art and animator state. Clicking an
 * unlocked card opens an equip page, and the scroll arrows stay hidden until the player equips or
 * cancels.
 */
using System;
using Boardgame;
using Boardgame.NonVR;
using Boardgame.PlayerData;
using Fidelity.Singleton;
using Fidelity.Localization;
using Fidelity.VectorExtensions;
using UnityEngine;
using UnityEngine.UI;

public class ProgressBarController : ProgressBarControllerBase
{
	/// <summary>
	/// Hashed once and reused as the id of every card Animator's "close" bool.
	/// </summary>
	private static readonly int CloseHash = Animator.StringToHash("close");

	public TMPro.TextMeshPro movingXPText;

	public Transform xpMask;

	public WinScreenCosmeticCard[] winScreenCosmeticCards;

	public ClickableButton leftProgressButton;

	public ClickableButton rightProgressButton;

	public Color rankNumberColor;

	public TMPro.TextMeshPro rankText;

	public TMPro.TextMeshPro rankDescriptionText;

	[Header("Equip Page")]
	public GameObject equipPage;

	public ClickableButton equipButton;

	public ClickableButton cancelEquipButton;

	public TMPro.TextMeshPro equipTitle;

	public TMPro.TextMeshPro equipDescription;

	public SpriteRenderer equipSpriteRenderer;

	/// <summary>
	/// These two constants are the mask geometry passed to CalculateXPMaskScaleX in
	/// SetCurrentXPProgressDisplay.
	/// </summary>
	private const float MaskStartScale = 0.1475388f;

	private const float MaskDiffScalePerRank = 0.3338064f;

	public ParticleSystem unlockVFX;

	/// <summary>
	/// The arrows move the card window by one rank through UpdateUnlockPosition, which clamps the
	/// result, so pressing past either end leaves the window where it is. Cancel closes the equip
	/// page and brings back the arrows that ShowEquipPage hid.
	/// </summary>
	public override void Init(GameContext gameContext, ProgressionViewBase progressionView = null)
	{
		base.Init(gameContext, progressionView);
		leftProgressButton.clickCallback = delegate
		{
			UpdateUnlockPosition(-1);
		};
		rightProgressButton.clickCallback = delegate
		{
			UpdateUnlockPosition(1);
		};
		cancelEquipButton.clickCallback = delegate
		{
			equipPage.SetActive(value: false);
			leftProgressButton.gameObject.SetActive(value: true);
			rightProgressButton.gameObject.SetActive(value: true);
		};
	}

	/// <summary>
	/// There is one card per rank, so the array length is the window width the base class uses for
	/// clamping and for the mask geometry.
	/// </summary>
	protected override int DisplayedCardCount => winScreenCosmeticCards.Length;

	protected override void SetCurrentRankDisplay(int rank)
	{
		// The localization key is built from the rank number, so rank 3 reads
		// "Ui/ranks/rankName/rank3".
		string rankName = Singleton<Locale>.Instance.GetString("Ui/ranks/rankName/rank" + rank);
		rankText.text = rank.ToString();
		rankDescriptionText.text = rankName;
	}

	protected override void SetCurrentXPTextDisplay(int xp)
	{
		movingXPText.text = string.Format(Singleton<Locale>.Instance.GetString("Ui/endGame/progression/RankXP"), xp);
	}

	protected override void SetCurrentXPProgressDisplay(int firstDisplayedRank, int currentRank, float progressTowardsNextRank)
	{
		// Worked example with five cards: the full width is 2×0.1475388 + 4×0.3338064 ≈ 1.6303.
		// With the window at rank 2, current rank 3 and progress 0.5, the mask is 0.1475388 +
		// 1.5×0.3338064 ≈ 0.6482.
		var (maskScaleX, maxMaskScaleX) = CalculateXPMaskScaleX(MaskStartScale, MaskDiffScalePerRank, DisplayedCardCount, firstDisplayedRank, currentRank, progressTowardsNextRank);
		// The moving XP label shows only while the bar is partly filled. An empty mask, or one
		// clamped to full width, hides it.
		bool isBarEmptyOrFull = maskScaleX == 0f || maskScaleX >= maxMaskScaleX;
		movingXPText.gameObject.SetActive(!isBarEmptyOrFull);
		xpMask.localScale = xpMask.localScale.WithX(maskScaleX);
	}

	protected override void SetCardsDisplay(int firstDisplayedRank, int currentRank, GameContext gameContext)
	{
		PlayerDataController playerDataController = gameContext.playerDataController;
		ProgressionDataController progressionDataController = gameContext.progressionDataController;
		CosmeticsArtConfig cosmeticsArtConfigRegistry = gameContext.commonRegistry.cosmeticsArtConfigRegistry;
		for (int i = 0; i < winScreenCosmeticCards.Length; i++)
		{
			// When the window starts at rank 0, card 0 is hidden and left unfilled. Otherwise
			// ShowFirstCard makes it visible, and the rest of this pass overwrites its rank and XP
			// text with those of firstDisplayedRank.
			if (firstDisplayedRank == 0 && i == 0)
			{
				ShowFirstCard(firstDisplayedRank, currentRank, show: false);
				continue;
			}
			if (i == 0)
			{
				ShowFirstCard(firstDisplayedRank, currentRank, show: true);
			}
			// Card i stands for rank firstDisplayedRank + i, so with the window at 4, card 2 is
			// rank 6.
			int cardRankIndex = i + firstDisplayedRank;
			WinScreenCosmeticCard winScreenCosmeticCard = winScreenCosmeticCards[i];
			CosmeticsCard cosmeticsCard = winScreenCosmeticCards[i].GetComponent<CosmeticsCard>();
			// Every card first falls back to the locked art, with no title and no click handler,
			// so nothing from an earlier window position lingers.
			cosmeticsCard.spriteRenderer.sprite = cosmeticsArtConfigRegistry.lockedCosmetic;
			cosmeticsCard.title.text = "";
			cosmeticsCard.button.clickCallback = null;
			ProgressionDataController.RankUnlockInfo rankUnlockInfo = progressionDataController.GetProgressionItemsAtRank(cardRankIndex);
			CosmeticsArtConfig.CosmeticsArt artForCategory = cosmeticsArtConfigRegistry.GetArtForCategory(rankUnlockInfo, true);
			winScreenCosmeticCard.rankText.text = GetCardRankText(cardRankIndex);
			winScreenCosmeticCard.xpText.text = string.Format(Singleton<Locale>.Instance.GetString("Ui/endGame/progression/RankXP"), playerDataController.GetXPNeededForNextRank(cardRankIndex));
			winScreenCosmeticCard.backSprite.sprite = artForCategory.sprite;
			// A card counts as unlocked only when its rank is at or below the rank the animation
			// has reached and the saved experience reaches GetRangeMaxForExperience of that rank.
			// As currentRank climbs during the XP animation, cards therefore open one by one.
			if (cardRankIndex <= currentRank && playerDataController.GetSavedExperience() >= playerDataController.GetRangeMaxForExperience(cardRankIndex))
			{
				CosmeticsArtConfig.CosmeticsArt artForCosmetic = cosmeticsArtConfigRegistry.GetArtForCosmetic(rankUnlockInfo, squareFormat: false);
				cosmeticsCard.spriteRenderer.sprite = artForCosmetic.sprite;
				cosmeticsCard.spriteRenderer.enabled = true;
				cosmeticsCard.title.text = artForCosmetic.title;
				winScreenCosmeticCard.cardAnimator.SetBool(CloseHash, value: true);
				// The delegate captures this iteration's rankUnlockInfo and equips only its first
				// unlock.
				cosmeticsCard.button.clickCallback = delegate
				{
					ShowEquipPage(rankUnlockInfo.Unlocks[0], cosmeticsArtConfigRegistry);
				};
				winScreenCosmeticCard.rankText.color = rankNumberColor;
			}
			else
			{
				cosmeticsCard.spriteRenderer.enabled = false;
				winScreenCosmeticCard.cardAnimator.SetBool(CloseHash, value: false);
				cosmeticsCard.button.clickCallback = null;
				winScreenCosmeticCard.rankText.color = Color.white;
			}
		}
	}

	protected override void SetEquipPageVisible(bool visible)
	{
		equipPage.SetActive(value: false);
	}

	protected override void TriggerNewUnlockVFX(int firstDisplayedRank, int unlockedRank)
	{
		// The sound and the particles play only when a particle system is assigned. Unity's bool
		// conversion also treats a destroyed one as missing.
		if ((bool)unlockVFX)
		{
			MotherbrainAudio.NewUnlock(GetAudioTransform());
			unlockVFX.Play();
		}
	}

	private static string GetCardRankText(int rank)
	{
		return rank.ToString();
	}

	/// <summary>
	/// Shows or hides a card's visible parts and its first BoxCollider (inactive ones included), so
	/// a hidden card cannot be clicked. Every child SpriteRenderer object is toggled except those
	/// named "Fill".
	/// </summary>
	private static void SetCardVisible(WinScreenCosmeticCard winCard, bool visible)
	{
		winCard.backSprite.gameObject.SetActive(visible);
		winCard.card.GetComponent<MeshRenderer>().enabled = visible;
		CosmeticsCard cosmeticsCard = winCard.GetComponent<CosmeticsCard>();
		cosmeticsCard.title.gameObject.SetActive(visible);
		winCard.GetComponentInChildren<BoxCollider>(includeInactive: true).enabled = visible;
		foreach (SpriteRenderer spriteRenderer in winCard.GetComponentsInChildren<SpriteRenderer>(includeInactive: true))
		{
			GameObject spriteObject = spriteRenderer.gameObject;
			if (spriteObject.name != "Fill")
			{
				spriteObject.SetActive(visible);
			}
		}
	}

	/// <summary>
	/// Resets card 0 to rank 0 with 0 XP in the number colour, then shows or hides it. The "close"
	/// bool is set only when the card is hidden and the current rank is past the window start, and
	/// it is then true whenever currentRank is at least 1.
	/// </summary>
	private void ShowFirstCard(int firstDisplayedRank, int currentRank, bool show)
	{
		WinScreenCosmeticCard firstCard = winScreenCosmeticCards[0];
		firstCard.rankText.text = GetCardRankText(0);
		firstCard.rankText.color = rankNumberColor;
		firstCard.xpText.text = string.Format(Singleton<Locale>.Instance.GetString("Ui/endGame/progression/RankXP"), 0);
		SetCardVisible(firstCard, show);
		if (firstDisplayedRank + 1 <= currentRank && !show)
		{
			firstCard.cardAnimator.SetBool(CloseHash, 1 <= currentRank);
		}
	}

	/// <summary>
	/// Fills the equip page from the cosmetic's art and rebinds the equip button to this cosmetic,
	/// so each opening equips the card clicked last. Equipping closes the page and restores the
	/// arrows, just as cancel does.
	/// </summary>
	private void ShowEquipPage(Enum cosmetic, CosmeticsArtConfig cosmeticsArtConfigRegistry)
	{
		CosmeticsArtConfig.CosmeticsArt artForCosmetic = cosmeticsArtConfigRegistry.GetArtForCosmetic(cosmetic, squareFormat: false);
		equipSpriteRenderer.sprite = artForCosmetic.sprite;
		equipTitle.text = artForCosmetic.title;
		equipDescription.text = artForCosmetic.description;
		equipButton.clickCallback = delegate
		{
			EquipUnlockable(cosmetic);
			equipPage.SetActive(value: false);
			leftProgressButton.gameObject.SetActive(value: true);
			rightProgressButton.gameObject.SetActive(value: true);
		};
		leftProgressButton.gameObject.SetActive(value: false);
		rightProgressButton.gameObject.SetActive(value: false);
		equipPage.SetActive(value: true);
	}
}
