/*
 * Asset pairing one ability key with its card icon sprite.
 */
using UnityEngine;

public class CardArtMapping : ScriptableObject
{
    public DataKeys.AbilityKey ability;
    public Sprite icon;
}
