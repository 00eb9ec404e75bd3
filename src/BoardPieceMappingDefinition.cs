using UnityEngine;

[CreateAssetMenu(fileName = "BoardPieceMappingDefinition", menuName = "ScriptableObjects/BoardPieceMappingDefinition", order = 1)]
public class BoardPieceMappingDefinition : ScriptableObject
{
    // id for our asset
    public DataKeys.BoardPieceId boardPieceId;
    // High fidelity asset 
    public GameObject highFidelityAsset;
    // Low fidelity asset
    public GameObject lowFidelityAsset;
}
