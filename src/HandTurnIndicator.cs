/*
 * Drives a ring of up to six turn-order name tags that travel an elliptical path around a
 * hand-mounted bracelet. It also manages the current-turn and hover labels and the acting player's
 * action-point icons. Awake clones the tag into six slots, and Init and SetCosmeticsArtConfig must
 * supply the controllers and art config before UpdateTurnOrder or the hover handling use them.
 * Each UpdateTurnOrder call assigns queue entries to tags from a rotating start slot and queues
 * LeanTween moves so that successive calls play one after another. Hovering the acting tag can
 * start a hold-to-skip coroutine through a skippingTurn flag that HideHoverTexts clears.
 */
using Boardgame;
using Boardgame.BoardEntities;
using Boardgame.Ui;
using Fidelity.Localization;
using Fidelity.Singleton;
using Prototyping;
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using DataKeys;

public class HandTurnIndicator : MonoBehaviour
{
    /// <summary>
    /// One turn-queue entry given to UpdateTurnOrder: the label shown for it, the tint for its tag,
    /// texts and bracelet, and the portrait frame NameTag should show.
    /// </summary>
    [Serializable]
    public class TurnSettings
    {
        public string name;
        public Color color;
        public CosmeticsArtConfig.PortraitType portrait;
    }

    private const string enemyTurnSettingsNameLocalizationKey = "Ui/turnMeter/enemyTurn";
    private const string friendTurnSettingsNameLocalizationKey = "Ui/turnMeter/friendTurn";
    private const string myTurnLocalizationKey = "Ui/turnMeter/myTurn";
    private const string skipTurnLocalizationKey = "Ui/turnMeter/holdPortraitSkipTurn";
    private const string LOG_CAT = "HandTurnIndicator";
    public GameObject nameTag;
    public float startScale = 0.8f;
    public float diffScale = 0.2f;
    public float distanceBetweenNameTags = 0.7f;
    public float animationTime = 0.8f;
    public TextMeshPro currentPlayerName;
    public TextMeshPro currentLocalizedText;
    public TextMeshPro hoverPlayerName;
    public TextMeshPro hoverLocalizedText;
    public bool isMyTurn;
    public bool isInited = false;
    [SerializeField] Renderer bracletRenderer;
    [SerializeField] GameObject bracelet;

    /// <summary>
    /// Cached shader property id, so tinting the bracelet material each turn skips a string lookup.
    /// </summary>
    private int SHADER_PROP_COLOR = Shader.PropertyToID("_Color");

    private GameObject[] nameTags;
    private Vector3 anchorPosition;
    private int currentIndex;
    private int activeNameTags;
    private Piece currentPiece;
    private ActionPoint3dUI[] currentAPList;
    private ActionPoint3dUI corruptionAP;
    private CosmeticsArtConfig cosmeticsArtConfig;
    private Coroutine skipTurnCoroutine = null;
    private bool skippingTurn;
    private IEndTurnView endTurnView;
    private PieceAndTurnController pieceAndTurnController;
    private NPCController npcController;

    /// <summary>
    /// Counts UpdateTurnOrder calls since the last Hide; it starts at -1 so the first call gets 0.
    /// </summary>
    private int tweenCounter;
    /// <summary>
    /// Counts calls whose animation has finished, either when the acting tag's spline completes or
    /// at once in the single-tag case; UpdateTurnOrder delays each new animation by the gap between
    /// the two counters so moves queue up instead of overlapping.
    /// </summary>
    private int currentTweenQueueNumber;
    public float offsetFromStart = -25;

    /// <summary>
    /// Base semi-axes of the tag ellipse: a scales the local Y offset and b the local Z offset,
    /// each further multiplied by aScale and bScale.
    /// </summary>
    public float a = 2f, b = 2f;
    /// <summary>
    /// Glove-dependent multipliers set by ChangeScaleForGlove; they stay 1 until a glove is
    /// applied.
    /// </summary>
    private float aScale = 1;
    private float bScale = 1;
    /// <summary>
    /// Offset applied by the previous ChangeScaleForGlove call, subtracted before the new one is
    /// added so glove switches don't accumulate.
    /// </summary>
    private float prevXOffset;
    private float prevYOffset;
    private float prevZOffset;

