/*
 * Inspector-set spawn weight plus required, entrance and exit flags; holds data only.
 */
using UnityEngine;

public class PoiConfig : MonoBehaviour
{
    public int spawnWeight;
    public bool requireAtLeastOne;
    public bool isEntrance;
    public bool isExit;
}
