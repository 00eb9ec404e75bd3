/*
 * A touch-hand grab that ignores its controller, every grabbable update and every disable call.
 */
using Boardgame.BoardEntities;
using Prototyping;

public class DummyTouchHandGrab : ITouchHandGrab
{
    public DummyTouchHandGrab(BaseHandTrackingController handTrackingController)
    {
    }

    public void UpdateGrabbable(Grabbable newGrabbable, Piece piece = null)
    {
    }

    public void OnDisable()
    {
    }
}