    void Awake()
    {
        // Slot 0 is the serialized tag itself and slots 1 to 5 are clones under the same parent,
        // so all six share its anchor position and component setup.
        nameTags = new GameObject[6];
        anchorPosition = nameTag.transform.localPosition;
        nameTags[0] = nameTag;
        for (int i = 1; i < nameTags.Length; i++)
        {
            nameTags[i] = Instantiate(nameTag, nameTag.transform.parent);
        }

        HideCurrentTurnTexts();
        HideHoverTexts();

        bracelet.SetActive(false);

        tweenCounter = -1;
        currentTweenQueueNumber = 0;

        Hide();
    }

    public void Init(IEndTurnView endTurnView, PieceAndTurnController pieceAndTurnController, NPCController npcController)
    {
        this.endTurnView = endTurnView;
        this.pieceAndTurnController = pieceAndTurnController;
        this.npcController = npcController;
    }

    /// <summary>
    /// Sizes the bracelet and the tag ellipse for the glove and shifts this object by the glove's
    /// offset. Example: switching from BlackMetalGlove (x 0.006) to PlatinumGlove (x 0.007) moves
    /// it by +0.001 on x. Tags, texts and the bracelet are all hidden afterwards, so the next
    /// UpdateTurnOrder has to redraw them.
    /// </summary>
    public void ChangeScaleForGlove(GloveCosmetic gloveCosmetic)
    {
        float xOffset = 0f;
        float yOffset = 0f;
        float zOffset = 0f;

        switch (gloveCosmetic)
        {
            case GloveCosmetic.Default:
                aScale = 1.15f;
                bScale = 1.15f;
                xOffset = 0f;
                break;
            case GloveCosmetic.PlatinumGlove:
                // Dividing by a and b makes the ellipse semi-axes about 2.5 and 1.8 whatever a and
                // b are set to; after the 0.05 reduction below, with a = 2, the Y semi-axis is 2 ×
                // (1.25 − 0.05) = 2.4.
                aScale = 2.5f / a;
                bScale = 1.8f / b;
                xOffset = 0.007f;
                break;
            case GloveCosmetic.BlackMetalGlove:
                aScale = 1.15f;
                bScale = 1.15f;
                xOffset = 0.006f;
                break;
            case GloveCosmetic.PlayerGloveSilver:
                aScale = 1.15f;
                bScale = 1.15f;
                xOffset = 0f;
                break;
            case GloveCosmetic.PlayerArmoredGlove:
                aScale = 1.1f;
                bScale = 1.28f;
                xOffset = 0.004f;
                break;
            case GloveCosmetic.FanjaHand:
                aScale = 1.1f;
                bScale = 0.85f;
                xOffset = 0.008f;
                zOffset = -0.02f;
                yOffset = 0.008f;
                break;

            // Unlisted gloves keep the aScale and bScale left by the previous call and use zero
            // offsets, which undoes the previous glove's shift.
            default:
                break;
        }

        // The bracelet uses the factors as set; GetDiscretizedEllipsePath reads them only after
        // the 0.05 reduction below.
        bracletRenderer.transform.localScale = new Vector3(aScale, bScale, 1);
        aScale -= 0.05f;
        bScale -= 0.05f;

        Vector3 localPos = gameObject.transform.localPosition;
        gameObject.transform.localPosition = new Vector3(localPos.x + xOffset - this.prevXOffset, localPos.y + yOffset - this.prevYOffset, localPos.z + zOffset - this.prevZOffset);
        this.prevXOffset = xOffset;
        this.prevYOffset = yOffset;
        this.prevZOffset = zOffset;

        for (int i = 0; i < nameTags.Length; i++)
        {
            nameTags[i].SetActive(false);
        }

        bracelet.SetActive(false);

        // Avoids a bug with the general bracelet visibility, making it show/hide when another button is hovered
        HideCurrentTurnTexts();
        HideHoverTexts();
    }

