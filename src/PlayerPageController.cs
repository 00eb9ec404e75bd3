/*
 * Fills the hand menu's player cards from the turn controller and the player hub, and wires each
 * card's mute and kick buttons. RefreshAllPlayerInfos hides every card and builds an ordered list
 * of player and piece pairs. It hands each pair to UpdatePlayerInfo, which writes name, colour,
 * gold, health, status icons and action points into the matching PlayerPageView card. Voice chat
 * restrictions reach every card's mute toggle in two ways: through the restriction event
 * subscribed in the constructor, and through ResetMuteButton.
 */
using System.Collections.Generic;
using System.Linq;
using Boardgame;
using Boardgame.BoardEntities;
using Boardgame.Networking;
using Boardgame.Ui;
using DataKeys;

public class PlayerPageController
{
    PlayerPageView pageView;
    private readonly HandMenuView handMenuView;
    private readonly KickPlayerPageController kickPlayerPageController;
    private readonly SerializableEventQueue eventQueue;
    private readonly INetworkController networkController;
    private readonly VoiceSettings voiceSettings;
    private readonly PieceAndTurnController pieceAndTurnController;

    private const int KICK_PAGE_INDEX = 4;

    private readonly UserRestrictionsController userRestrictions;
    public bool showKickButtonHighlight; //if the highlight should be shown on the player page button

    /// <summary>
    /// Stores the collaborators and gives the voice settings to the view so it can show who is
    /// speaking. It also subscribes to restriction changes so the mute toggles follow them.
    /// </summary>
    public PlayerPageController(PlayerPageView pageView, HandMenuView handMenuView, KickPlayerPageController kickPlayerPageController,
        SerializableEventQueue eventQueue, INetworkController networkController, VoiceSettings voiceSettings,
        PieceAndTurnController pieceAndTurnController, UserRestrictionsController userRestrictions)
    {
        this.pageView = pageView;
        this.handMenuView = handMenuView;
        this.kickPlayerPageController = kickPlayerPageController;
        this.eventQueue = eventQueue;
        this.networkController = networkController;
        this.voiceSettings = voiceSettings;
        this.pieceAndTurnController = pieceAndTurnController;
        this.userRestrictions = userRestrictions;

        this.pageView.SetupVoiceSettings(voiceSettings);

        userRestrictions.UserRestrictionsChanged += OnUserRestrictionsChanged;
    }

    public void RefreshAllPlayerInfos()
    {
        // Cards beyond the number of listed players stay hidden, because the loop below only
        // reactivates the cards it fills.
        HideAllPlayerInfos();

        var playerHeroes = pieceAndTurnController.GetAllPlayerPieces(); //grab the roster ordering for all players who have heroes

        // Append any other current players that don't have heroes
        using (var playerEnumerator = PlayerHub.Players.GetEnumerator())
        {
            while (playerEnumerator.MoveNext())
            {
                var player = playerEnumerator.Current;
                // Players already present with a hero are skipped. Each remaining player gets one
                // entry with a null piece, which UpdatePlayerInfo renders as an empty card.
                if (!playerHeroes.Exists(pair => pair.Item1 == player.PlayerId))
                {
                    playerHeroes.Add((player.PlayerId, null));
                }
            }
        }

        // Stops at whichever count is smaller: with six entries and four cards, only the first
        // four entries are shown.
        for (var index = 0; index < playerHeroes.Count && index < pageView.playerInfos.Length; index++)
        {
            var tuple = playerHeroes[index];
            PlayerId playerId = tuple.Item1;
            Piece piece = tuple.Item2;

            pageView.playerInfos[index].gameObject.SetActive(true);
            UpdatePlayerInfo(index, playerId, piece);
        }
    }

    void HideAllPlayerInfos()
    {
        for (var i = 0; i < pageView.playerInfos.Length; i++)
        {
            pageView.playerInfos[i].gameObject.SetActive(false);
        }
    }

