/*
 * Plays named MasterAudio sounds at this board piece's transform, with one public parameterless
 * method per cue. Some cues layer several sound groups, and a few also start a PlayStation 5
 * haptic pattern through TryPlayHaptic. OnAssembled does nothing, so the haptic module is looked
 * up lazily the first time a haptic cue runs.
 */
using Boardgame.BoardPiece;
using Boardgame.Data;
using Boardgame.Networking;
using DarkTonic.MasterAudio;
using UnityEngine;
using Boardgame.Haptic;
public class charactersoundlistener : MonoBehaviour, IBoardPieceComponent{
    /// <summary>
    /// Cached after the first successful lookup, and never set off PlayStation 5.
    /// </summary>
    private IHapticModule hapticModule;
    public void OnAssembled(BoardPieceContext context) {
    }

    /// <summary>
    /// Does nothing unless running on PlayStation 5. The haptic pattern is identified by the same
    /// string as an audio group, and playOnSpeaker and loop are passed to the module unchanged.
    /// </summary>
    void TryPlayHaptic(string audioGroupName, bool playOnSpeaker = true, bool loop = false) {
        if (MotherbrainGlobalVars.IsRunningOnPlayStation5) {
            if (hapticModule == null) {
                // If no module comes back, the lookup is repeated on the next call and the
                // null-conditional call below skips playback.
                hapticModule = Ps5ManagerFactory.GetOrCreatePs5Manager().GetHapticModule();
            }
            hapticModule?.Play(HapticHand.Unspecified, audioGroupName, playOnSpeaker, loop);
        }
    }
    
