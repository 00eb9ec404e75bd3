/*
 * Holds per-tag state that HandTurnIndicator.UpdateTurnOrder writes and its hover and skip checks
 * read, plus the tag's three portrait frames.
 */
using Boardgame.Ui;
using Fidelity.Singleton;
using UnityEngine;

public class NameTag : MonoBehaviour
{
    public string playerName;
    public Color playerColor;
    public GameObject nameTag;
    public SpriteRenderer playerPortrait;
    public GameObject playerPortraitFrame;
    public SpriteRenderer enemyPortrait;
    public GameObject enemyPortraitFrame;
    public SpriteRenderer friendPortrait;
    public GameObject friendPortraitFrame;
    public HandTurnIndicator handTurnIndicator;
    public CosmeticsArtConfig.PortraitType portrait;
    public ActionPoint3dUI[] APList;
    public ActionPoint3dUI corruptionAP;
    public bool CanTrySkipTurn { get; set; } = false;

    /// <summary>
    /// Enables each frame whose flag is set and gives the sprite to the first of player, enemy or
    /// friend that applies; with all three flags false, every frame is hidden.
    /// </summary>
    public void UpdatePortrait(bool isPlayer, bool isEnemy, bool isFriend, Sprite portrait)
    {
        playerPortraitFrame.SetActive(isPlayer);
        enemyPortraitFrame.SetActive(isEnemy);
        friendPortraitFrame.SetActive(isFriend);
        if (isPlayer)
        {
            playerPortrait.sprite = portrait;
        }
        else if (isEnemy)
        {
            enemyPortrait.sprite = portrait;
        }
        else if (isFriend)
        {
            friendPortrait.sprite = portrait;
        }
    }
}
