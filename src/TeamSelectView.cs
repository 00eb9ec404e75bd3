/*
 * A Unity scene view for team selection that turns controller calls into visible state: active
 * objects, disabled buttons, labels and player name signs. Init copies the callbacks that the base
 * class holds onto the individual scene buttons. Each Set* method maps a flag onto one object or
 * button, and UpdateTeamButtons redraws the player name signs from scratch on every call.
 */
using System.Collections.Generic;
using Boardgame.BoardEntities;
using Fidelity.Localization;
using TMPro;
using UnityEngine;
using UnityEngine.Serialization;
using Prototyping;

public class TeamSelectView : TeamSelectViewBase
{
  public ClickableButton exitButton;

  public ClickableButton startGameButton;

  public ClickableButton toggleRoomPublicButton;

  public ClickableButton matchmakingButton;

  public ClickableButton readyButton;

	public ClickableButton debugStartGameButton;

  public TextMeshPro debugStatusDisplay;

  public GameObject teamsNotFilledContainer;

  public GameObject waitForHostText;

  public GameObject levelSelectBanner;

  public TeamSelectButton team1Button;

  public TeamSelectButton team2Button;

  public TeamSelectButton spectatorButton;

  public LevelSelectButton previousButton;

  public LevelSelectButton nextButton;

  public TextMeshPro levelName;

  public List<Sprite> levelSprites;

  public SpriteRenderer levelImage;

	public List<ClickableButton> addAiButtons;

	[FormerlySerializedAs("team1Wins")] public LocalizedText team1Text;
	[FormerlySerializedAs("team2Wins")] public LocalizedText team2Text;

  /// <summary>
  /// Starts inactive, so the view stays hidden until Show is called.
  /// </summary>
  public void Awake()
  {
    gameObject.SetActive(false);
  }

  public override void Init( PlayerAiConfig[] availablePlayerAiConfigs )
    {
        base.Init(availablePlayerAiConfigs);

    // The team and level buttons are wrapped in lambdas that pass a fixed team or a level delta of
    // -1 or +1.
    team1Button.clickCallback = () => onTeamButtonClicked(Team.One);
    team2Button.clickCallback = () => onTeamButtonClicked(Team.Two);

    previousButton.clickCallback = () => onLevelSelectButtonClicked(-1);
    nextButton.clickCallback     = () => onLevelSelectButtonClicked(1);

    spectatorButton.clickCallback = () => onTeamButtonClicked(Team.None);
		// The callbacks are read at this moment, so anything assigned to the base fields after
		// Init does not reach the buttons.
		exitButton.clickCallback = exitCallback;
    startGameButton.clickCallback = startGameCallback;
    debugStartGameButton.clickCallback = debugStartGameCallback;
    toggleRoomPublicButton.clickCallback = toggleRoomPublicCallback;
    matchmakingButton.clickCallback = matchmakingCallback;
    readyButton.clickCallback = readyCallback;

    // Element 0 adds to Team.One and element 1 to Team.Two; SetAddAiButtonActive uses the same
    // mapping. The bot config is read at click time, not at Init.
    addAiButtons[ 0 ].clickCallback = () => addPlayerAiClicked( Team.One, GetCurrentPlayerAiConfig() );
    addAiButtons[ 1 ].clickCallback = () => addPlayerAiClicked( Team.Two, GetCurrentPlayerAiConfig() );

    // The debug start button always starts hidden.
    debugStartGameButton.gameObject.SetActive( false );

    if ( debugStatusDisplay != null )
    {
      debugStatusDisplay.gameObject.SetActive( false );
    }
  }

  public override void Show()
  {
    gameObject.SetActive( true );

    RotateViewToPlayer();

    // Re-enables the start button that StartGame disabled, so each new showing can be started
    // again.
    startGameButton.ButtonDisabled = false;

  }

  public override void Hide()
  {
    gameObject.SetActive(false);
  }

  private void RotateViewToPlayer()
  {
    var lookDirection = RG.ActiveCamera.transform.position - transform.position;
    // Zeroing y keeps the turn horizontal, so the view only turns around the vertical axis and
    // never tilts.
    lookDirection.y = 0f;

    // Forward is set to point from the camera toward the view.
    transform.forward = -lookDirection;
  }

