/*
 * A hero selection button on the card hand. It stores a piece id, tints itself by player slot and
 * by whether that piece's hand is active, and shows the class portrait. Clicking it points the
 * card hand at that piece. SetGameContext must be called before SetHeroData, which reads the turn
 * controller and registries through the context. Hovering shows a glow and the regular state hides
 * it.
 */
using Boardgame;
using Boardgame.BoardEntities;
using Prototyping.Gui;
using UnityEngine;

public class CardHandHeroButton : MonoBehaviour, IButtonEffect
{
    public SpriteRenderer heroPortrait = null;
    public SpriteRenderer colorSprite = null;
    public ClickableButton button = null;
    public Transform glowObject = null;

    /// <summary>
    /// These stay all-zero (transparent black) if the slot or piece index lookup in SetHeroData
    /// fails.
    /// </summary>
    private Color tintColorOnTurn = new Color();
    private Color tintColorOffTurn = new Color();

    private GameContext gameContext = null;

    private int pieceId;

    public void SetGameContext(GameContext gameContext)
    {
        this.gameContext = gameContext;
    }

    public void SetHeroData(Piece piece)
    {
        pieceId = piece.networkID;

        PieceAndTurnController gameController = gameContext.pieceAndTurnController;
        if (gameController.TryGetPlayerSlotFromPieceId(pieceId, out int playerSlot) &&
            gameController.TryGetPlayerPieceIndexFromPieceId(pieceId, out int pieceIndexInPlayerHand))
        {
            // The on-turn and off-turn colours differ only in the last argument passed.
            tintColorOnTurn = CommonRegistry.Instance.colorConfigs.GetColorForPlayerSlot(playerSlot, pieceIndexInPlayerHand, false);
            tintColorOffTurn = CommonRegistry.Instance.colorConfigs.GetColorForPlayerSlot(playerSlot, pieceIndexInPlayerHand, true);
        }

        UpdateColorBasedOnturn();

        DataKeys.CharacterClass characterClass = piece.characterClass;
        heroPortrait.sprite = gameContext.commonRegistry.cosmeticsArtConfigRegistry.GetProfileSpriteByClass(characterClass);
    }

    /// <summary>
    /// The controller re-shows its hand for this piece if the hand is open.
    /// </summary>
    public void SelectHero()
    {
        gameContext.cardHandController.OverridePieceInventory(pieceId);
    }

    public bool IsForPiece(int pieceID)
    {
        return pieceId == pieceID;
    }

    /// <summary>
    /// The active hand gets the slot colour and a white portrait, others the alternate colour and a
    /// grey portrait. The tint reflects the state at call time, so it needs calling again when the
    /// active hand changes.
    /// </summary>
    public void UpdateColorBasedOnturn()
    {
        bool isPlayerOnTurn = gameContext.cardHandController.IsCurrentActiveHand(pieceId);
        colorSprite.color = (isPlayerOnTurn) ? tintColorOnTurn : tintColorOffTurn;
        heroPortrait.color = (isPlayerOnTurn) ? (Color.white) : (Color.gray);
    }

    #region - IButtonEffect  -
    public void Init()
    {

    }

    /// <summary>
    /// The glow is toggled only when its state differs, so repeated regular and hover calls do not
    /// set it again.
    /// </summary>
    public void OnButtonRegular()
    {
        if(glowObject.gameObject.activeSelf)
            glowObject.gameObject.SetActive(false);
    }

    public void OnButtonHover(IButtonEffect.ControllerHandedness interactHandedness)
    {
        if (!glowObject.gameObject.activeSelf)
            glowObject.gameObject.SetActive(true);
    }

    public void OnButtonDown()
    {
    }

    public void OnButtonDisable()
    {
    }

    public void OnButtonEnable()
    {
    }

    public void OnButtonOther()
    {
    }

    public void OnClicked(IButtonEffect.ControllerHandedness interactHandedness)
    {
        SelectHero();
    }
    #endregion
}
