/*
 * Asset holding a list of ability prefab objects.
 */
using UnityEngine;
using System.Collections.Generic;

[CreateAssetMenu(menuName = "ScriptableObjects/AbilityList")]
public class AbilityList : ScriptableObject
{
    
    public List<GameObject> abilities;

}
