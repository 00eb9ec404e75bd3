/*
 * Runs the lobby screen for choosing teams. It wires each button to callbacks supplied by the base
 * class, lists each player's name under team one, team two or spectators, and shows or disables
 * buttons as the base logic requests. Init must run before the setters, because it caches the
 * NonVrButton components they use. Show and Hide switch the global canvas state.
 */
using System.Collections.Generic;
using Boardgame.BoardEntities;
using Boardgame.NonVR.Ui;
using TMPro;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.UI;

public class TeamSelectViewNonVR : TeamSelectViewBase
{
    public NonVrButton exitButton;

    public NonVrButton startGameButton;

    public NonVrButton toggleRoomPublicButton;
    public NonVrButton matchmakingButton;
    public NonVrButton readyButton;

    [SerializeField]
    private NonVrButton tutorialButton;

    [SerializeField]
    private GameObject tutorialGameObject;

    public NonVrButton debugStartGameButton;

    public TextMeshProUGUI debugStatusDisplay;

    public GameObject teamsNotFilledContainer;

    public TeamSelectButtonNonVR team1Button;

    public TeamSelectButtonNonVR team2Button;

    public TeamSelectButtonNonVR spectatorButton;

    public List<NonVrButton> addAiButtons;

    /// <summary>
    /// These are cached in Init from the team buttons so that later calls can toggle interactable
    /// without another lookup.
    /// </summary>
    private NonVrButton team1ButtonComponent;
    private NonVrButton team2ButtonComponent;
    private NonVrButton spectatorButtonComponent;

    public override void Init(PlayerAiConfig[] availablePlayerAiConfigs)
    {
        base.Init(availablePlayerAiConfigs);
        
        team1ButtonComponent = team1Button.GetComponent<NonVrButton>();
        team2ButtonComponent = team2Button.GetComponent<NonVrButton>();
        spectatorButtonComponent = spectatorButton.GetComponent<NonVrButton>();
        
        team1ButtonComponent.clickCallback = () => { onTeamButtonClicked(Team.One); };
        team2ButtonComponent.clickCallback = () => { onTeamButtonClicked(Team.Two); };
        // Clicking the spectator area asks for Team.None, the same value UpdateTeamButtons uses to
        // place spectators.
        spectatorButtonComponent.clickCallback = () => { onTeamButtonClicked(Team.None); };

        exitButton.clickCallback = exitCallback;
        startGameButton.clickCallback = startGameCallback;
        debugStartGameButton.clickCallback = debugStartGameCallback;
        tutorialButton.clickCallback = TutorialCallback;
        toggleRoomPublicButton.clickCallback = toggleRoomPublicCallback;
        matchmakingButton.clickCallback = matchmakingCallback;
        readyButton.clickCallback = readyCallback;

        // Index 0 adds an AI to team one and index 1 to team two, so at least two buttons are
        // needed. The AI config is read at click time, so later changes to the selection take
        // effect.
        addAiButtons[0].clickCallback = () => { addPlayerAiClicked(Team.One, GetCurrentPlayerAiConfig()); };
        addAiButtons[1].clickCallback = () => { addPlayerAiClicked(Team.Two, GetCurrentPlayerAiConfig()); };

        debugStartGameButton.gameObject.SetActive(false);
    }

    public override void Show()
    {
        // Each Show hides the start button; it appears again only through StartGame or
        // SetStartButtonActive.
        GlobalCanvasSystem.SetState(NonVrCanvasState.TeamSelect);
        
        // Disable start button until we have at least one client
        startGameButton.gameObject.SetActive(false);
    }

    public override void Hide()
    {
        GlobalCanvasSystem.SetState(NonVrCanvasState.Loading);
    }

    public override void StartGame()
    {
        // Show the host's "Start Game" button in proper usage (not debug)
        startGameButton.gameObject.SetActive(true);
    }

    public override void SetStartButtonActive(bool active)
    {
        startGameButton.gameObject.SetActive(active);
    }

    public override void SetTeamsNotFilledDisplayActive(bool active)
    {
        teamsNotFilledContainer.SetActive(active);
    }

    public override void SetWaitingForHostDisplayActive(bool active)
    {
    }
    
    public override void UpdateTeamWins(int team1WinAmount, int team2WinAmount)
    {
        
    }

    private void ClearTeamButtons()
    {
        foreach (var text in team1Button.playerNameSigns)
        {
            text.gameObject.SetActive(false);
        }

        foreach (var text in team2Button.playerNameSigns)
        {
            text.gameObject.SetActive(false);
        }

        foreach (var text in spectatorButton.playerNameSigns)
        {
            text.gameObject.SetActive(false);
        }
    }

    public override void UpdateTeamButtons(List<PlayerAndTeam> players)
    {
        // All signs are cleared before players are added again, so names from an earlier update
        // don't remain. AddPlayer fills the first inactive sign, so players beyond a button's sign
        // count are not shown.
        ClearTeamButtons();

        foreach (var player in players)
        {
            // Each player goes to the button for their team, and Team.None goes to the spectator
            // button.
            switch (player.team)
            {
                case Team.None:
                    spectatorButton.AddPlayer(player.name, player.isMe);
                    break;

                case Team.One:
                    team1Button.AddPlayer(player.name, player.isMe);
                    break;

                case Team.Two:
                    team2Button.AddPlayer(player.name, player.isMe);
                    break;
            }
        }
    }

    private void TutorialCallback()
    {
        tutorialGameObject.SetActive(true);
    }


    /// <summary>
    /// Only team one and team two are handled; Team.None is ignored here, and spectators use
    /// SetSpectatorButtonActive. Only interactable changes, so the button stays visible.
    /// </summary>
    public override void SetPickTeamButtonActive(Team team, bool isActive)
    {
        switch (team)
        {
            case Team.One:
                team1ButtonComponent.interactable = isActive;
                break;
            case Team.Two:
                team2ButtonComponent.interactable = isActive;
                break;
        }
    }

    public override void SetSpectatorButtonActive(bool isActive)
    {
        spectatorButtonComponent.interactable = isActive;
    }

    public override void SetAddAiButtonActive(Team team, bool isActive)
    {
        // Unlike the team buttons, the add-AI buttons are hidden rather than made
        // non-interactable.
        switch (team)
        {
            case Team.One:
                addAiButtons[0].gameObject.SetActive(isActive);
                break;
            case Team.Two:
                addAiButtons[1].gameObject.SetActive(isActive);
                break;
        }
    }

    public override void SetTogglePublicButtonsState(bool visible, bool showSetPublic)
    {
        toggleRoomPublicButton.gameObject.SetActive(visible);
    }
    
    public override void SetMatchmakingButtonState(bool visible, bool enabled)
    {
        // The button shows only when visible and enabled are both true, so a disabled button is
        // hidden rather than greyed out.
        matchmakingButton.gameObject.SetActive(visible && enabled);
    }
    
    public override void SetReadyButtonState(bool visible, bool enabled)
    {
        // The ready button follows the same rule as matchmaking: it shows only when both flags are
        // true.
        readyButton.gameObject.SetActive(visible && enabled);
    }
}
