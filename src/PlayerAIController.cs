/*
 * Adds and removes AI players during team select by sending the same join, cosmetic, rank, team
 * and hub-update events a real player would cause. It also keeps ActiveAIPlayers, the list
 * PlayerAIBehaviourController reads when the game starts.
 */
using System.Collections.Generic;
using Boardgame;
using Boardgame.BoardgameActions;
using Boardgame.BoardEntities;
using Boardgame.PlayerData;
using Boardgame.SerializableEvents;

public class PlayerAIController
{
    /// <summary>
    /// AI player ids count up from here, kept apart from the ids that real players get.
    /// </summary>
    const int BasePlayerId = 90000;

    public List<(PlayerId, PlayerAiConfig)> ActiveAIPlayers { get; } = new List<(PlayerId, PlayerAiConfig)>();

    private readonly SerializableEventQueue serializableEventQueue;
    private readonly PlayerDataController playerDataController;

    public PlayerAIController(SerializableEventQueue serializableEventQueue, PlayerDataController playerDataController)
    {
        this.serializableEventQueue = serializableEventQueue;
        this.playerDataController = playerDataController;
    }

    public bool CanAddAI(Team team)
    {
        return true;
    }

    /// <summary>
    /// The join event is queued first, so the cosmetic, rank and team requests that follow refer to
    /// a player that exists. The hub update comes last, after all of them. Rank is fixed at 1 and
    /// cosmetics are defaults.
    /// </summary>
    public PlayerId AddPlayerAI(Team team, PlayerAiConfig config)
    {
        PlayerId playerId = new PlayerId(GetNextPlayerId());
        serializableEventQueue.SendEventRequest(new SerializableEventNewPlayerJoin(playerId, $"ai_player_{playerId.Value}", config.PlayerName, $"ai_player_{playerId.Value}", playerDataController.GetPlayerPlatform()));
        serializableEventQueue.SendEventRequest(new SerializableEventSetPlayerCosmetics(playerId, new DataKeys.PlayerCosmetics(), DataKeys.CosmeticType.MaskCosmetic));
        serializableEventQueue.SendEventRequest(new SerializableEventSetRank(playerId, 1));
        serializableEventQueue.SendEventRequest(new SerializableEventSetPlayerTeam(playerId, team));
        serializableEventQueue.SendEventRequest(new SerializableEventUpdateGameHub());
        ActiveAIPlayers.Add((playerId, config));
        return playerId;
    }

    /// <summary>
    /// Removes an AI player from team select by sending the disconnect request a leaving real player
    /// would cause there. Ids that are not AI players are ignored.
    /// </summary>
    public void RemovePlayerAI(PlayerId playerId)
    {
        int index = ActiveAIPlayers.FindIndex(ai => ai.Item1.Equals(playerId));
        if (index < 0)
        {
            return;
        }

        // The disconnect uses the team-select state, matching when AI players can be removed.
        serializableEventQueue.SendEventRequest(SerializableEvent.CreateOnOtherPlayerDisconnect(BoardgameActionOnOtherPlayerDisconnect.DisconnectState.TeamSelect, playerId));
        serializableEventQueue.SendEventRequest(new SerializableEventUpdateGameHub());
        ActiveAIPlayers.RemoveAt(index);
    }

    /// <summary>
    /// Returns one more than the last id in the list, or the base id when it is empty. With 90000
    /// and 90001 listed, removing 90001 and adding again reuses 90001.
    /// </summary>
    private int GetNextPlayerId()
    {
        if (ActiveAIPlayers.Count == 0)
        {
            return BasePlayerId;
        }

        return ActiveAIPlayers[ActiveAIPlayers.Count - 1].Item1.Value + 1;
    }
}
