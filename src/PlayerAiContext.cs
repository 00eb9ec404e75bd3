/*
 * Holds data for one AI player: its id, config, team, and current State among five named phases.
 */
using Boardgame;
using Boardgame.BoardEntities;
using DataKeys;
using Prototyping;
using UnityEngine;

public class PlayerAiContext {

    public PlayerId playerId;
    public PlayerAiConfig config;
    public Team team;
    public State state;

    public enum State {
        PickHeroes,
        BuyUnitsAndCards,
        PlaceUnits,
        ReadyUp,
        WaitingForEndOfGame,
    }

}
