using Boardgame;
using Boardgame.BoardEntities;
using Boardgame.BoardEntities.Abilities;
using Boardgame.Cards;
using Boardgame.PrefabRegistries;
using DataKeys;
using Fidelity.Localization;
using Fidelity.Singleton;
using Fidelity.UnityMisc;
using Localization;
using System;
using TMPro;
using UnityEngine;
using static Boardgame.BoardEntities.TeamData;

/// <summary>
/// Spawns pooled floating text and card popups above board pieces, each coloured by kind.
/// </summary>
public static class Notification
{
    private const string localizationPrefix = "Ui/pieceUi/notification/";

    private const string enemyMissLocalizationKey = "Ui/pieceUi/notification/enemyMiss";

    private const string cardHandFullLocalizationKey = "Ui/pieceUi/notification/cardHandFull";

    /// <summary>
    /// TextMeshPro sprite tags taken from the sprite asset by index and tinted with the text
    /// colour; they are appended after the text.
    /// </summary>
    private const string coinSprite = "<sprite=0 tint=1>";

    private const string healthMinusSprite = "<sprite=1 tint=1>";

    private const string healthPlusSprite = "<sprite=2 tint=1>";

    private const string skullSprite = "<sprite=3 tint=1>";

    private const string pvpScore = "PVP/ui/score";

    /// <summary>
    /// Spawns a gain energy particle at the specified position
    /// </summary>
    /// <param name="worldPosition"></param>
    public static void SpawnGainEnergyParticleAt(Vector3 worldPosition)
    {
        PooledGameObject particleSystem = GameObjectPool.Instance.AquireGameObject(
            VFXRegistry.Instance.GetVFX(VFXId.GainEnergyFXLarge), null, "");
        particleSystem.gameObject.GetComponent<ParticleSystem>().Play();
        // localPosition is set to a world position; this gives the right place only because the
        // object is acquired with a null parent.
        particleSystem.gameObject.transform.localPosition = worldPosition;
        GameObjectPool.Instance.ReleaseGameObjectWhenFinished(particleSystem);
    }

    /// <summary>
    /// Any exception is logged and not rethrown, so a failed popup never breaks the game logic
    /// calling it.
    /// </summary>
    public static void ShowText(Piece piece, Vector3 position, string text, Color color, float duration = 3f)
    {
        try
        {
            // A stealthed PvP assassin shows no popups, so floating text never reveals where it
            // is.
            if (piece != null && piece.characterClass == CharacterClass.Assassin && piece.HasEffectState(EffectStateType.PVPStealthed))
            {
                return;
            }

            PooledGameObject damageNumberPool = GameObjectPool.Instance.AquireGameObject(CommonRegistry.Instance.damageNumber, PrefabRegistry.Instance.transform);
            DamageNumber damageNumber = damageNumberPool.gameObject.ComponentOnGameObject<DamageNumber>();
            TextMeshPro damageText = damageNumber.ComponentOnChild<TextMeshPro>("Text");
            damageText.color = color;
            damageNumber.duration = duration;
            damageNumber.Move(position);
            // The pooled object goes back to the pool from DamageNumber's completion callback, not
            // here.
            damageNumber.Show(text, () => GameObjectPool.Instance.ReleaseGameObject(damageNumberPool));
        }
        catch (Exception ex)
        {
            Debug.LogException(ex);
        }
    }

    /// <summary>
    /// Falls back to 1.8 units above the object's pivot when the object has no PieceInternalAssets,
    /// for example a display item rather than a piece.
    /// </summary>
    private static Vector3 TryGetCharacterTextStartPosition(GameObject gameObject)
    {
        if (gameObject.ComponentOrNull<PieceInternalAssets>() is PieceInternalAssets pieceInternalAssets)
        {
            return pieceInternalAssets.GetTextStartPosition();
        }

        return gameObject.transform.position + new Vector3(0f, 1.8f, 0f);
    }


