/*
 * A Haptic asset for the weapon-style adaptive trigger. The inspector sliders allow a start of
 * 2–7, an end of 1–8 and a strength of 0–8.
 */
using UnityEngine;

[CreateAssetMenu(
    menuName = "ScriptableObjects/Haptics/Psvr2 Haptics/Adaptive Trigger Weapon"
)]
[System.Serializable]
public class Psvr2AdaptiveTriggerWeapon : Boardgame.Haptic.Haptic
{
    [Range(2, 7)]
    public byte weaponStartPos;

    [Range(1, 8)]
    public byte weaponEndPos;
    
    [Range(0, 8)]
    public byte weaponStrength;

    public Psvr2AdaptiveTriggerWeapon() { }
}
