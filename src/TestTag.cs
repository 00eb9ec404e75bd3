using UnityEngine;
using Boardgame;
using Fidelity.UnityMisc;

/// <summary>
/// TestDriver will use TestTags to navigate through the scene.
/// Players and enemies are tferenced by their tags, which must be unique.
/// </summary>
public class TestTag : MonoBehaviour
{
    public enum Tag
    {
        CurrentPiece,
        Player1,
        Player2,
        Player3,
        Player4,

        Enemy1,
        Enemy2,
        Enemy3,
        Enemy4,
        Enemy5,
        Enemy6,
        Enemy7,
        Enemy8,
        Enemy9,
        Enemy10,

        LevelExit,
    }
    public Tag tag;

    private bool isClone;

    private void OnDrawGizmos()
    {
    }

    /// <summary>
    /// Copy TestTag and place on another object to let TestDriver know about it.
    /// </summary>
    public void CloneTo(GameObject other)
    {
        TestTag clone = other.AddComponent<TestTag>();
        clone.tag = tag;
        clone.isClone = true;
    }

    #region Helpers

    public bool IsPlayer() { return IsPlayer(tag); }

    public bool IsEnemy() { return IsEnemy(tag); }

    public int GetZeroBasedEnemyIndex() { return GetZeroBasedEnemyIndex(tag); }

    public int GetZeroBasedPlayerIndex() { return GetZeroBasedPlayerIndex(tag); }

    #endregion

    #region Static methods

    /// <summary>
    /// These rely on enum order: CurrentPiece and Player1..Player4 sit before Enemy1. Inserting a
    /// value in the wrong place changes every helper below.
    /// </summary>
    public static bool IsPlayer(Tag tag) { return tag < Tag.Enemy1; }

    public static bool IsEnemy(Tag tag) { return tag >= Tag.Enemy1; }

    public static int GetZeroBasedEnemyIndex(Tag tag) { return (int)tag - (int)Tag.Enemy1; }

    /// <summary>
    /// Subtracts 1 because CurrentPiece comes first, so Player1 gives 0 and Player4 gives 3;
    /// CurrentPiece gives -1.
    /// </summary>
    public static int GetZeroBasedPlayerIndex(Tag tag) { return (int)tag - 1; }

    #endregion

    private void Awake()
    {
        // Clones keep their renderer visible; only the authored marker object hides its mesh.
        if (isClone) { return; }

        MeshRenderer meshRenderer = Find.ComponentOrNull<MeshRenderer>(gameObject);
        if (meshRenderer != null) { meshRenderer.enabled = false; }
    }
}
