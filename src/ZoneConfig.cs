/*
 * A component holding one zone type value, set in the inspector.
 */
using UnityEngine;

public class ZoneConfig : MonoBehaviour
{
    public ZoneType type;
}
