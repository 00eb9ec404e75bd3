/*
 * View contract for an NPC: it tries to accept or to close, reporting each outcome as a bool, and
 * sets the highlight of the accept button.
 */
using Boardgame.Cards;

public interface INPCView
{
    bool TryAccept();
    bool TryClose();
    void SetAcceptButtonHighlight(bool isHighlighted);
}
