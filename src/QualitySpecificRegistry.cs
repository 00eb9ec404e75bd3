/*
 * Asset holding VFX, board piece, tile effect, dice and cosmetics registries, plus three prefabs,
 * all assigned in the inspector.
 */
using Boardgame;
using Boardgame.PrefabRegistries;
using UnityEngine;
using UnityEngine.Serialization;

[CreateAssetMenu(fileName = "QualitySpecificRegistry", menuName = "ScriptableObjects/Registries/QualitySpecificPrefabs", order = 1)]
public class QualitySpecificRegistry : ScriptableObject
{
    public VFXMappings vfxMappings;
    public BoardPieceMappings boardPieceMappings;
    /// <summary>
    /// FormerlySerializedAs loads data saved under the old name tileEffectsManager into this field.
    /// </summary>
    [FormerlySerializedAs("tileEffectsManager")] public TileEffectsRegistry tileEffectsRegistry;
    public DiceRegistry diceRegistry;
    public CosmeticsRegistry cosmeticsRegistry;
    public GameObject poiArrow;
    public GameObject poiArrowNPC;
    public GameObject npcInteractionButton;
}
