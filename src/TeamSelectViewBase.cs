/*
 * Abstract team-selection lobby view. A controller assigns the public Action callbacks, which
 * concrete views invoke on button presses, and it drives the display through the abstract Set and
 * Update methods. Init supplies the selectable player AI configs and must be called before any
 * config lookup.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Boardgame.BoardEntities;
using UnityEngine;

public abstract class TeamSelectViewBase : MonoBehaviour
{
    /// <summary>
    /// These callbacks are plain fields and stay null until a controller assigns them.
    /// </summary>
    public Action exitCallback;
    public Action startGameCallback;
    public Action debugStartGameCallback;
    public Action<Team> onTeamButtonClicked;
    public Action<int> onLevelSelectButtonClicked;
    public Action<Team, PlayerAiConfig> addPlayerAiClicked;
    public Action<PlayerId> removePlayerAiClicked;
    public Action toggleRoomPublicCallback;
    public Action matchmakingCallback;
    public Action readyCallback;
    
    public abstract void Show();
    public abstract void Hide();
    public abstract void StartGame();
    
    public abstract void SetStartButtonActive(bool active);
    public abstract void SetTeamsNotFilledDisplayActive(bool active);
    public abstract void SetWaitingForHostDisplayActive(bool active);
    
    /// <summary>
    /// One lobby entry: a display name, the chosen team, and whether it is the local player or the
    /// master client.
    /// </summary>
    public struct PlayerAndTeam
    {
        public string name;
        public Team team;
        public bool isMe, isMasterClient;
    }
    
    public abstract void UpdateTeamButtons(List<PlayerAndTeam> players);
    public abstract void UpdateTeamWins(int team1WinAmount, int team2WinAmount);
    
    public abstract void SetPickTeamButtonActive(Team team, bool isActive);
    public abstract void SetSpectatorButtonActive(bool isActive);
    
    public abstract void SetAddAiButtonActive(Team team, bool isActive);
    /// <summary>
    /// This is false both before Init, when the null array yields null, which compares as false,
    /// and for an empty array. Check it before calling GetCurrentPlayerAiConfig.
    /// </summary>
    public bool HasAnyPlayerAiConfigs => availablePlayerAiConfigs?.Length > 0;
    private PlayerAiConfig[] availablePlayerAiConfigs;

    public virtual void Init(PlayerAiConfig[] availablePlayerAiConfigs)
    {
        this.availablePlayerAiConfigs = availablePlayerAiConfigs;
    }

    /// <summary>
    /// Matches the config whose PlayerName equals the configured current AI name, and falls back to
    /// the first config. An empty array throws IndexOutOfRangeException, and a null array throws
    /// ArgumentNullException.
    /// </summary>
    protected PlayerAiConfig GetCurrentPlayerAiConfig()
    {
        return availablePlayerAiConfigs.FirstOrDefault(c => c.PlayerName == PVPGameConfiguration.Instance.CurrentPlayerAiName) ?? availablePlayerAiConfigs[0];
    }
    
    /// <summary>
    /// When showSetPublic is omitted, it defaults to true.
    /// </summary>
    public abstract void SetTogglePublicButtonsState(bool visible, bool showSetPublic = true);

    public abstract void SetMatchmakingButtonState(bool visible, bool enabled);

    public abstract void SetReadyButtonState(bool visible, bool enabled);
}
