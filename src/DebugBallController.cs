/*
 * Holds the spawn and target marker balls, exposing their world positions and showing or hiding
 * both together. A static flag makes any later copy destroy itself in Awake, so only the first
 * instance persists across scene loads.
 */
using UnityEngine;

public class DebugBallController : MonoBehaviour
{
    [SerializeField]
    private DebugBall spawnBall;
    
    [SerializeField]
    private DebugBall targetBall;

    private static bool isSpawned;

    public Vector3 SpawnBallWorldPos
    {
        get => spawnBall.WorldPos;
    }
    
    public Vector3 TargetBallWorldPos
    {
        get => targetBall.WorldPos;
    }
    
    private void Awake()
    {
        if (isSpawned)
        {
            Destroy(gameObject);
            return;
        }
        isSpawned = true;
        DontDestroyOnLoad(gameObject);
    }

    public void HideSpawnAndTargetBalls()
    {
        ShowOrHideSpawnAndTargetBalls(false);
    }

    public void ShowSpawnAndTargetBalls()
    {
        ShowOrHideSpawnAndTargetBalls(true);
    }

    /// <summary>
    /// Both balls always change visibility together.
    /// </summary>
    private void ShowOrHideSpawnAndTargetBalls(bool show)
    {
        spawnBall.ShowOrHide(show);
        targetBall.ShowOrHide(show);
    }
}