    /// <summary>
    /// Show a hit notification.
    /// Run on takedamage
    /// </summary>
    /// <param name="piece"></param>
    /// <param name="text"></param>
    public static void ShowHit(Piece piece, string text)
    {
        Vector3 startPosition = piece.GetPieceInternalAssets().GetTextStartPosition();
        ShowText(piece, startPosition, text + healthMinusSprite, CommonRegistry.Instance.colorConfigs.GetColorForNumberPopup(ColorConfig.NumberPopupType.Physical));
    }

    /// <summary>
    /// Show a point notification.
    /// </summary>
    /// <param name="piece"></param>
    /// <param name="score"></param>
    /// <param name="offset"></param>
    public static void ShowScore(Piece piece, int score, int offset)
    {
        // Scores only show in PvP, and a zero score shows nothing.
        if (score == 0 || GameHub.GetGameMode != GameHub.GameMode.PVP)
        {
            return;
        }

        Vector3 startPosition = piece.GetPieceInternalAssets().GetTextStartPosition();
        // Explicit sign: 5 gives "+5" and -3 gives "-3".
        string signedString = score >= 0 ? "+" + score.ToString() : "-" + Mathf.Abs(score).ToString();
        string text = signedString + " " + GetLocalizedString(pvpScore);
        // Several scores shown together stack by offset, 0.7 units apart, for example offset 2
        // puts one 1.4 units higher. It is coloured with the other team's colour.
        ShowText(piece, startPosition + Vector3.up * offset * 0.7f, text, TeamData.GetColor(TeamData.GetOtherTeam(piece.Team)));
    }

    /// <summary>
    /// Show a disease damage notification.
    /// </summary>
    /// <param name="piece"></param>
    /// <param name="text"></param>
    public static void ShowDisease(Piece piece, string text)
    {
        Vector3 startPosition = piece.GetPieceInternalAssets().GetTextStartPosition();
        ShowText(piece, startPosition, text + healthMinusSprite, CommonRegistry.Instance.colorConfigs.GetColorForNumberPopup(ColorConfig.NumberPopupType.Poison));
    }

    /// <summary>
    /// Show a acid damage notification.
    /// </summary>
    /// <param name="piece"></param>
    /// <param name="text"></param>
    public static void ShowAcid(Piece piece, string text)
    {
        Vector3 startPosition = piece.GetPieceInternalAssets().GetTextStartPosition();
        ShowText(piece, startPosition, text + healthMinusSprite, CommonRegistry.Instance.colorConfigs.GetColorForNumberPopup(ColorConfig.NumberPopupType.Acid));
    }

    /// <summary>
    /// Shows a heal notification.
    /// </summary>
    /// <param name="piece"></param>
    /// <param name="amountToHeal"></param>
    public static void ShowHeal(Piece piece, GameObject gameObject, int amountToHeal)
    {
        string text = MotherbrainLocalization.GetHealText(amountToHeal);
        ShowHeal(piece, gameObject, text);
    }

    /// <summary>
    /// Shows a heal notification
    /// </summary>
    /// <param name="piece"></param>
    /// <param name="text"></param>
    public static void ShowHeal(Piece piece, GameObject gameObject, string text)
    {
        Vector3 textStartPosition = TryGetCharacterTextStartPosition(gameObject);
        ShowText(piece, textStartPosition, text + healthPlusSprite, CommonRegistry.Instance.colorConfigs.GetColorForNumberPopup(ColorConfig.NumberPopupType.Heal));
    }

    /// <summary>
    /// Shows a message notification
    /// </summary>
    /// <param name="piece"></param>
    /// <param name="text"></param>
    public static void ShowMessage(Piece piece, GameObject gameObject, string text)
    {
        Vector3 textStartPosition = TryGetCharacterTextStartPosition(gameObject);
        ShowText(piece, textStartPosition, text, CommonRegistry.Instance.colorConfigs.DefaultColor);
    }