    void UpdatePlayerInfo(int index, PlayerId playerId, Piece piece)
    {
        string playerName = PlayerHub.GetFilteredPlayerNickName(playerId);

        ClickableButton kickButton = pageView.playerInfos[index].kickButton;
        var kickButtonHighlight = pageView.playerInfos[index].kickButtonHighlight;
        var kickButtonDisable = pageView.playerInfos[index].kickButtonDisable;

        // The mute callback captures this hub slot and reads the toggle's state when it is
        // clicked, not when the card is set up.
        int muteID = PlayerHub.GetSlotForPlayer(playerId);
        var toggleMuteButton = pageView.playerInfos[index].muteButtonToggle;
        pageView.playerInfos[index].muteButton.gameObject.SetActive(true);
        pageView.playerInfos[index].muteButton.clickCallback = () =>
        {
            voiceSettings.MutePlayer(muteID, toggleMuteButton.isToggled);
        };

        // Only other players' cards get a clickable kick button. The local player's card shows the
        // disabled placeholder instead.
        if (playerId != networkController.PlayerID)
        {
            //NOT LOCAL PLAYER
            kickButton.gameObject.SetActive(true);
            kickButtonDisable.SetActive(false);
            kickButtonHighlight.SetActive(showKickButtonHighlight);

            // Clicking opens the kick page for this player and clears the kick highlight on every
            // card, not just this one.
            kickButton.clickCallback = () =>
            {
                kickPlayerPageController.Show(playerId, playerName);
                handMenuView.EnableKickoutPopup(true);
                foreach (var playerView in pageView.playerInfos) //disable the hilight on the other cards
                {
                    playerView.kickButtonHighlight.SetActive(false);
                }
            };
        }
        else
        {
            kickButton.gameObject.SetActive(false);
            kickButtonDisable.SetActive(true);
        }

        //HIDE KICKOUT & MUTE BUTTONS FOR OTHER PIECES
        var playerPieces = pieceAndTurnController.GetPlayerPieces(playerId);

        //piece is not the player's main piece
        if (piece != playerPieces.FirstOrDefault())
        {
            // Cards for any piece other than the player's first piece from GetPlayerPieces lose
            // their kick and mute controls. A null piece on a player with no pieces equals
            // FirstOrDefault, so those controls stay.
            kickButton.gameObject.SetActive(false);
            kickButtonDisable.SetActive(false);
            pageView.playerInfos[index].muteButton.gameObject.SetActive(false);
        }

        //SETUP THE VIEW
        if (piece == null)
        {
            // no character/piece for User
            // clear out all info / default
            pageView.SetPlayerIdAndSlot(playerId, index);
            pageView.SetPlayerName(index, playerName);
            pageView.SetPlayerColour(index, PlayerHub.GetSlotForPlayer(playerId));
            pageView.UpdateGold(index, 0);
            // BoardPieceId.None makes the view hide all four health bar variants for this card.
            pageView.UpdateHealth(index, 0, 0, 0, 0, BoardPieceId.None, 0, 0);

            pageView.playerInfos[index].gameObject.SetActive(true);
            pageView.playerInfos[index].HideStatusEffects();

            // With no piece, markers 0 and 1 stay active but hidden through Hide, the rest are
            // deactivated, and the corruption marker is hidden as well.
            for (var i = 0; i < pageView.playerInfos[index].APList.Length; i++)
            {
                if (i == 0 || i == 1)
                {
                    pageView.playerInfos[index].APList[i].Hide();
                    pageView.playerInfos[index].corruptionAP.Hide();
                    pageView.playerInfos[index].corruptionAP.gameObject.SetActive(false);
                }
                else
                {
                    pageView.playerInfos[index].APList[i].gameObject.SetActive(false);
                }
            }

            pageView.playerInfos[index].gameObject.SetActive(true);
            return;
        }

        // Clears icons left from a previous refresh before the current effects are shown.
        pageView.playerInfos[index].HideStatusEffects();

        var statuses = piece.effectSink.GetActiveStatusEffects();
        for (int i = 0; i < statuses.Length; i++)
        {
            // Only the first six active effects get an icon; the rest are not shown.
            if (i < 6)
            {
                var statusSprite = EffectConfig.Instance.GetEffectConfig(statuses[i]).imageSprite;
                pageView.playerInfos[index].ShowStatusEffect(i, statusSprite);
            }
        }

        var actionPoints = piece.GetActionPoints();
        var corruptionAP = piece.GetCorruptionAP();

        // Markers 0 and 1 stay active and switch with Show or Hide, while later markers are
        // toggled by activating their object. For example, with three action points and four
        // markers, 0 and 1 are shown, 2 is active and 3 is inactive.
        for (var i = 0; i < pageView.playerInfos[index].APList.Length; i++)
        {
            if (i == 0 || i == 1)
            {
                if (i < actionPoints)
                {
                    pageView.playerInfos[index].APList[i].Show();
                }
                else
                {
                    pageView.playerInfos[index].APList[i].Hide();
                }
            }
            else
            {
                pageView.playerInfos[index].APList[i]
                    .gameObject.SetActive((i < actionPoints));
            }

            // This check runs on every pass, after that pass's marker update, so with corruption
            // it decides markers 0 and 1. Take one action point plus corruption: pass 0 shows
            // marker 0, then swaps to marker 1. Pass 1 hides marker 1, then shows it again. The
            // result is marker 1 shown and marker 0 hidden.
            if (corruptionAP > 0)
            {
                pageView.playerInfos[index].corruptionAP.Show();
                pageView.playerInfos[index].corruptionAP.gameObject.SetActive(true);
                if (actionPoints > 0)
                {
                    pageView.playerInfos[index].APList[1].Show();
                    pageView.playerInfos[index].APList[0].Hide();
                }
            }
            else
            {
                pageView.playerInfos[index].corruptionAP.Hide();
                pageView.playerInfos[index].corruptionAP.gameObject.SetActive(false);
            }
        }

        pageView.SetPlayerIdAndSlot(playerId, index);
        pageView.SetPlayerName(index, playerName);
        pieceAndTurnController.TryGetPlayerPieceIndexFromPieceId(piece.networkID, out var playerPieceIndex); //if we fail, it will default to 0
        // Must run after SetPlayerName, which resets the name to the default colour for the card
        // index. This call uses the player's hub slot and piece index instead.
        pageView.SetPlayerColour(index, PlayerHub.GetSlotForPlayer(playerId), playerPieceIndex);
        pageView.UpdateGold(index, piece.GetGoldAmount());
        pageView.UpdateHealth(index, piece.GetHealth(), piece.GetStatMax(Stats.Type.Health), piece.GetArmor(), piece.GetStatMax(Stats.Type.Armor), piece.boardPieceId, piece.GetMagicArmor(), piece.GetStatMax(Stats.Type.MagicArmor));

        pageView.playerInfos[index].gameObject.SetActive(true);
    }

