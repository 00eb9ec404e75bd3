/*
 * Camera highlight urgency: ignore, queue, queue after clearing the list, or immediate.
 */
namespace Boardgame.NonVR
{
    public enum CameraHighlightPriority
    {
        Ignore,
        Queued,
        QueuedButClearTheList,
        Immediately,
    }
}
