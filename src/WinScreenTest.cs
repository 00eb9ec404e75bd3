/*
 * Fills the four podiums of a WinScreenView every frame from inspector fields. Slot 0 always gets
 * player one, and slots 1–3 are filled from their player fields when toggled on or cleared when
 * off. Each PodiumInfo starts from its default, so gameWasWon is false and every filled podium is
 * set up as downed, with the default colour.
 */
using Boardgame.Cards;
using UnityEngine;

public class WinScreenTest : MonoBehaviour
{
    /// <summary>
    /// Four piece choices, each mapped to a display name and to one of the prefab fields below.
    /// </summary>
    public enum PieceEnum
    {
        Guardian,
        Sorcerer,
        Assassin,
        Hunter
    }

    public GameObject prefabRegistry;

    public WinScreenView winScreenView;

    public int currentLevel = 1;

    public int gainedXP = 800;

    public int previousXP = 1300;

    public int maxXP = 2500;

    [Header("Player One")]
    public string playerName = "CoolGamer73";

    public PieceEnum playerPiece = PieceEnum.Assassin;

    [Header("Player Two")]
    public bool pTwoActive;

    public string playerTwoName = "MegaGamer";

    public PieceEnum playerTwoPiece = PieceEnum.Hunter;

    [Header("Player Three")]
    public bool pThreeActive;

    public string playerThreeName = "Noobo";

    public PieceEnum playerThreePiece = PieceEnum.Assassin;

    [Header("Player Four")]
    public bool pFourActive;

    public string playerFourName = "LeetSheep3";

    public PieceEnum playerFourPiece = PieceEnum.Hunter;

    [Header("Available Pieces")]
    public GameObject guardianPiece;

    public GameObject sorcererPiece;

    public GameObject assassinPiece;

    public GameObject hunterPiece;

    [Header("Buttons")]
    public ClickableButton leftScroll;

    public ClickableButton rightScroll;

    private int selectCardLevel;

    private RandomCardCategoryProvider cardCategoryProvider = new RandomCardCategoryProvider();

    private void Start()
    {
    }

    public void TriggerNewHeroCard(int level)
    {
    }

    private void ClickLeftAction()
    {
    }

    private void ClickRightAction()
    {
    }

    /// <summary>
    /// Returns the piece's name as text. A value outside the four cases returns an empty string.
    /// </summary>
    private string GetPieceName(PieceEnum piece)
    {
        string result = "";
        switch (piece)
        {
            case PieceEnum.Guardian:
                result = "Guardian";
                break;
            case PieceEnum.Sorcerer:
                result = "Sorcerer";
                break;
            case PieceEnum.Assassin:
                result = "Assassin";
                break;
            case PieceEnum.Hunter:
                result = "Hunter";
                break;
        }
        return result;
    }

    /// <summary>
    /// Unlike GetPieceName, an undefined value throws here instead of returning a fallback.
    /// </summary>
    private GameObject GetPiecePrefab(PieceEnum piece)
    {
        return piece switch
        {
            PieceEnum.Guardian => guardianPiece,
            PieceEnum.Sorcerer => sorcererPiece,
            PieceEnum.Assassin => assassinPiece,
            PieceEnum.Hunter => hunterPiece,
            _ => throw new System.Exception("Not a Playable Character PieceID"),
        };
    }

    /// <summary>
    /// Runs every frame, so inspector edits show at once while the scene plays.
    /// </summary>
    private void Update()
    {
        // Only the piece name, player name and prefab are set. Every other field keeps its
        // default, including podiumSlot 0 and the default piece and player ids.
        WinScreenPodium.PodiumInfo playerOnePodium = default(WinScreenPodium.PodiumInfo);
        playerOnePodium.pieceName = GetPieceName(playerPiece);
        playerOnePodium.playerName = playerName;
        playerOnePodium.prefab = GetPiecePrefab(playerPiece);
        winScreenView.SetPodium(0, playerOnePodium);
        if (pTwoActive)
        {
            WinScreenPodium.PodiumInfo playerTwoPodium = default(WinScreenPodium.PodiumInfo);
            playerTwoPodium.pieceName = GetPieceName(playerTwoPiece);
            playerTwoPodium.playerName = playerTwoName;
            playerTwoPodium.prefab = GetPiecePrefab(playerTwoPiece);
            winScreenView.SetPodium(1, playerTwoPodium);
        }
        else
        {
            winScreenView.ClearPodium(1);
        }
        if (pThreeActive)
        {
            WinScreenPodium.PodiumInfo playerThreePodium = default(WinScreenPodium.PodiumInfo);
            playerThreePodium.pieceName = GetPieceName(playerThreePiece);
            playerThreePodium.playerName = playerThreeName;
            playerThreePodium.prefab = GetPiecePrefab(playerThreePiece);
            winScreenView.SetPodium(2, playerThreePodium);
        }
        else
        {
            winScreenView.ClearPodium(2);
        }
        if (pFourActive)
        {
            WinScreenPodium.PodiumInfo playerFourPodium = default(WinScreenPodium.PodiumInfo);
            playerFourPodium.pieceName = GetPieceName(playerFourPiece);
            playerFourPodium.playerName = playerFourName;
            playerFourPodium.prefab = GetPiecePrefab(playerFourPiece);
            winScreenView.SetPodium(3, playerFourPodium);
        }
        else
        {
            winScreenView.ClearPodium(3);
        }
    }

    private System.Collections.IEnumerator OpenDoorAndAnimate()
    {
        yield return new WaitForSeconds(3f);
        int currentLevel = 5;
        int currentXP = 100;
        AnimateXP(currentLevel, currentXP);
    }

    private void AnimateXP(int currentLevel, int currentXP)
    {
    }

    public void ClickLeftRewardAction()
    {
    }

    public void ClickRightRewardAction()
    {
    }
}