  public override void StartGame()
  {
    // Disables the start button, which blocks repeat presses until the next Show.
    startGameButton.ButtonDisabled = true;
  }

  public override void SetStartButtonActive( bool active )
  {
    startGameButton.gameObject.SetActive( active );
  }

  public override void SetTeamsNotFilledDisplayActive( bool active )
  {
    teamsNotFilledContainer.SetActive( active );
  }

  public override void SetWaitingForHostDisplayActive( bool active )
  {
    waitForHostText.SetActive( active );
  }

  public override void UpdateTeamWins( int team1WinAmount, int team2WinAmount )
  {
    SetTeamWinText( team1WinAmount, team1Text );
    SetTeamWinText( team2WinAmount, team2Text );
  }

  private void SetTeamWinText( int winAmount, LocalizedText teamText )
  {
    // A count below 1 hides the text. A count of 1 fills only argument 0, and a count of 2 or more
    // also sets argument 1 to "s".
    if ( winAmount < 1 )
    {
      teamText.gameObject.SetActive( false );
      return;
    }

    teamText.gameObject.SetActive( true );
    teamText.SetTemplateArgument(0, winAmount);
    AdjustTextToPlural( winAmount > 1, teamText );
  }

  private void AdjustTextToPlural( bool isPlural, LocalizedText localizedText )
  {
    if ( isPlural )
      localizedText.SetTemplateArgument(1,  "s" );
  }

  private void ClearTeamButtons()
  {
    foreach ( PlayerNameTeamSelect nameSign in team1Button.playerNameSigns )
    {
      nameSign.gameObject.SetActive( false );
    }

    foreach ( PlayerNameTeamSelect nameSign in team2Button.playerNameSigns )
    {
      nameSign.gameObject.SetActive( false );
    }

    foreach ( PlayerNameTeamSelect nameSign in spectatorButton.playerNameSigns )
    {
      nameSign.gameObject.SetActive( false );
    }
  }

  public override void UpdateTeamButtons( List<PlayerAndTeam> players )
  {
    // All signs are hidden first and then re-added from the list, so players who left or changed
    // team disappear.
    ClearTeamButtons();

    foreach ( PlayerAndTeam player in players )
    {
      // Players on a team other than None, One or Two get no sign.
      switch ( player.team )
      {
        case Team.None:
          spectatorButton.AddPlayer( player.name, player.isMe, player.isMasterClient );
          break;

        case Team.One:
          team1Button.AddPlayer( player.name, player.isMe, player.isMasterClient );
          break;

        case Team.Two:
          team2Button.AddPlayer( player.name, player.isMe, player.isMasterClient );
          break;
      }
    }
  }

  public override void SetPickTeamButtonActive( Team team, bool isActive )
  {
    // Only Team.One and Team.Two are handled; other teams are ignored.
    switch ( team )
    {
      case Team.One:
        team1Button.gameObject.SetActive( isActive );
        break;
      case Team.Two:
        team2Button.gameObject.SetActive( isActive );
        break;
    }
  }

  public override void SetSpectatorButtonActive( bool isActive )
  {
    spectatorButton.gameObject.SetActive( isActive );
  }

  public override void SetAddAiButtonActive( Team team, bool isActive )
  {
    switch ( team )
    {
      case Team.One:
        addAiButtons[ 0 ].gameObject.SetActive( isActive );
        break;
      case Team.Two:
        addAiButtons[ 1 ].gameObject.SetActive( isActive );
        break;
    }
  }

  public override void SetTogglePublicButtonsState( bool visible, bool showSetPublic )
  {
    toggleRoomPublicButton.gameObject.SetActive( visible );
    // showSetPublic decides the label text, which names the action the button performs and not the
    // room's current state.
    toggleRoomPublicButton.SetText( showSetPublic ? "Make room public" : "Make room private" );
  }

  public override void SetMatchmakingButtonState( bool visible, bool enabled )
  {
    matchmakingButton.gameObject.SetActive( visible );
    // A button can be visible and disabled at once.
    matchmakingButton.ButtonDisabled = !enabled;
  }

  public override void SetReadyButtonState( bool visible, bool enabled )
  {
    readyButton.gameObject.SetActive( visible );
    readyButton.ButtonDisabled = !enabled;
  }

}
