/*
 * Component holding one parent GameObject reference; it declares no other members or behaviour.
 */
using UnityEngine;

public class CalculatePolyCountForChildren : MonoBehaviour
{
    public GameObject parent;
}
