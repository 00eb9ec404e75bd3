/*
 * Links an effect material mask to two material slots and a stopsAnimations flag; EffectConfig
 * entries reference these assets.
 */
using UnityEngine;

[CreateAssetMenu(fileName = " StatusEffectMaterialMapping_Definition", menuName = "ScriptableObjects/ StatusEffectMaterialMappingDefinition")]
public class StatusEffectMaterialMappingDefinition : ScriptableObject
{
    public StatusEffectMaterialRegistry.EffectMaterialMask effectMaterialMask;
    public Material effectMaterial;
    public Material effectMaterialQuest;
    public bool stopsAnimations;
}
