/*
 * Spawn weights for one flavour key; GameDataAPI keys each config's dictionary by FlavourTags.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "ScriptableObjects/SpawnFlavourConfig")]
public class SpawnFlavourConfigData : ScriptableObject
{
    public DataKeys.FlavourKey FlavourTags;
    public int SpawnWeight;
    public int HighBudgetWeight;
    public int SpiceSpawnWeight;
    public int SurpriseAttackSpawnWeight;
}
