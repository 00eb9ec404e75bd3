/*
 * Creates MatchmakingController instances by invoking the supplied delegate each time Create is
 * called.
 */
using System;

public class MatchmakingControllerFactory
{
    private readonly Func<MatchmakingController> factory;

    public MatchmakingControllerFactory(Func<MatchmakingController> factory)
    {
        this.factory = factory;
    }

    public MatchmakingController Create()
    {
        return factory.Invoke();
    }
}