    public void PullDownLight() {
        MasterAudio.PlaySound3DAtTransform("PullDownLight", transform);
    }
    /// <summary>
    /// The group played is PullUpLight, not a name that matches the method.
    /// </summary>
    public void PullUp() {
        MasterAudio.PlaySound3DAtTransform("PullUpLight", transform);
    }
    public void TeleportLight() {
        MasterAudio.PlaySound3DAtTransform("TeleportLight", transform);
    }
    public void Abilities_Teleport_Start() {
        TryPlayHaptic("Abilities_Teleport_Start");
        MasterAudio.PlaySound3DAtTransform("Abilities_Teleport_Start", transform);
    }
    public void Abilities_Teleport_Move() {
        TryPlayHaptic("Abilities_Teleport_Movement");
        // Unlike the other cues, this sound follows the transform, so it moves with the piece. Its
        // haptic pattern name ends in Movement, not Move.
        MasterAudio.PlaySound3DFollowTransform("Abilities_Teleport_Movement", transform);
    }
    public void Abilities_Teleport_Stop() {
        TryPlayHaptic("Abilities_Teleport_Stop");
        MasterAudio.PlaySound3DAtTransform("Abilities_Teleport_Stop", transform);
    }
    public void MenuBox_Into_Start() {
        MasterAudio.PlaySound3DAtTransform("MenuBox_Into_Start", transform);
    }
    public void explode() {
        MasterAudio.PlaySound3DAtTransform("Explosion", transform);
    }
    public void bottle_potion_drink() {
        
        // The only cue that passes false for playOnSpeaker.
        TryPlayHaptic("bottle_potion_drink", false);
        MasterAudio.PlaySound3DAtTransform("bottle_potion_drink", transform);
    }
    public void TeleportMedium() {
        MasterAudio.PlaySound3DAtTransform("TeleportMedium", transform);
    }
    public void whoosh() {
        MasterAudio.PlaySound3DAtTransform("Whoosh_Medium", transform);
    }
    public void grab() {
        MasterAudio.PlaySound3DAtTransform("grab", transform);
    }
    /// <summary>
    /// Plays whoosh_light, not the Whoosh_Medium group used by whoosh.
    /// </summary>
    public void whooshthrow()  {
        MasterAudio.PlaySound3DAtTransform("whoosh_light", transform);
    }
    public void EarthShatter() {
        MasterAudio.PlaySound3DAtTransform("EarthShatter", transform);
    }
    public void FireCharge() {
        MasterAudio.PlaySound3DAtTransform("FireCharge", transform);
    }
    public void MagicShine() {
        MasterAudio.PlaySound3DAtTransform("MagicShine", transform);
    }
    public void ElementalGoodCastSingle() {
        MasterAudio.PlaySound3DAtTransform("ElementalGoodCastSingle", transform);
    }
    public void ThrowLampPotion() {
        MasterAudio.PlaySound3DAtTransform("ThrowLampPotion", transform);
    }
    public void OanaMagic() {
        MasterAudio.PlaySound3DAtTransform("OanaMagic", transform);
    }
    public void Voice_WizardBoss_Laugh() {
        MasterAudio.PlaySound3DAtTransform("Voice_WizardBoss_Laugh", transform);
    }
    public void charge_arrow() {
        MasterAudio.PlaySound3DAtTransform("charge_bow", transform);
    }
    public void stop_charge_arrow() {
        // Fades out charge_bow sounds tied to this transform over 0.1 s, which ends the sound that
        // charge_arrow started, and then plays the attack voice.
        MasterAudio.FadeOutSoundGroupOfTransform(transform, "charge_bow", .1f);
        MasterAudio.PlaySound3DAtTransform("Voice_Hunter_Attack_light", transform);
    }
    public void Huntermelee() {
        MasterAudio.PlaySound3DAtTransform("Whoosh_Medium", transform);
        MasterAudio.PlaySound3DAtTransform("Voice_Hunter_Attack_Heavy", transform);
    }
    public void guardianattacklight() {
        MasterAudio.PlaySound3DAtTransform("voice_guardian_light_attack", transform);
        MasterAudio.PlaySound3DAtTransform("guardian_attack", transform);
    }
    public void guardianattackheavy() {
        MasterAudio.PlaySound3DAtTransform("voice_guardian_heavy_attack", transform);
        MasterAudio.PlaySound3DAtTransform("guardian_heavy_attack", transform);
    }
    /// <summary>
    /// Layers four groups at the same moment on the same transform.
    /// </summary>
    public void warcry() {
        MasterAudio.PlaySound3DAtTransform("Whoosh_Medium", transform);
        MasterAudio.PlaySound3DAtTransform("NeutralProjectile", transform);
        MasterAudio.PlaySound3DAtTransform("Voice_Guardian_WarCry", transform);
        MasterAudio.PlaySound3DAtTransform("voice_guardian_heavy_attack", transform);
    }
    /// <summary>
    /// Plays the same two groups as guardiangrunt.
    /// </summary>
    public void warcrycharge() {
        MasterAudio.PlaySound3DAtTransform("Whoosh_Medium", transform);
        MasterAudio.PlaySound3DAtTransform("voice_guardian_heavy_attack", transform);
    }
    public void guardiangrunt() {
        MasterAudio.PlaySound3DAtTransform("Whoosh_Medium", transform);
        MasterAudio.PlaySound3DAtTransform("voice_guardian_heavy_attack", transform);
    }
    public void whirlwind() {
        TryPlayHaptic("whirlwind");
        MasterAudio.PlaySound3DAtTransform("whirlwind", transform);
    }
    /// <summary>
    /// The light and heavy attacks share the voice group and differ only in the size of the blade
    /// whoosh.
    /// </summary>
    public void rougeattacklight() {
        MasterAudio.PlaySound3DAtTransform("rouge_voice_attack", transform);
        MasterAudio.PlaySound3DAtTransform("rouge_whoosh_blade_medium", transform);
    }
    public void rougeattackheavy() {
        MasterAudio.PlaySound3DAtTransform("rouge_voice_attack", transform);
        MasterAudio.PlaySound3DAtTransform("rouge_whoosh_blade_large", transform);
    }
    /// <summary>
    /// Stealth in and out both play Stealthsigh and differ only in the teleport group:
    /// TeleportLight here, TeleportMedium on exit.
    /// </summary>
    public void rougestealthin() {
        MasterAudio.PlaySound3DAtTransform("TeleportLight", transform);
        MasterAudio.PlaySound3DAtTransform("Stealthsigh", transform);
    }
    public void rougestealthout() {
        MasterAudio.PlaySound3DAtTransform("TeleportMedium", transform);
        MasterAudio.PlaySound3DAtTransform("Stealthsigh", transform);
    }
    public void sorcererattacklight() {
        MasterAudio.PlaySound3DAtTransform("sorcerer_voice_light_attack", transform);
    }
    public void sorcererattackheavy() {
        MasterAudio.PlaySound3DAtTransform("FireBallCast", transform);
        MasterAudio.PlaySound3DAtTransform("sorcerer_voice_heavy_attack", transform);
    }
    public void staff() {
        MasterAudio.PlaySound3DAtTransform("sorcerer_hit_wood_quarterstaff_medium", transform);
        MasterAudio.PlaySound3DAtTransform("sorcerer_voice_heavy_attack", transform);
    }
    public void sorcererattackcrit() {
        MasterAudio.PlaySound3DAtTransform("Whoosh_Medium", transform);
        MasterAudio.PlaySound3DAtTransform("sorcerer_voice_heavy_attack", transform);
    }
    public void sorcererdeath() {
        MasterAudio.PlaySound3DAtTransform("sorcerer_voice_death", transform);
    }
    public void Bardgrablute() {
        MasterAudio.PlaySound3DAtTransform("GrabLute", transform);
    }
    public void PlaceLute() {
        MasterAudio.PlaySound3DAtTransform("PlaceLute", transform);
    }
    public void PlayLute() {
        // The haptic pattern follows the MagicShine group, not MandoChord.
        TryPlayHaptic("MagicShine");
        MasterAudio.PlaySound3DAtTransform("MandoChord", transform);
        MasterAudio.PlaySound3DAtTransform("MagicShine", transform);
    }
    public void Snakey_attack() {
        // Each Snake cue writes the same log line before playing its sound.
        Debug.Log("snake");
        MasterAudio.PlaySound3DAtTransform("Snakey_attack", transform);
    }
    public void Snakey_spray() {
        Debug.Log("snake");
        MasterAudio.PlaySound3DAtTransform("Snakey_spray", transform);
    }
    public void Snake_Hiss() {
        Debug.Log("snake");
        MasterAudio.PlaySound3DAtTransform("Snake_Hiss", transform);
    }
    public void Snakey_pain() {
        Debug.Log("snake");
        MasterAudio.PlaySound3DAtTransform("Snakey_pain", transform);
    }
    public void Snakey_Slither() {
        Debug.Log("snake");
        MasterAudio.PlaySound3DAtTransform("Snakey_Slither", transform);
    }
    public void barbarianRoar() {
        MasterAudio.PlaySound3DAtTransform("Voice_Brute_Roar", transform);
    }
    public void Barbarianattackheavy() {
        // Pairs the brute voice with the guardian_heavy_attack group that the guardian heavy
        // attack also uses.
        MasterAudio.PlaySound3DAtTransform("Voice_Brute_Attack", transform);
        MasterAudio.PlaySound3DAtTransform("guardian_heavy_attack", transform);
    }
    /// <summary>
    /// Plays the same group as barbarianRoar.
    /// </summary>
    public void Voice_Brute_Roar() {
        MasterAudio.PlaySound3DAtTransform("Voice_Brute_Roar", transform);
    }
}
