/*
 * Holds a rank number and the min and max bounds of its range.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "ScriptableObjects/Rank")]
public class RankData : ScriptableObject
{
    public int Rank;
    public int RangeMin;
    public int RangeMax;
}