    /// <summary>
    /// Each frame, for a player piece, refreshes the acting tag's action-point icons. Slots 0 and 1
    /// stay active and get Show() when their index is below the AP count and Hide() otherwise;
    /// later slots are active only below that count. Example: 1 AP means slot 0 shown, slot 1
    /// hidden, slot 2 inactive.
    /// </summary>
    public void Update()
    {
        // Showing or not AP depending on player status
        if (currentPiece != null && currentPiece.IsPlayer() && currentAPList != null)
        {
            int APLimit = currentPiece.GetActionPoints();
            int CorruptionAmount = currentPiece.GetCorruptionAP();

            for (int i = 0; i < currentAPList.Length; i++)
            {
                if (i == 0 || i == 1)
                {
                    if (i < APLimit)
                        currentAPList[i].Show();
                    else
                        currentAPList[i].Hide();

                    currentAPList[i].gameObject.SetActive(true);
                }
                else
                    currentAPList[i].gameObject.SetActive(i < APLimit);
            }

            // A corruption point takes over the first slot: its icon is shown and slot 0 is
            // hidden, even if it was shown just above.
            if (CorruptionAmount > 0)
            {
                corruptionAP.Show();
                corruptionAP.gameObject.SetActive(true);

                currentAPList[0].Hide();
            }
            else
            {
                corruptionAP.Hide();
                corruptionAP.gameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Must run before any UpdateTurnOrder, since SetPortraitAndColor reads cosmeticsArtConfig with
    /// no null check; isInited records that it has run.
    /// </summary>
    public void SetCosmeticsArtConfig(CosmeticsArtConfig cosmeticsArtConfig)
    {
        this.cosmeticsArtConfig = cosmeticsArtConfig;
        isInited = true;
    }

    public void Hide()
    {
        HideCurrentTurnTexts();
        HideHoverTexts();
        bracelet.SetActive(false);

        for (int i = 0; i < nameTags.Length; i++)
        {
            nameTags[i].SetActive(false);
        }

        // Resetting both counters means the next UpdateTurnOrder starts with no queued delay.
        tweenCounter = -1;
        currentTweenQueueNumber = 0;
    }

    /// <summary>
    /// Entry i goes to tag slot (currentIndex + i) wrapped on min(Count, 6), and currentIndex
    /// advances once per call so the ring rotates one slot each turn. Example with 4 entries and
    /// currentIndex 1: slots 1, 2, 3, 0 receive entries 0 to 3. turnQueue must hold at least one
    /// entry, or the modulo divides by zero. Entry 0 is treated as the acting player.
    /// </summary>
    public void UpdateTurnOrder(List<TurnSettings> turnQueue, bool isMyTurn, Piece currentPiece)
    {
        this.currentPiece = currentPiece;

        tweenCounter++;
        // Calls made while earlier animations still run get larger indices: three quick calls from
        // idle get 0, 1 and 2, so with the default animationTime they start at 0, 0.8 and 1.6
        // seconds.
        int tweenIndex = tweenCounter - currentTweenQueueNumber;
        bracelet.SetActive(true);

        this.isMyTurn = isMyTurn;
        // Re-wraps currentIndex in case the queue shrank since the last call.
        currentIndex %= Mathf.Min(turnQueue.Count, nameTags.Length);
        activeNameTags = turnQueue.Count;
        int index = currentIndex;
        for (int i = 0; i < nameTags.Length; i++)
        {
            if (i < turnQueue.Count)
            {
                nameTags[index].SetActive(true);
                var currentNameTag = nameTags[index].GetComponent<NameTag>();
                currentNameTag.playerName = turnQueue[i].name;
                currentNameTag.portrait = turnQueue[i].portrait;
                SetPortraitAndColor(turnQueue[i].portrait, turnQueue[i].color, currentNameTag);
                // Passing -i gives entry i a path that ends i ring steps back from the start
                // angle.
                Vector3[] path = GetDiscretizedEllipsePath(-i);

                // Setting up what APs we affect later
                if (i == 0)
                {
                    currentAPList = currentNameTag.APList;
                    corruptionAP = currentNameTag.corruptionAP;
                }

                // A single tag is not tweened: it is placed at the path end and rotated at once,
                // and the finished-counter advances immediately because no completion callback
                // will.
                if (activeNameTags == 1)
                {
                    nameTags[index].gameObject.transform.localPosition = path[path.Length - 1];
                    nameTags[index].transform.localRotation = Quaternion.Euler(-offsetFromStart - 90f - (i + 1) * 360f / activeNameTags, 0f, 90f);
                    currentTweenQueueNumber++;
                }
                else
                {
                    // Only the acting tag's tween reports completion, so currentTweenQueueNumber
                    // rises once per call and keeps pace with tweenCounter.
                    if (i == 0)
                    {
                        LeanTween.moveSplineLocal(nameTags[index].gameObject, path, animationTime).setOnComplete(() => {
                            currentTweenQueueNumber++;
                        }).setDelay(tweenIndex * animationTime);
                    } else
                    {
                        LeanTween.moveSplineLocal(nameTags[index].gameObject, path, animationTime).setDelay(tweenIndex * animationTime);
                        // Deactivates APs to avoid having stacked APs
                        for (int j = 0; j < currentNameTag.APList.Length; j++)
                        {
                            currentNameTag.APList[j].gameObject.SetActive(false);
                        }
                    }
                    // A zero-length rotate snaps the tag to its start angle when the delay
                    // expires, then rotateAroundLocal spins it one ring step (360 / activeNameTags
                    // degrees) about local Y over the move.
                    LeanTween.rotateLocal(nameTags[index].gameObject, new Vector3(-offsetFromStart - 90f - (-i - 1) * 360f / activeNameTags, 0f, 90f), 0).setDelay(tweenIndex * animationTime);
                    LeanTween.rotateAroundLocal(nameTags[index].gameObject, new Vector3(0f, 1f, 0f), 360f / activeNameTags, animationTime).setDelay(tweenIndex * animationTime);
                }
                if (i == 0)
                {
                    HideHoverTexts();
                    Color color = currentNameTag.playerColor;
                    // Alpha is forced to 0.02 whatever alpha the player's colour carries.
                    color.a = 0.02f;
                    bracletRenderer.material.SetColor(SHADER_PROP_COLOR, color);
                    // Only the acting tag may start a hold-to-skip; every other tag is cleared
                    // below so a flag left from an earlier turn cannot trigger one.
                    currentNameTag.CanTrySkipTurn = true;
                    ShowCurrentTurnText(currentNameTag);
                }
                else
                {
                    currentNameTag.CanTrySkipTurn = false;
                }
            }
            else
            {
                nameTags[i].SetActive(false);
            }

            index++;
            // The index wraps on the queue length, capped at the six tags, so only the first Count
            // tags (at most six) are ever used in the ring.
            index %= Mathf.Min(turnQueue.Count, nameTags.Length);
        }

        currentIndex++;
    }

    /// <summary>
    /// Builds a nine-point spline in the Y-Z plane around anchorPosition covering one ring step of
    /// 2π / activeNameTags. C# % keeps the dividend's sign, so validIndex is negative or 0, and the
    /// end angle always equals the start plus one step modulo 2π. Example with 4 tags and index 0:
    /// validIndex is -1, the path starts at initialAngle − π/2 and ends at initialAngle.
    /// </summary>
    private Vector3[] GetDiscretizedEllipsePath(int index)
    {
        // Sets where angle zero sits: the default offsetFromStart of -25 gives −25° + 90° = 65°.
        float initialAngle = offsetFromStart * Mathf.Deg2Rad + Mathf.PI / 2f;

        int validIndex = (index - 1) % activeNameTags;

        float alpha1 = validIndex * (2 * Mathf.PI / activeNameTags) + initialAngle;
        float alpha2 = (validIndex + 0.15f) * (2 * Mathf.PI / activeNameTags) + initialAngle;
        float alpha3 = (validIndex + 0.35f) * (2 * Mathf.PI / activeNameTags) + initialAngle;
        float alpha4 = (validIndex + 0.50f) * (2 * Mathf.PI / activeNameTags) + initialAngle;
        float alpha5 = (validIndex + 0.65f) * (2 * Mathf.PI / activeNameTags) + initialAngle;
        float alpha6 = (validIndex + 0.85f) * (2 * Mathf.PI / activeNameTags) + initialAngle;
        float alpha7 = index * (2 * Mathf.PI / activeNameTags) + initialAngle;

        // Y follows sin with semi-axis a·aScale and Z follows cos with b·bScale, while X stays on
        // the anchor.
        Vector3 position1 = anchorPosition + new Vector3(0f, a * aScale * Mathf.Sin(alpha1), b * bScale * Mathf.Cos(alpha1));
        Vector3 position2 = anchorPosition + new Vector3(0f, a * aScale * Mathf.Sin(alpha2), b * bScale * Mathf.Cos(alpha2));
        Vector3 position3 = anchorPosition + new Vector3(0f, a * aScale * Mathf.Sin(alpha3), b * bScale * Mathf.Cos(alpha3));
        Vector3 position4 = anchorPosition + new Vector3(0f, a * aScale * Mathf.Sin(alpha4), b * bScale * Mathf.Cos(alpha4));
        Vector3 position5 = anchorPosition + new Vector3(0f, a * aScale * Mathf.Sin(alpha5), b * bScale * Mathf.Cos(alpha5));
        Vector3 position6 = anchorPosition + new Vector3(0f, a * aScale * Mathf.Sin(alpha6), b * bScale * Mathf.Cos(alpha6));
        Vector3 position7 = anchorPosition + new Vector3(0f, a * aScale * Mathf.Sin(alpha7), b * bScale * Mathf.Cos(alpha7));

        // The first and last points are repeated because LeanTween splines treat the end points as
        // control points, so the tag starts and stops exactly on position1 and position7.
        Vector3[] path = new Vector3[] { position1, position1, position2, position3, position4, position5, position6, position7, position7 };

        return path;
    }

    /// <summary>
    /// Maps hero portraits to the board piece they stand for, so CanSkipTurn can check that a
    /// hovered tag belongs to the piece whose turn it is; the assassin portrait maps to HeroRogue.
    /// </summary>
    private readonly Dictionary<CosmeticsArtConfig.PortraitType, BoardPieceId> PortraitTypeToBoardPieceId = new()
    {
        { CosmeticsArtConfig.PortraitType.HeroGuardian, BoardPieceId.HeroGuardian },
        { CosmeticsArtConfig.PortraitType.HeroSorcerer, BoardPieceId.HeroSorcerer },
        { CosmeticsArtConfig.PortraitType.HeroAssassin, BoardPieceId.HeroRogue },
        { CosmeticsArtConfig.PortraitType.HeroHunter, BoardPieceId.HeroHunter },
        { CosmeticsArtConfig.PortraitType.HeroBard, BoardPieceId.HeroBard },
        { CosmeticsArtConfig.PortraitType.HeroWarlock, BoardPieceId.HeroWarlock },
        { CosmeticsArtConfig.PortraitType.HeroBarbarian, BoardPieceId.HeroBarbarian }
    };

    private void SetPortraitAndColor(CosmeticsArtConfig.PortraitType portrait, Color color, NameTag nameTag)
    {
        nameTag.playerColor = color;
        bool isPlayer = cosmeticsArtConfig.IsHeroPortrait(portrait);
        bool isEnemy = portrait == CosmeticsArtConfig.PortraitType.Enemy;
        bool isFriend = portrait == CosmeticsArtConfig.PortraitType.Friend;
        Sprite portraitImage = cosmeticsArtConfig.GetProfilePictureForPortraitType(portrait);

        // With no sprite found, the colour is already stored but the frames keep whatever portrait
        // this tag showed before.
        if (portraitImage == null)
        {
            Debug.LogError($"No profile picture found for portrait type {portrait}");
            return;
        }

        nameTag.UpdatePortrait(isPlayer, isEnemy, isFriend, portraitImage);
    }

    /// <summary>
    /// Friendly NPC queue entry; its name is already localized, so the turn and hover labels show
    /// it as is.
    /// </summary>
    public static TurnSettings GetFriendTurnSettings()
    {
        TurnSettings turnSettings = new TurnSettings();
        turnSettings.name = GetLocalizedText(friendTurnSettingsNameLocalizationKey);
        turnSettings.color = Color.white;
        turnSettings.portrait = CosmeticsArtConfig.PortraitType.Friend;
        return turnSettings;
    }

    public static TurnSettings GetEnemyTurnSettings()
    {
        TurnSettings turnSettings = new TurnSettings();
        turnSettings.name = GetLocalizedText(enemyTurnSettingsNameLocalizationKey);
        turnSettings.color = Color.red;
        turnSettings.portrait = CosmeticsArtConfig.PortraitType.Enemy;
        return turnSettings;
    }

    private static string GetLocalizedText(string localizationKey)
    {
        return Singleton<Locale>.Instance.GetString(localizationKey);
    }

    private void ShowCurrentTurnText(NameTag nameTag)
    {
        // The localized-text field is used for NPCs and for the local player's own turn; other
        // players' names go to the player-name field.
        if (IsNpc(nameTag.portrait) || isMyTurn)
        {
            // On the local player's turn the prompt is the hold-to-skip hint under hand tracking
            // and the my-turn text otherwise; an NPC turn shows the NPC label instead.
            string skipTurnText = MotherbrainGlobalVars.IsUsingHandTracking() ? GetLocalizedText(skipTurnLocalizationKey) : GetLocalizedText(myTurnLocalizationKey);
            currentLocalizedText.text = isMyTurn ? skipTurnText : nameTag.playerName;
            RG.Log(LOG_CAT, "Current Turn localized text " + currentLocalizedText.text);
            currentLocalizedText.color = nameTag.playerColor;
            currentLocalizedText.gameObject.SetActive(true);
            currentPlayerName.gameObject.SetActive(false);
        }
        else
        {
            RG.Log(LOG_CAT, "Current turn player name " + nameTag.playerName);
            currentPlayerName.text = nameTag.playerName;
            currentPlayerName.color = nameTag.playerColor;
            currentPlayerName.gameObject.SetActive(true);
            currentLocalizedText.gameObject.SetActive(false);
        }
    }

    private void HideCurrentTurnTexts()
    {
        currentLocalizedText.gameObject.SetActive(false);
        currentPlayerName.gameObject.SetActive(false);
    }

    private bool IsNpc(CosmeticsArtConfig.PortraitType portraitType)
    {
        return portraitType == CosmeticsArtConfig.PortraitType.Enemy || portraitType == CosmeticsArtConfig.PortraitType.Friend;
    }

    public void ShowHoverText(NameTag nameTag)
    {
        // NPC tags return early, so hovering them never starts a skip.
        if (IsNpc(nameTag.portrait))
        {
            RG.Log(LOG_CAT, "HoverLocalized " + nameTag.playerName);
            hoverLocalizedText.text = nameTag.playerName;
            hoverLocalizedText.color = nameTag.playerColor;
            hoverLocalizedText.gameObject.SetActive(true);
            hoverPlayerName.gameObject.SetActive(false);
            return;
        }
        else
        {
            RG.Log(LOG_CAT, "HoverPlayerName " + nameTag.playerName);
            hoverPlayerName.text = nameTag.playerName;
            hoverPlayerName.color = nameTag.playerColor;
            hoverPlayerName.gameObject.SetActive(true);
            hoverLocalizedText.gameObject.SetActive(false);
        }

        // CanSkipTurn rejects hovers while a skip is already running, so repeated hover events
        // start at most one coroutine.
        if (CanSkipTurn(nameTag))
        {
            StartSkipTurn();
        }
    }

    public void HideHoverTexts()
    {
        // Clearing the flag changes what the lambda passed by StartSkipTurn returns, and lets
        // CanSkipTurn allow a new skip.
        skippingTurn = false;
        hoverPlayerName.gameObject.SetActive(false);
        hoverLocalizedText.gameObject.SetActive(false);
    }

    /// <summary>
    /// Every check must pass: hand tracking is on, no skip is running, the tag is the acting one,
    /// it is the local player's turn, and no NPC interaction is active. In multiplayer the tag's
    /// name must also equal the local filtered nickname, and the tag's hero must be the current
    /// piece. Needs Init to have supplied npcController and pieceAndTurnController.
    /// </summary>
    private bool CanSkipTurn(NameTag nameTag)
    {
        if (!MotherbrainGlobalVars.IsUsingHandTracking())
        {
            return false;
        }
        if (skippingTurn)
        {
            return false;
        }
        if (!nameTag.CanTrySkipTurn)
        {
            return false;
        }
        if (!isMyTurn)
        {
            return false;
        }
        if (npcController.InteractionActive)
        {
            return false;
        }
        if (GameHub.GetGameMode == GameHub.GameMode.Multiplayer)
        {
            if (PlayerHub.GetFilteredPlayerNickName(PlayerHub.MyPlayerID) != nameTag.playerName)
            {
                return false;
            }
        }
        BoardPieceId noPieceAssociatedToCoso = BoardPieceId.None;
        // For a non-hero portrait TryGetValue misses and writes default(BoardPieceId) into the
        // variable, replacing the None it started with.
        PortraitTypeToBoardPieceId.TryGetValue(nameTag.portrait, out noPieceAssociatedToCoso);
        if (noPieceAssociatedToCoso != pieceAndTurnController.CurrentPiece.boardPieceId)
        {
            return false;
        }
        return true;
    }

    private void StartSkipTurn()
    {
        // The flag is raised before the coroutine starts so that re-hovers fail CanSkipTurn; the
        // completion callback only drops the stored handle.
        skippingTurn = true;
        skipTurnCoroutine = StartCoroutine(SkipTurnHelper.HandleSkipTurnInputCoroutine(endTurnView, pieceAndTurnController, npcController, () => skippingTurn, () =>
        {
            skipTurnCoroutine = null;
        }));
    }
}