    /// <summary>
    /// Shows a notifiaction with gold text on display item of type.
    /// </summary>
    /// <param name="gameObject"></param>
    /// <param name="text"></param>
    public static void ShowGoldenText(Piece piece, GameObject gameObject, string text)
    {
        Vector3 textStartPosition = TryGetCharacterTextStartPosition(gameObject);
        ShowText(piece, textStartPosition, text, CommonRegistry.Instance.colorConfigs.GetColorForNumberPopup(ColorConfig.NumberPopupType.Gold));
    }

    /// <summary>
    /// Shows a notifiaction with gold text on display item of type.
    /// And appends a coint sprite to the text
    /// </summary>
    /// <param name="gameObject"></param>
    /// <param name="text"></param>
    public static void ShowGoldenTextWithCoinSprite(Piece piece, GameObject gameObject, string text)
    {
        Vector3 textStartPosition = TryGetCharacterTextStartPosition(gameObject);
        ShowText(piece, textStartPosition, text + coinSprite, CommonRegistry.Instance.colorConfigs.GetColorForNumberPopup(ColorConfig.NumberPopupType.Gold));
    }

    /// <summary>
    /// Shows the overkill number
    /// </summary>
    /// <param name="piece"></param>
    /// <param name="text"></param>
    public static void ShowOverkill(Piece piece, string text)
    {
        Vector3 startPosition = piece.GetPieceInternalAssets().GetTextStartPosition();
        ShowText(piece, startPosition, text + healthMinusSprite, CommonRegistry.Instance.colorConfigs.GetColorForNumberPopup(ColorConfig.NumberPopupType.Overkill));
    }

    /// <summary>
    /// Shows the enemy miss text above the piece
    /// </summary>
    /// <param name="piece">Piece to show the text above</param>
    public static void ShowEnemyMiss(Piece piece)
    {
        Vector3 startPosition = piece.GetPieceInternalAssets().GetTextStartPosition();
        // Lifted by 0.3 so the miss text does not overlap a damage number at the same spot.
        startPosition.y += 0.3f;
        string text = GetLocalizedString(enemyMissLocalizationKey) + skullSprite;
        ShowText(piece, startPosition, text, CommonRegistry.Instance.colorConfigs.GetColorForNumberPopup(ColorConfig.NumberPopupType.Miss));
    }

    /// <summary>
    /// Shows a notification of a card spawning above the player.
    /// Animates the card up to 1 second collects when collecting an ability card
    /// </summary>
    /// <param name="targetTransform">The transform to show the card above</param>
    /// <param name="ability">The ability key of the card</param>
    public static void ShowGetCard(Piece piece, Transform targetTransform, AbilityKey ability)
    {
        CardUIModel models = CreateMockCardUIModel(ability);
        PooledGameObject card = GameObjectPool.Instance.AquireGameObject(CommonRegistry.Instance.cardPrefab, targetTransform);
        Transform cardTransform = card.gameObject.transform;
        Vector3 targetPosition = targetTransform.position;
        // The card appears 2 units above the target at a tenth of full size, then grows; its title
        // text sits higher at 3.5 units.
        cardTransform.position = targetPosition + new Vector3(0, 2, 0);
        cardTransform.localScale = Vector3.one * .1f;

        // Make card face camera
        cardTransform.transform.LookAt(Camera.main.transform.position);
        // LookAt points the card's forward axis at the camera, and the 180° turn makes its face
        // point that way instead.
        cardTransform.transform.rotation *= Quaternion.Euler(0, 180, 0);
        // Only keep Y axis rotation
        Vector3 euler = cardTransform.rotation.eulerAngles;
        cardTransform.rotation = Quaternion.Euler(0, euler.y, 0);

        CardUIBase cardUI = card.gameObject.ComponentOnGameObject<CardUIBase>();

        // Disables grabbing for the card UI
        card.gameObject.ComponentOnGameObject<Prototyping.Grabbable>().DisableGrabbing = true;
        cardUI.RenderAsAbility(models);


        string text = Singleton<Locale>.Instance.GetString(AbilityFactory.GetAbility(ability).titleLocalizedKey);
        Color color = CommonRegistry.Instance.colorConfigs.DefaultColor;
        ShowText(piece, targetPosition + new Vector3(0, 3.5f, 0), text, color);

        // Timeline: grow for 0.3s, hold for 2s, shrink for 0.3s, then go back to the pool. The
        // tweens are bound to the card object.
        LeanTween.scale(card.gameObject, Vector3.one, .3f).setOnComplete(() =>
        {
            LeanTween.delayedCall(card.gameObject, 2, () =>
            {
                LeanTween.scale(card.gameObject, Vector3.zero, .3f).setOnComplete(() =>
                {
                    GameObjectPool.Instance.ReleaseGameObject(card);
                });
            });
        });
    }

