/*
 * Places and runs the town end-game cutscene rig. SetupTimeline lifts the rig above the board,
 * turns it level toward the boss piece, moves the boss parent to the boss middle, reparents the
 * boss piece and activates the rig. CleanupTimeline restores the saved parent and deactivates the
 * rig.
 */
using UnityEngine;
using Boardgame.Sequence;

public class TownEndGameSequenceTimeline : MonoBehaviour
{
    [SerializeField]
    private float heightAboveBoard;

    [SerializeField]
    private UnityEngine.Playables.PlayableDirector playableDirector;

    [SerializeField]
    private Transform ingameBossPieceHolder;
    [SerializeField]
    private Transform ingameBossParent;

    private Transform bossPieceTf;
    private Transform bossPieceOriginalParentTf;

    public void SetupTimeline(Transform bossPieceTf, Vector3 bossMiddlePos, Vector3 boardGroundPosition)
    {
        transform.position = new Vector3(boardGroundPosition.x, boardGroundPosition.y + heightAboveBoard, boardGroundPosition.z);

        this.bossPieceTf = bossPieceTf;

        bossPieceOriginalParentTf = bossPieceTf.parent;

        // Uses the rig's own height for the boss point, so the facing is horizontal with no pitch.
        transform.forward = (new Vector3(bossPieceTf.position.x, transform.position.y, bossPieceTf.position.z) - transform.position).normalized;

        ingameBossParent.position = bossMiddlePos;

        bossPieceTf.SetParent(ingameBossPieceHolder);

        gameObject.SetActive(true);
    }

    public void CleanupTimeline()
    {
        bossPieceTf.SetParent(bossPieceOriginalParentTf);
        gameObject.SetActive(false);
    }

    public SequenceNode CreateSequence()
    {
        return new PlayableDirectorSequenceNode(playableDirector);
    }
}
