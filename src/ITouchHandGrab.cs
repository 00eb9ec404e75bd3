/*
 * Sets which grabbable a touch hand works with, optionally with a piece, and takes a disable
 * notification.
 */
using Boardgame.BoardEntities;
using Prototyping;

public interface ITouchHandGrab
{
    void UpdateGrabbable(Grabbable newGrabbable, Piece piece = null);
    void OnDisable();
}