    /// <summary>
    /// Shows a notification of a card burning above the player.
    /// Used when the card hand is full
    /// </summary>
    /// <param name="targetTransform">The transform to show the card above</param>
    /// <param name="ability">The ability key of the card</param>
    public static void ShowBurnCard(Piece piece, Transform targetTransform, AbilityKey ability)
    {
        PooledGameObject card = GameObjectPool.Instance.AquireGameObject(CommonRegistry.Instance.cardPrefab, targetTransform);
        Transform cardTransform = card.gameObject.transform;
        Vector3 targetPosition = targetTransform.position;
        cardTransform.position = targetPosition + new Vector3(0, 2, 0);
        cardTransform.localScale = Vector3.one * .1f;

        // Make card face camera
        cardTransform.transform.LookAt(Camera.main.transform.position);
        cardTransform.transform.rotation *= Quaternion.Euler(0, 180, 0);
        // Only keep Y axis rotation
        Vector3 euler = cardTransform.rotation.eulerAngles;
        cardTransform.rotation = Quaternion.Euler(0, euler.y, 0);

        CardUIBase cardUI = card.gameObject.ComponentOnGameObject<CardUIBase>();

        // Disables grabbing for the card UI
        card.gameObject.ComponentOnGameObject<Prototyping.Grabbable>().DisableGrabbing = true;
        CardUIModel models = CreateMockCardUIModel(ability);
        cardUI.RenderAsAbility(models);

        string text = GetLocalizedString(cardHandFullLocalizationKey);
        // Hand-full text uses a darkened red rather than a configured popup colour.
        Color color = Color.red * .7f;
        ShowText(piece, targetPosition + new Vector3(0, 3.5f, 0), text, color);

        LeanTween.scale(card.gameObject, Vector3.one, .3f).setOnComplete(() =>
        {
            cardUI.DoBurnAnimation();
            LeanTween.delayedCall(card.gameObject, 2, () =>
            {
                LeanTween.scale(card.gameObject, Vector3.zero, .3f).setOnComplete(() => {
                    GameObjectPool.Instance.ReleaseGameObject(card);
                    // The burn state is reset after the card is released, so the pooled card shows
                    // no burn the next time it is used.
                    cardUI.ResetBurn();
                });
            });
        });
    }

    /// <summary>
    /// Use to create a UI model for a card for the purpose of displaying the card in the world.
    /// </summary>
    /// <param name="abilityKey">The key of the ability to create a model for</param>
    private static CardUIModel CreateMockCardUIModel(AbilityKey abilityKey)
    {
        // This is a display-only model for an in-world card, and it is always rendered as an
        // undisabled chest card.
        return new CardUIModel
        {
            isReplenishable = false,
            isReplenishing = false,
            isDisabled = false,
            ability = AbilityFactory.GetAbility(abilityKey),
            cardCategory = CardCategory.ChestCard
        };
    }

    private static string GetLocalizedString(string localizationKey)
    {
        return Singleton<Locale>.Instance.GetString(localizationKey);
    }
}
