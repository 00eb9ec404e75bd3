/*
 * Pairs a board piece and an ability with a hit chance; FindEnemyHitChance searches these.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "ScriptableObjects/EnemyHitChance")]
public class EnemyHitChanceData : ScriptableObject
{
    public DataKeys.BoardPieceId ID;
    public DataKeys.AbilityKey Ability;
    
    public float HitChance;
}
