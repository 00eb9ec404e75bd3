/*
 * Asset listing card art entries, creatable from the Setup menu.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "CartArtMappings", menuName = "ScriptableObjects/Setup/CardArtMappings", order = 1)]
public class CardArtMappings : ScriptableObject
{
    public List<CardArtMapping> cardArts;

}
