/*
 * Holds two delegates given by the caller, so code can ask for a RoomSession or a reset without
 * knowing how either is done. It stores no session itself, and every CreateRoomSession call runs
 * the factory delegate again.
 */
using System;
using Boardgame.Achievements;
using Boardgame.LevelLoading;
using Boardgame.Networking;
using Boardgame.PlayerData;
using Boardgame.SerializableEvents;

public class RoomSessionFactory
{
    private readonly Func<RoomSession> factory;
    private readonly Action resetCallback;

    public RoomSessionFactory(Func<RoomSession> factory, Action resetCallback)
    {
        this.factory = factory;
        this.resetCallback = resetCallback;
    }

    public RoomSession CreateRoomSession()
    {
        return factory();
    }

    public void ResetRoomSession()
    {
        resetCallback();
    }
}
