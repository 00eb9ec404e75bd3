/*
 * Scales enemy move and rotation speed by the number of visible enemies. Each getter multiplies a
 * default speed by a curve evaluated at that count. For example, a move curve value of 0.5 at 3
 * enemies gives 4.0 × 0.5 = 2.0.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "ScriptableObjects/EnemyMovementConfig")]
public class EnemyMovementConfig : ScriptableObject
{
    [SerializeField]
    private AnimationCurve visibleEnemiesMoveSpeedMultiplier;
    [SerializeField]
    private AnimationCurve visibleEnemiesRotationSpeedMultiplier;
    [SerializeField]
    private float defaultMoveSpeed = 4.0f;
    [SerializeField]
    private float defaultRotationSpeed = Mathf.PI;

    public float GetMoveSpeed(int numVisibleEnemies)
    {
        return defaultMoveSpeed * visibleEnemiesMoveSpeedMultiplier.Evaluate(numVisibleEnemies);
    }

    public float GetRotationSpeed(int numVisibleEnemies)
    {
        return defaultRotationSpeed * visibleEnemiesRotationSpeedMultiplier.Evaluate(numVisibleEnemies);
    }
}
