/*
 * Runs the desert boss fake-death cutscene. SetupTimeline moves the boss piece under a holder,
 * puts the VFX emitter at the boss and lays out extra pooled pieces on spawn points.
 * CreateSequence wraps the director as a sequence node, and CleanupTimeline restores the boss
 * piece's parent. Cleanup relies on the transform stored by Setup, so Setup must run first.
 */
using UnityEngine;
using UnityEngine.Playables;
using Boardgame.Sequence;
using Boardgame.PrefabRegistries;

public class DesertBossFakeDeathSequenceTimeline : MonoBehaviour
{
    public int NumOfSpawnPoints { get { return bossSpawnPoints.Length; } }

    [SerializeField]
    private Transform[] bossSpawnPoints;

    [SerializeField]
    private PlayableDirector playableDirector;

    [SerializeField]
    private Transform bossPieceHolderTf;

    [SerializeField]
    private Transform bossEmitVFXTransform;

    private Transform bossPieceTf;
    private Transform bossPieceOriginalParentTf;

    public void SetupTimeline(Transform bossPieceTf, PooledGameObject[] bossPiecesToSpawn)
    {
        this.bossPieceTf = bossPieceTf;

        // The original parent is saved before reparenting so that CleanupTimeline can put the boss
        // back where it was.
        bossPieceOriginalParentTf = bossPieceTf.parent;
        bossPieceTf.SetParent(bossPieceHolderTf);

        bossEmitVFXTransform.position = bossPieceTf.position;

        SpawnBossPieces(bossPiecesToSpawn);
    }

    public void CleanupTimeline()
    {
        bossPieceTf.SetParent(bossPieceOriginalParentTf);
    }

    public SequenceNode CreateSequence()
    {
        return new PlayableDirectorSequenceNode(playableDirector);
    }

    private void SpawnBossPieces(PooledGameObject[] bossPieces)
    {
        // Pieces or points beyond the shorter array are left untouched, e.g. 5 pieces and 3 points
        // places only the first 3 pieces.
        int numToSpawn = Mathf.Min(bossPieces.Length, bossSpawnPoints.Length);
        for (int i = 0; i < numToSpawn; i++)
        {
            // Each piece is parented to its point and takes that point's facing and position.
            Transform bossPieceTf = bossPieces[i].gameObject.transform;
            bossPieceTf.SetParent(bossSpawnPoints[i]);
            bossPieceTf.forward = bossSpawnPoints[i].forward;
            bossPieceTf.position = bossSpawnPoints[i].position;
        }
    }
}
