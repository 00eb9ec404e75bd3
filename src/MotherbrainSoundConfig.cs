/*
 * An editor-creatable asset, listed in the asset menu under ScriptableObjects, that groups
 * references to the sound trigger sets, the game state audio configuration and the audio mixer
 * groups. Other code reads it as one shared sound setup.
 */
using UnityEngine;
using UnityEngine.Audio;
using Boardgame.Sound;

[CreateAssetMenu(menuName = "ScriptableObjects/MotherbrainSoundConfig")]
public class MotherbrainSoundConfig : ScriptableObject
{
    public GameStateAudioConfiguration gameStateAudioConfig;
    public GlobalSoundTriggers globalSoundTriggers;
    public CardSoundTriggers cardSoundTriggers;
    public CardShopSoundTriggers cardShopSoundTriggers;
    public NPCSoundTriggers npcSoundTriggers;
    public DesertBossSoundTriggers desertBossSoundTriggers;
    public NonVrSoundTriggers nonVrSoundTriggers;
    public AudioMixerGroup musicMixerGroup;
    public AudioMixerGroup soundMixerGroup;
    public AudioMixerGroup[] voiceMixerGroups;
    public CustomSoundTriggers customSoundTriggers;
    public PVPSoundTriggers pvpSoundTriggers;
    public ARSoundTriggers arSoundTriggers;
}
