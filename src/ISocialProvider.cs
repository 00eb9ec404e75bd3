using System;

// Provides player status. In-session presence and allows for in-session teams matchmaking
public interface ISocialProvider
{
    /// <summary>
    /// Check IsReady before SetCurrentStatus, and call Tick regularly so pending work advances.
    /// </summary>
    bool IsReady();
    void Tick();

    /// <summary>
    /// Sets player status.
    /// </summary>
    void SetCurrentStatus(
        string statusID, 
        bool isJoinable,
        string gameID,
        string groupID,
        Action<ISocialProvider, bool> onDone
    );
}