    /// <summary>
    /// Sets every card's mute toggle from the voice chat restriction: untoggled and locked while
    /// restricted, toggled and clickable otherwise.
    /// </summary>
    public void ResetMuteButton()
    {
        var isVoiceChatRestricted = userRestrictions.IsRestricted(UserRestrictionType.VoiceChat);
        foreach (var player in pageView.playerInfos)
        {
            if (isVoiceChatRestricted)
            {
                player.muteButtonToggle.UnToggle();
            }
            else
            {
                player.muteButtonToggle.Toggle();
            }

            player.muteButtonToggle.IsInteractable = !isVoiceChatRestricted;
        }
    }

    /// <summary>
    /// Ignores the passed set and asks the controller again. When the restriction lifts, toggles
    /// become clickable but keep whatever toggle state they had.
    /// </summary>
    private void OnUserRestrictionsChanged(HashSet<UserRestrictionType> restrictionTypes)
    {
        var isVoiceChatRestricted = userRestrictions.IsRestricted(UserRestrictionType.VoiceChat);
        foreach (var player in pageView.playerInfos)
        {
            if (isVoiceChatRestricted)
            {
                player.muteButtonToggle.UnToggle();
            }

            player.muteButtonToggle.IsInteractable = !isVoiceChatRestricted;
        }
    }
}
