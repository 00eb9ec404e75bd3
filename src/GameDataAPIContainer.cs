/*
 * Bundles the asset lists read by GameDataAPI.Init; all but CosmeticsData and RankData are cloned
 * per config with overrides applied.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(menuName = "ScriptableObjects/GameDataAPI")]
public class GameDataAPIContainer : ScriptableObject
{
    public List<CardConfigData> CardConfigData;
    public List<CosmeticsData> CosmeticsData;
    public List<DreadLevelsData> DreadLevelsData;
    public List<EnemyHitChanceData> EnemyHitChanceData;
    public List<PieceConfigData> PieceConfigData;
    public List<RankData> RankData;
    public List<SpawnCategoryData> SpawnCategoryData;
    public List<SpawnFlavourConfigData> SpawnFlavourConfigData;
}
