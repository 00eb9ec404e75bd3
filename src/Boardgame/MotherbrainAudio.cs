/*
 * Routes game events to audio through the DarkTonic MasterAudio library, a Unity audio mixer and
 * an optional haptic module, and keeps all of its state in static fields. Init must run first: it
 * copies trigger sets and mixer groups out of the sound config, sets up a default transform for
 * sounds that have no position of their own, and reads each mixer's starting dB level once per
 * process. SetCurrentAdventureConfig, UpdateCurrentState or SetCurrentStateToLobby then choose the
 * active adventure and state configs, and the music, ambience, state-entry and boss-music methods
 * read those configs. Most event methods return early while DisableSounds is set. Otherwise they
 * play a named sound group or a configured trigger at a transform, and inject the haptic module
 * taken from the context passed to InjectGameContext. The volume methods convert between a 0-1
 * slider value and mixer decibels.
 */
using System;
using System.Collections.Generic;
using Boardgame.BoardEntities;
using DataKeys;
using UnityEngine;
using Utils;

namespace Boardgame
{
    /// <summary>
    /// Nothing here is per-instance, so Init, Dispose and the current adventure and state configs
    /// are shared by every caller in the process.
    /// </summary>
    public static class MotherbrainAudio
    {
        private const string LOG_CAT = "MotherbrainAudio";

        // Config
        private static Sound.NonVrSoundTriggers nonVrSoundTriggers;
        /// <summary>
        /// These trigger sets are copied from the sound config in Init. They stay unset until Init
        /// runs, and the methods that use them expect Init to have run.
        /// </summary>
        private static Sound.CustomSoundTriggers customSoundTriggers;
        private static Sound.PVPSoundTriggers pvpSoundTriggers;
        private static Sound.ARSoundTriggers arSoundTriggers;
        private static Sound.GameStateAudioConfiguration gameStateAudioConfig;
        // State
        private static string currentStatePlaylist;
        /// <summary>
        /// Mixer groups taken from the config. Their audioMixer exposes the musicVol, loadingVol,
        /// soundVol and numbered voiceVol parameters that this class reads and writes.
        /// </summary>
        private static UnityEngine.Audio.AudioMixerGroup musicMixer;
        private static UnityEngine.Audio.AudioMixerGroup soundMixer;
        /// <summary>
        /// There is one voice mixer group per voice slot. Slot i is driven through the parameter
        /// voiceVol followed by i+1, so slot 0 uses voiceVol1.
        /// </summary>
        private static UnityEngine.Audio.AudioMixerGroup[] voiceMixers;
        /// <summary>
        /// Per-slot mute flags, sized to voiceMixers in Init. A muted slot is held at
        /// MIN_MIXER_DB_VALUE whatever the voice slider says.
        /// </summary>
        private static bool[] voiceMuteStates;
        /// <summary>
        /// Mixer levels read on the first Init. Each one is the ceiling for its slider and the
        /// amount that VolumeToDecibel subtracts.
        /// </summary>
        private static float defauleMusicDBValue;
        private static float defaultSoundDBValue;
        private static float defaultVoiceDBValue;
        /// <summary>
        /// The last voice level computed from the slider. It is written back to a slot when that
        /// slot is unmuted and to every unmuted slot on a slider change.
        /// </summary>
        private static float voiceDBValue;
        /// <summary>
        /// Global gate checked by most event methods. When it is true they return before calling
        /// MasterAudio, though some visual steps placed above the check still run.
        /// </summary>
        public static bool DisableSounds = false;
        /// <summary>
        /// -80 dB is both the floor of every volume conversion and the level written for a muted
        /// voice slot.
        /// </summary>
        public const float MIN_MIXER_DB_VALUE = -80;
        /// <summary>
        /// Added to every converted level on non-VR platforms and removed again in DecibelToVolume,
        /// so the slider value survives the round trip through the mixer.
        /// </summary>
        private const float NONVR_VOLUME_OFFSET = -5;
        public const string MIXER_PROPERTY_MUSICVOL = "musicVol";
        public const string MIXER_PROPERTY_LOADINGVOL = "loadingVol";
        private const string MIXER_PROPERTY_SOUNDVOL = "soundVol";
        private const string MIXER_PROPERTY_VOICEVOL = "voiceVol";
        /// <summary>
        /// Sounds with no position of their own play here: state entry, turn cues and PVP
        /// announcements. On non-VR it is the camera audio transform; on VR it is a new GameObject
        /// at the world origin.
        /// </summary>
        private static Transform defaultAudioTransform;
        /// <summary>
        /// Ambience emitters. Ambience i in a list plays at ambTransforms[i], so the emitter count
        /// caps how many ambiences can sound at once.
        /// </summary>
        private static Transform[] ambTransforms;
        private static int ambTransformCount;
        private static UnityEngine.AudioReverbZone reverbZone;
        /// <summary>
        /// Set by InjectGameContext. Every InjectHapticModule call reads gameContext.hapticModule,
        /// so those methods need the context injected first.
        /// </summary>
        private static GameContext gameContext;
        private static Haptic.IHapticModule hapticModule;

        /// <summary>
        /// isInitialized guards against a second Init, and Dispose clears it. isDefaultValuesLoaded
        /// is never cleared, so the mixer defaults are read only on the first Init of the process.
        /// </summary>
        private static bool isInitialized = false;
        private static bool isDefaultValuesLoaded = false;
        private static Sound.GlobalSoundTriggers globalSoundTriggers = null;
        private static Sound.CardSoundTriggers cardSoundTriggers = null;
        private static Sound.CardShopSoundTriggers cardShopSoundTriggers = null;
        private static Sound.LevelMerchantSoundTriggers levelMerchantSoundTriggers = null;
        private static Sound.SellswordSoundTriggers sellswordSoundTriggers = null;
        private static Sound.BeggarSoundTriggers beggarSoundTriggers = null;
        private static Sound.VillagerSoundTriggers villagerSoundTriggers = null;
        private static Sound.LoreDispenserSoundTriggers loreDispenserSoundTriggers = null;
        /// <summary>
        /// Holds the desert boss trigger set under the name ambientSoundTriggers; the WizardBoss
        /// and IndividualAttacks methods read from it.
        /// </summary>
        private static Sound.DesertBossSoundTriggers ambientSoundTriggers = null;
        /// <summary>
        /// Used when no adventure or level config matches. currentAdventureConfig and
        /// currentStateConfig start on these objects, so reads made before any Set call reach them
        /// instead of null.
        /// </summary>
        private static readonly Sound.AdventureAudioConfiguration fallbackAdventureConfig = new Sound.AdventureAudioConfiguration { gameType = LevelSequence.GameType.Invalid };
        private static readonly Sound.StateAudioConfig fallbackStateConfig = new Sound.StateAudioConfig { label = "Fallback state" };
        private static Sound.AdventureAudioConfiguration currentAdventureConfig = fallbackAdventureConfig;
        private static Sound.StateAudioConfig currentStateConfig = fallbackStateConfig;

        /// <summary>
        /// Upper bounds exposed to slider code: the dB levels the mixers had on the first Init.
        /// </summary>
        public static float MaxMusicDBValue => defauleMusicDBValue;
        public static float MaxSoundDBValue => defaultSoundDBValue;
        public static float MaxVoiceDBValue => defaultVoiceDBValue;

        /// <summary>
        /// Stores config references and ambience emitters, and must run before any other method.
        /// ambienceTransforms must be non-null because its Length is read. config.voiceMixerGroups
        /// must hold at least one group because the default voice level is read from its first
        /// entry.
        /// </summary>
        public static void Init(MotherbrainSoundConfig config, UnityEngine.Transform[] ambienceTransforms, UnityEngine.AudioReverbZone audioReverbZone)
        {
            // A repeated call logs an error and changes nothing; Dispose must run before another
            // Init takes effect.
            if (isInitialized)
            {
                Prototyping.RG.LogError("MotherbrainAudio: Already initialized");
                return;
            }
            isInitialized = true;

            ambTransforms = ambienceTransforms;
            ambTransformCount = ambTransforms.Length;
            reverbZone = audioReverbZone;

            globalSoundTriggers = config.globalSoundTriggers;
            cardSoundTriggers = config.cardSoundTriggers;
            cardShopSoundTriggers = config.cardShopSoundTriggers;
            levelMerchantSoundTriggers = config.npcSoundTriggers.levelMerchantSoundTriggers;
            sellswordSoundTriggers = config.npcSoundTriggers.sellswordSoundTriggers;
            beggarSoundTriggers = config.npcSoundTriggers.beggarSoundTriggers;
            villagerSoundTriggers = config.npcSoundTriggers.villagerSoundTriggers;
            loreDispenserSoundTriggers = config.npcSoundTriggers.loreDispenserSoundTriggers;
            ambientSoundTriggers = config.desertBossSoundTriggers;
            nonVrSoundTriggers = config.nonVrSoundTriggers;
            gameStateAudioConfig = config.gameStateAudioConfig;
            musicMixer = config.musicMixerGroup;
            soundMixer = config.soundMixerGroup;
            voiceMixers = config.voiceMixerGroups;
            customSoundTriggers = config.customSoundTriggers;
            pvpSoundTriggers = config.pvpSoundTriggers;
            arSoundTriggers = config.arSoundTriggers;
            // One mute flag per voice slot, all starting false.
            voiceMuteStates = new bool[voiceMixers.Length];

            // Non-VR reuses the camera's audio transform. VR creates a new GameObject on each
            // Init, placed at the origin with no rotation.
            if (MotherbrainGlobalVars.IsRunningOnNonVRPlatform)
                defaultAudioTransform = Boardgame.NonVR.NonVRCameraAudio.Transform;
            else {
                defaultAudioTransform = new GameObject { name = "MOTHERBRAIN_DEFAULT_AUDIO_TRANSFORM" }.transform;
                defaultAudioTransform.position = UnityEngine.Vector3.zero;
                defaultAudioTransform.rotation = UnityEngine.Quaternion.identity;
            }

            // GetFloat reads the mixer's current exposed value. Because this runs only once, a
            // later Init after the sliders have lowered the mixers still uses the first-read
            // levels as the defaults.
            if (!isDefaultValuesLoaded) {
                musicMixer.audioMixer.GetFloat(MIXER_PROPERTY_MUSICVOL, out defauleMusicDBValue);
                soundMixer.audioMixer.GetFloat(MIXER_PROPERTY_SOUNDVOL, out defaultSoundDBValue);
                // MIXER_PROPERTY_VOICEVOL + 1 concatenates to voiceVol1, the parameter of voice
                // slot 0, so the voice default comes from the first slot only.
                voiceMixers[0].audioMixer.GetFloat(MIXER_PROPERTY_VOICEVOL + 1, out defaultVoiceDBValue);
                isDefaultValuesLoaded = true;
            }

            // The starting voice level is the slider at full volume. With defaultVoiceDBValue = -3
            // on VR this is 20*log10(1) - 3 = -3 dB. On non-VR the -5 offset makes it -8 dB, which
            // is still inside the clamp range [-80, -3].
            voiceDBValue = VolumeToDecibel(1, defaultVoiceDBValue);
        }

        /// <summary>
        /// Caches the haptic module for OnCardHover. The other haptic calls read
        /// gameContext.hapticModule each time they run.
        /// </summary>
        public static void InjectGameContext(GameContext gameContext)
        {
            MotherbrainAudio.gameContext = gameContext;
            hapticModule = gameContext.hapticModule;
        }

        /// <summary>
        /// Only clears the initialized flag. Configs, mixers and the current state stay in the
        /// static fields until the next Init overwrites them.
        /// </summary>
        public static void Dispose()
        {
            isInitialized = false;
        }

        /// <summary>
        /// Selects the adventure config for the game type and applies its reverb preset. On a miss
        /// it logs an error, switches to the fallback config and leaves the reverb preset
        /// unchanged.
        /// </summary>
        public static void SetCurrentAdventureConfig(LevelSequence.GameType gameType)
        {
            if (DisableSounds)
                return;

            // TryGetAdventureConfig writes straight into currentAdventureConfig through its out
            // parameter. On failure, the assignment below is what puts the fallback back in place.
            if (!gameStateAudioConfig.TryGetAdventureConfig(gameType, out currentAdventureConfig))
            {
                Prototyping.RG.LogError($"{LOG_CAT}: Adventure audio configuration not found for game type '{gameType}'.");
                currentAdventureConfig = fallbackAdventureConfig;
                return;
            }

            reverbZone.reverbPreset = currentAdventureConfig.reverbZonePreset;

            Prototyping.RG.Log(LOG_CAT, $"Adventure set to {currentAdventureConfig.gameType}");
        }

        /// <summary>
        /// Selects the level's state config inside the current adventure config, so
        /// SetCurrentAdventureConfig should run first. It plays nothing itself;
        /// PlayOnStateEnterMusicAndAmbience and PlayOnStateEnterSound read the result.
        /// </summary>
        public static void UpdateCurrentState(int levelIndex)
        {
            if (DisableSounds)
                return;

            // Same out-parameter pattern as the adventure lookup: on a miss, currentStateConfig is
            // replaced by the fallback.
            if (!currentAdventureConfig.TryGetLevelConfig(levelIndex, out currentStateConfig))
            {
                Prototyping.RG.LogError($"{LOG_CAT}: Level audio configuration not found for level index {levelIndex} in current adventure config. Will use fallback level config instead.");
                currentStateConfig = fallbackStateConfig;
                return;
            }

            Prototyping.RG.Log(LOG_CAT, $"Level Index set to '{levelIndex}'");
        }

        /// <summary>
        /// Switches to the lobby state with no adventure, restores the default reverb and stops
        /// everything on the VoDm bus. Music is not restarted here.
        /// </summary>
        public static void SetCurrentStateToLobby()
        {
            if (DisableSounds)
                return;

            currentStateConfig = gameStateAudioConfig.lobby;
            currentAdventureConfig = fallbackAdventureConfig;
            reverbZone.reverbPreset = gameStateAudioConfig.defaultReverbZonePreset;
            DarkTonic.MasterAudio.MasterAudio.StopBus("VoDm");
        }

        /// <summary>
        /// Picks a playlist using a generator built from randomSeed. Sources are tried in order:
        /// the state's own playlists, then the shared shop playlists if the state is a shop, then
        /// the adventure's playlists. Null means none was found, which StartOrStopMusic treats as
        /// stop. Example: a shop state with no playlists of its own and three shop playlists draws
        /// one of those three.
        /// </summary>
        private static string GetRandomPlaylistForCurrentState(int randomSeed)
        {
            if (currentStateConfig.playlists.Count > 0)
                return Rnd.Factory(randomSeed).RandomElement(currentStateConfig.playlists);

            if (currentStateConfig.IsShop && gameStateAudioConfig.GetShopPlaylists().Count > 0)
                return Rnd.Factory(randomSeed).RandomElement(gameStateAudioConfig.GetShopPlaylists());

            if (currentAdventureConfig.playlists.Count > 0)
                return Rnd.Factory(randomSeed).RandomElement(currentAdventureConfig.playlists);

            return null;
        }

        /// <summary>
        /// Uses the same precedence as the playlist choice but returns the whole list. It returns
        /// the config's own list object, or a new empty list when nothing is configured, in which
        /// case PlayAmbience plays nothing.
        /// </summary>
        private static System.Collections.Generic.List<string> GetAmbiencesForCurrentState()
        {
            if (currentStateConfig.ambiences.Count > 0)
                return currentStateConfig.ambiences;

            if (currentStateConfig.IsShop && gameStateAudioConfig.GetShopAmbiences().Count > 0)
                return gameStateAudioConfig.GetShopAmbiences();

            if (currentAdventureConfig.ambiences.Count > 0)
                return currentAdventureConfig.ambiences;

            return new System.Collections.Generic.List<string>();
        }

        /// <summary>
        /// Starts the dice moment: chimes, the dice drum sound, and the music playlist faded to
        /// silence over 1 second. OnDiceAbilityCompleted restores the playlist; DiceDisappear only
        /// fades the drums.
        /// </summary>
        public static void DiceAppear(UnityEngine.Transform transform)
        {
            if (DisableSounds)
                return;

            DarkTonic.MasterAudio.MasterAudio.PlaySound3DAtTransform("ScoreBoardChimes", transform);
            DarkTonic.MasterAudio.MasterAudio.PlaySound3DAtTransformAndForget("DiceTurnDrums", transform);
            DarkTonic.MasterAudio.MasterAudio.FadePlaylistToVolume(0f, 1f);
        }

        /// <summary>
        /// A null transform is skipped before MasterAudio is called.
        /// </summary>
        public static void DiceBounce(UnityEngine.Transform transform)
        {
            if (DisableSounds)
                return;
            
            if (transform == null)
                return;
            
            DarkTonic.MasterAudio.MasterAudio.PlaySound3DAtTransform("Dice_roll", transform);
        }

        public static void CoinFlip(UnityEngine.Transform transform)
        {
            if (DisableSounds)
                return;

            if (transform == null)
                return;

            DarkTonic.MasterAudio.MasterAudio.PlaySound3DAtTransform("Coinflip", transform);
        }

        public static void DiceStopped(UnityEngine.Transform transform)
        {
            if (DisableSounds)
                return;

            DarkTonic.MasterAudio.MasterAudio.PlaySound3DAtTransform("WhooshDiceResults", transform);
        }

        /// <summary>
        /// Counterpart of DiceAppear: fades the drums out over 1 second and brings the playlist
        /// back to full over 3 seconds.
        /// </summary>
        public static void OnDiceAbilityCompleted(UnityEngine.Transform transform)
        {
            if (DisableSounds)
                return;

            DarkTonic.MasterAudio.MasterAudio.FadeOutAllOfSound("DiceTurnDrums", 1f);
            DarkTonic.MasterAudio.MasterAudio.FadePlaylistToVolume(1f, 3f);
            DarkTonic.MasterAudio.MasterAudio.PlaySound3DAtTransform("ScoreBoardChimes", transform);
        }

        /// <summary>
        /// Each outcome layers a scoreboard hit (01, 02 and 03 for fail, hit and critical) with a
        /// dice sound at the same transform.
        /// </summary>
        public static void DiceOutcomeFail(UnityEngine.Transform transform)
        {
            if (DisableSounds)
                return;

            DarkTonic.MasterAudio.MasterAudio.PlaySound3DAtTransform("ScoreBoard_hit_01", transform);
            DarkTonic.MasterAudio.MasterAudio.PlaySound3DAtTransform("Dice_Miss", transform);
        }

        public static void DiceOutcomeHit(UnityEngine.Transform transform) {
            if (DisableSounds)
                return;

            DarkTonic.MasterAudio.MasterAudio.PlaySound3DAtTransform("ScoreBoard_hit_02", transform);
            DarkTonic.MasterAudio.MasterAudio.PlaySound3DAtTransform("Dice_Hit", transform);
        }

        public static void DiceOutcomeCriticalHit(UnityEngine.Transform transform) {
            if (DisableSounds)
                return;

            DarkTonic.MasterAudio.MasterAudio.PlaySound3DAtTransform("ScoreBoard_hit_03", transform);
            DarkTonic.MasterAudio.MasterAudio.PlaySound3DAtTransform("Dice_Crit_Nose", transform);
            DarkTonic.MasterAudio.MasterAudio.PlaySound3DAtTransform("Dice_Crit_Tail", transform);
        }

        /// <summary>
        /// Fail sequence at the default transform: voice line, stinger, a chime delayed by 2
        /// seconds, the playlist restored to full over 3 seconds, and the enemy-move music faded
        /// out.
        /// </summary>
        public static void GameFailed()
        {
            if (DisableSounds)
                return;

            DarkTonic.MasterAudio.MasterAudio.PlaySound3DAtTransformAndForget("vo_failstatevo", defaultAudioTransform);
            DarkTonic.MasterAudio.MasterAudio.PlaySound3DAtTransform("Stinger", defaultAudioTransform);
            DarkTonic.MasterAudio.MasterAudio.PlaySound3DAtTransform("ChimesBell0", defaultAudioTransform, pitch: null, delaySeconds: 2f);
            DarkTonic.MasterAudio.MasterAudio.FadePlaylistToVolume(1f, 3f);
            FadeOutEnemyMoveMusic();
        }

        /// <summary>
        /// Called by GameFailed, GameWin, PlayOnStateEnterMusicAndAmbience and the last-piece
        /// branch of OnStartTurn to fade every EnemyMoveMusic instance out over 1 second.
        /// </summary>
        private static void FadeOutEnemyMoveMusic()
        {
            DarkTonic.MasterAudio.MasterAudio.FadeOutAllOfSound("EnemyMoveMusic", 1f);
        }

        /// <summary>
        /// Win sequence: voice line, playlist volume restored, enemy-move music faded, then the
        /// endscreen playlist replaces whatever music was playing.
        /// </summary>
        public static void GameWin()
        {
            if (DisableSounds)
                return;

            DarkTonic.MasterAudio.MasterAudio.PlaySound3DAtTransformAndForget("vo_winstatevo", defaultAudioTransform);
            DarkTonic.MasterAudio.MasterAudio.FadePlaylistToVolume(1f, 3f);
            FadeOutEnemyMoveMusic();
            DarkTonic.MasterAudio.MasterAudio.StartPlaylist("endscreen");
        }

        /// <summary>
        /// Entry point when a state begins, and the order matters. Old ambience is stopped before
        /// the new list starts on the same emitters. The chosen playlist is stored in
        /// currentStatePlaylist so StopBossMusic can return to it. The playlist is faded back to
        /// full because the dice and enemy-turn paths may have left it at 0.
        /// </summary>
        public static void PlayOnStateEnterMusicAndAmbience(int randomSeed)
        {
            if (DisableSounds)
                return;

            StopAmbience();

            currentStatePlaylist = GetRandomPlaylistForCurrentState(randomSeed);
            PlayAmbience(GetAmbiencesForCurrentState());
            DarkTonic.MasterAudio.MasterAudio.FadePlaylistToVolume(1f, 3f);
            FadeOutEnemyMoveMusic();
            StartOrStopMusic(currentStatePlaylist);
        }

        /// <summary>
        /// A null or empty name stops the playlist; any other name starts that playlist.
        /// </summary>
        private static void StartOrStopMusic(string playlist)
        {
            if (string.IsNullOrEmpty(playlist)) {
                Prototyping.RG.Log(LOG_CAT, "Stopping playlist");
                DarkTonic.MasterAudio.MasterAudio.StopPlaylist();
            }
            else {
                Prototyping.RG.Log(LOG_CAT, $"Starting playlist '{playlist}'");
                DarkTonic.MasterAudio.MasterAudio.StartPlaylist(playlist);
            }
        }

        /// <summary>
        /// Plays ambience i at emitter i and drops entries beyond the emitter count. For example,
        /// three ambiences with two emitters play only the first two. With no emitters nothing
        /// plays.
        /// </summary>
        private static void PlayAmbience(System.Collections.Generic.List<string> ambiences)
        {
            if (ambTransformCount == 0)
                return;

            for (int i = 0; i < ambiences.Count; i++) {
                if (i >= ambTransformCount)
                    return;

                Prototyping.RG.Log(LOG_CAT, $"Playing ambience '{ambiences[i]}'");
                DarkTonic.MasterAudio.MasterAudio.PlaySound3DAtTransform(ambiences[i], ambTransforms[i]);
            }
        }

        /// <summary>
        /// Stops all sounds on each ambience emitter, so the next PlayAmbience starts on silent
        /// emitters.
        /// </summary>
        private static void StopAmbience()
        {
            for (int i = 0; i < ambTransformCount; i++)
                DarkTonic.MasterAudio.MasterAudio.StopAllSoundsOfTransform(ambTransforms[i]);

            Prototyping.RG.Log(LOG_CAT, "Ambience stopped");
        }

        /// <summary>
        /// Plays the state-entry sound at the default transform, which is the transform
        /// IsPlayingOnEnterTrigger checks.
        /// </summary>
        public static void PlayOnStateEnterSound(int randomSeed)
        {
            PlayOnStateEnterSound(defaultAudioTransform, randomSeed);
        }
        
        public static void PlayOnStateEnterSound(UnityEngine.Transform transform, int randomSeed)
        {
            if (DisableSounds)
                return;

            // A shop state without its own entry trigger uses the shared shop trigger. Every other
            // state plays its own onEnterTrigger, even when HasTrigger is false.
            if (currentStateConfig.IsShop && !currentStateConfig.onEnterTrigger.HasTrigger)
                gameStateAudioConfig.GetShopOnEnterTrigger().Play(transform, randomSeed);
            else
                currentStateConfig.onEnterTrigger.Play(transform, randomSeed);
        }

        public static void IntroAmbience(UnityEngine.Transform transform)
        {
            if (DisableSounds)
                return;

            DarkTonic.MasterAudio.MasterAudio.StartPlaylist("intro");
        }

        public static void OnCardHandShow(UnityEngine.Transform transform) {
            PlaySoundGroupAtTransform(transform, cardSoundTriggers.onCardHandShow);
        }

        public static void OnCardHandHide(UnityEngine.Transform transform) {
            PlaySoundGroupAtTransform(transform, cardSoundTriggers.onCardHandHide);
        }
        
        /// <summary>
        /// On PlayStation 5 a hover also triggers haptics. The non-VR build uses the Unspecified
        /// hand with CardDragBoth; the VR build uses the caller's hand with CardDrag. The ?. skips
        /// haptics while no game context has been injected.
        /// </summary>
        public static void OnCardHover(UnityEngine.Transform transform, Haptic.HapticHand hapticHand = Haptic.HapticHand.Unspecified)
        {
           if (MotherbrainGlobalVars.IsRunningOnPlayStation5)
            {
                Haptic.HapticHand hand = (MotherbrainGlobalVars.SelectedPlatform == MotherbrainPlatform.NonVrPlayStation5) ? Haptic.HapticHand.Unspecified : hapticHand;
                Haptic.HapticId hapticId = (MotherbrainGlobalVars.SelectedPlatform == MotherbrainPlatform.NonVrPlayStation5) ? Haptic.HapticId.CardDragBoth : Haptic.HapticId.CardDrag;
                hapticModule?.Play(hand, hapticId);
            }
            PlaySoundGroupAtTransform(transform, cardSoundTriggers.onCardHover);
        }

        public static void OnCardGrabbed(UnityEngine.Transform transform) {
            PlaySoundGroupAtTransform(transform, cardSoundTriggers.onCardGrabbed);
        }

        public static void OnSellCard(UnityEngine.Transform transform) {
            PlaySoundGroupAtTransform(transform, cardSoundTriggers.onCardSell);
        }

        public static void OnTrashCard(UnityEngine.Transform transform) {
            PlaySoundGroupAtTransform(transform, cardSoundTriggers.onCardTrashed);
        }

        public static void OnCardMeterXpFillStart(UnityEngine.Transform transform) {
            PlaySoundGroupAtTransform(transform, cardSoundTriggers.onCardMeterXpFillStart);
        }

        /// <summary>
        /// Plays the stop sound, then fades out every instance of the fill-start group over 0.1
        /// seconds.
        /// </summary>
        public static void OnCardMeterXpFillStop(UnityEngine.Transform transform) {
            PlaySoundGroupAtTransform(transform, cardSoundTriggers.onCardMeterXpFillStop);
            StopSoundGroup(cardSoundTriggers.onCardMeterXpFillStart, fadeOutTime: 0.1f);
        }

        public static void OnCardPutBackInHand(UnityEngine.Transform transform) {
            PlaySoundGroupAtTransform(transform, cardSoundTriggers.onCardPutBackInHand);
        }

        public static void OnCardDropInvalid(UnityEngine.Transform transform) {
            PlaySoundGroupAtTransform(transform, cardSoundTriggers.onCardDropInvalid);
        }

        /// <summary>
        /// Stops the state's entry sound and any earlier purchase sound at this transform before
        /// playing. Rapid purchases therefore restart the purchase sound instead of stacking it.
        /// </summary>
        public static void OnCardBought(UnityEngine.Transform transform, int randomSeed) {
            currentStateConfig.onEnterTrigger.Stop(transform);
            cardShopSoundTriggers.onCardBought.Stop(transform);
            cardShopSoundTriggers.onCardBought.Play(transform, randomSeed);
        }

        /// <summary>
        /// Reveal greetings are skipped while the state-entry sound is still playing at the default
        /// transform; every Revealed method below follows the same rule.
        /// </summary>
        public static void OnLevelMerchantRevealed(UnityEngine.Transform transform) {
            if (IsPlayingOnEnterTrigger())
                return;
            levelMerchantSoundTriggers.OnMerchantRevealed.Play(transform);
        }

        public static void OnLevelMerchantStartTrade(UnityEngine.Transform transform) {
            levelMerchantSoundTriggers.OnStartTrade.Play(transform);
        }

        public static void OnLevelMerchantCompleteTrade(UnityEngine.Transform transform) {
            levelMerchantSoundTriggers.OnCompleteTrade.Play(transform);
        }

        public static void OnLevelMerchantCancelTrade(UnityEngine.Transform transform) {
            levelMerchantSoundTriggers.OnCancelTrade.Play(transform);
        }

        /// <summary>
        /// Only the Arbalestier has sellsword lines. Any other id logs an error and plays nothing,
        /// and the interaction methods below follow the same rule.
        /// </summary>
        public static void OnSellswordRevealed(UnityEngine.Transform transform, BoardPieceId type) {
            if (IsPlayingOnEnterTrigger())
                return;

            if (type == BoardPieceId.SellswordArbalestier) {
                sellswordSoundTriggers.ArbalestierOnRevealed.Play(transform);
            } else {
                Debug.LogError($"Tried to play sellsword greeting VO for invalid boardpiece type {type}");
            }
        }

        public static void OnSellswordStartInteraction(UnityEngine.Transform transform, BoardPieceId type, int variant) {
            if (type == BoardPieceId.SellswordArbalestier) {
                // variant indexes the line collection directly, with no range check.
                sellswordSoundTriggers.ArbalestierOnStartInteration[variant].Play(transform);
            } else {
                Debug.LogError($"Tried to play sellsword start interaction VO for invalid boardpiece type {type}");
            }
        }

        public static void OnSellswordFinalizeInteraction(UnityEngine.Transform transform, BoardPieceId type) {
            if (type == BoardPieceId.SellswordArbalestier) {
                sellswordSoundTriggers.ArbalestierOnFinalizeInteraction.Play(transform);
            } else {
                Debug.LogError($"Tried to play sellsword finalize interaction VO for invalid boardpiece type {type}");
            }
        }

        public static void OnSellswordCancelInteraction(UnityEngine.Transform transform, BoardPieceId type) {
            if (type == BoardPieceId.SellswordArbalestier) {
                sellswordSoundTriggers.ArbalestierOnCancelInteraction.Play(transform);
            } else {
                Debug.LogError($"Tried to play sellsword finalize interaction VO for invalid boardpiece type {type}");
            }
        }

        public static void OnBeggarRevealed(UnityEngine.Transform transform) {
            if (IsPlayingOnEnterTrigger())
                return;
            beggarSoundTriggers.onRevealed.Play(transform);
        }

        /// <summary>
        /// variant selects the beggar's line set and indexes the collection directly; the
        /// invalid-trade methods below use it the same way.
        /// </summary>
        public static void OnBeggarStartInteraction(UnityEngine.Transform transform, int variant) {
            beggarSoundTriggers.onStartInteration[variant].Play(transform);
        }

        public static void OnBeggarFinalizeInteraction(UnityEngine.Transform transform) {
            beggarSoundTriggers.onFinalizeInteraction.Play(transform);
        }

        public static void OnBeggarCancelInteraction(UnityEngine.Transform transform) {
            beggarSoundTriggers.onCancelInteraction.Play(transform);
        }

        public static void OnBeggarInvalidTradeInteraction(UnityEngine.Transform transform, int variant) {
            beggarSoundTriggers.onInvalidInteraction[variant].Play(transform);
        }

        public static void OnBeggarInvalidTradeInteractionNoNormalTrades(UnityEngine.Transform transform, int variant) {
            beggarSoundTriggers.onInvalidInteractionNoMoreNormalTrades[variant].Play(transform);
        }

        public static void OnBeggarInvalidTradeInteractionNoSpecialTrades(UnityEngine.Transform transform, int variant) {
            beggarSoundTriggers.onInvalidInteractionNoMoreSpecialTrades[variant].Play(transform);
        }

        /// <summary>
        /// Plays a beggar trade accepted response when passing a card. Will attempt to detect which voice lines
        ///  to play first, and then return the length of that clip, so the caller can wait for the voice line to finish
        ///  before continuing.
        /// </summary>
        /// <param name="transform">Location to play the sound at</param>
        /// <param name="card">The card that has been given.</param>
        /// <param name="variant">The beggar skin variation. (used by audio triggers).</param>
        /// <param name="duration">The length of the voice line clip that was given (in seconds)</param>
        /// <returns>Returns true if a given could be given, if false the caller should not wait for any clip to finish.</returns>
        public static bool OnBeggarTradeAccepted(UnityEngine.Transform transform, DataKeys.AbilityKey card, int variant, out float duration)
        {
            // Starts empty, so a card outside the seven handled keys leaves no sounds to measure.
            var sounds = new List<DarkTonic.MasterAudio.PlaySoundResult>();
            switch (card) {
                case AbilityKey.Teleportation:
                    sounds = beggarSoundTriggers.onGiveTeleport[variant].PlayAndReturnSoundResults(transform);
                    break;
                case AbilityKey.RepeatingBallista:
                    sounds = beggarSoundTriggers.onGiveRepeatingBallista[variant].PlayAndReturnSoundResults(transform);
                    break;
                case AbilityKey.StrengthPotion:
                    sounds = beggarSoundTriggers.onGivePotionOfStrength[variant].PlayAndReturnSoundResults(transform);
                    break;
                case AbilityKey.OilLamp:
                    sounds = beggarSoundTriggers.onGiveOilLamp[variant].PlayAndReturnSoundResults(transform);
                    break;
                case AbilityKey.WaterBottle:
                    sounds = beggarSoundTriggers.onGiveBottleOfWater[variant].PlayAndReturnSoundResults(transform);
                    break;
                case AbilityKey.Bone:
                    sounds = beggarSoundTriggers.onGiveBone[variant].PlayAndReturnSoundResults(transform);
                    break;
                case AbilityKey.Rejuvenation:
                    sounds = beggarSoundTriggers.onGiveSpecialTrade[variant].PlayAndReturnSoundResults(transform);
                    break;
            }
            duration = float.MinValue; // Put to a very low value because we want to make sure we don't always default to < 0 on a sound aven if we have a sound.
            // duration ends as the longest clip among the played results. Example: clips of 2.5
            // and 4.0 seconds give 4.0 and true; no results leave float.MinValue and return false.
            foreach (var sound in sounds) {
                if (sound.ActingVariation.VarAudio.clip.length > duration)
                    duration = sound.ActingVariation.VarAudio.clip.length;
            }
            return duration > 0;

        }
        
        /// <summary>
        /// Follow-up line played after the acceptance line, keyed by the same seven cards. Each
        /// given card maps to the reward line for that trade, and any other card plays nothing.
        /// </summary>
        public static void OnBeggarTradeAcceptedContinued(UnityEngine.Transform transform, DataKeys.AbilityKey card, int variant) {
            switch (card) {
                case AbilityKey.Teleportation:
                    beggarSoundTriggers.onGetJeweledScarab[variant].Play(transform);
                    break;
                case AbilityKey.RepeatingBallista:
                    beggarSoundTriggers.onGetRevealPath[variant].Play(transform);
                    break;
                case AbilityKey.StrengthPotion:
                    beggarSoundTriggers.onGetAlagsFightingSpirit[variant].Play(transform);
                    break;
                case AbilityKey.OilLamp:
                    beggarSoundTriggers.onGetPotionOfLuck[variant].Play(transform);
                    break;
                case AbilityKey.WaterBottle:
                    beggarSoundTriggers.onGetPotionOfSpeed[variant].Play(transform);
                    break;
                case AbilityKey.Bone:
                    beggarSoundTriggers.onGetDetectEnemies[variant].Play(transform);
                    break;
                case AbilityKey.Rejuvenation:
                    beggarSoundTriggers.onGetSpecialTrade[variant].Play(transform);
                    break;
            }
        }

        /// <summary>
        /// Two villager types have lines and any other id logs an error. The interaction methods
        /// below use the same switch, with variant indexing the start-interaction collection
        /// directly.
        /// </summary>
        public static void OnVillagerRevealed(UnityEngine.Transform transform, BoardPieceId type) {
            if (IsPlayingOnEnterTrigger())
                return;

            switch (type) {
                case BoardPieceId.VillagerFemaleTown:
                    villagerSoundTriggers.femaleTownOnRevealed.Play(transform);
                    break;
                case BoardPieceId.VillagerMaleTown:
                    villagerSoundTriggers.maleTownOnRevealed.Play(transform);
                    break;
                default:
                    Debug.LogError($"Tried to play villager greeting VO for invalid boardpiece type {type}");
                    break;
            }
        }

        public static void OnVillagerStartInteraction(UnityEngine.Transform transform, BoardPieceId type, int variant) {
            switch (type) {
                case BoardPieceId.VillagerFemaleTown:
                    villagerSoundTriggers.femaleTownOnStartInteration[variant].Play(transform);
                    break;
                case BoardPieceId.VillagerMaleTown:
                    villagerSoundTriggers.maleTownOnStartInteration[variant].Play(transform);
                    break;
                default:
                    Debug.LogError($"Tried to play villager start interaction VO for invalid boardpiece type {type}");
                    break;
            }
        }

        public static void OnVillagerFinalizeInteraction(UnityEngine.Transform transform, BoardPieceId type) {
            switch (type) {
                case BoardPieceId.VillagerFemaleTown:
                    villagerSoundTriggers.femaleTownOnFinalizeInteraction.Play(transform);
                    break;
                case BoardPieceId.VillagerMaleTown:
                    villagerSoundTriggers.maleTownOnFinalizeInteraction.Play(transform);
                    break;
                default:
                    Debug.LogError($"Tried to play villager finalize interaction VO for invalid boardpiece type {type}");
                    break;
            }
        }

        public static void OnVillagerCancelInteraction(UnityEngine.Transform transform, BoardPieceId type) {
            switch (type) {
                case BoardPieceId.VillagerFemaleTown:
                    villagerSoundTriggers.femaleTownOnCancelInteraction.Play(transform);
                    break;
                case BoardPieceId.VillagerMaleTown:
                    villagerSoundTriggers.maleTownOnCancelInteraction.Play(transform);
                    break;
                default:
                    Debug.LogError($"Tried to play villager cancel interaction VO for invalid boardpiece type {type}");
                    break;
            }
        }

        public static void OnLoreDispenserRevealed(UnityEngine.Transform transform, BoardPieceId type) {
            if (IsPlayingOnEnterTrigger())
                return;
            // Only the Cleepto sarcophagus has lore lines; the other lore methods log an error for
            // any other id.
            if (type == BoardPieceId.LoreDispenserBlackSarcophagusCleepto) {
                loreDispenserSoundTriggers.blackSarcophagusCleeptoOnRevealed.Play(transform);
            } else {
                Debug.LogError($"Tried to play lore dispenser greeting VO for invalid boardpiece type {type}");
            }
        }

        public static void OnLoreDispenserStartInteraction(UnityEngine.Transform transform, BoardPieceId type, int variant) {
            if (type == BoardPieceId.LoreDispenserBlackSarcophagusCleepto) {
                loreDispenserSoundTriggers.blackSarcophagusCleeptoOnStartInteration[variant].Play(transform);
            } else {
                Debug.LogError($"Tried to play lore dispenser start interaction VO for invalid boardpiece type {type}");
            }
        }

        public static void OnLoreDispenserCancelInteraction(UnityEngine.Transform transform, BoardPieceId type) {
            if (type == BoardPieceId.LoreDispenserBlackSarcophagusCleepto) {
                loreDispenserSoundTriggers.blackSarcophagusCleeptoOnCancelInteraction.Play(transform);
            } else {
                Debug.LogError($"Tried to play lore dispenser cancel interaction VO for invalid boardpiece type {type}");
            }
        }

        /// <summary>
        /// The desert boss methods pass the caller's seed through to the configured trigger.
        /// </summary>
        public static void WizardBossLaugh(UnityEngine.Transform transform, int randomSeed) {
            ambientSoundTriggers.bossWizardLaugh.Play(transform, randomSeed);
        }

        public static void WizardBossRevealBeam(UnityEngine.Transform transform, int randomSeed) {
            // Stopping first means a new reveal restarts the beam sound instead of layering a
            // second copy on the same transform.
            ambientSoundTriggers.revealBeamMove.Stop(transform);
            ambientSoundTriggers.revealBeamMove.Play(transform, randomSeed);
        }

        public static void WizardBossRevealEyeTile(UnityEngine.Transform transform, int randomSeed) {
            ambientSoundTriggers.eyeTileReveal.Play(transform, randomSeed);
        }

        public static void WizardBossEnterOrExit(UnityEngine.Transform transform, int randomSeed) {
            ambientSoundTriggers.bossAppearDisappear.Play(transform, randomSeed);
        }

        /// <summary>
        /// Lift and spin attacks each have a normal and a berserk trigger, each with a matching
        /// Stop method that callers pair with the Play.
        /// </summary>
        public static void IndividualAttacksLiftNormal(UnityEngine.Transform transform, int randomSeed) {
            ambientSoundTriggers.individualAttacksLiftNormal.Play(transform, randomSeed);
        }

        public static void IndividualAttacksLiftNormalStop(UnityEngine.Transform transform) {
            ambientSoundTriggers.individualAttacksLiftNormal.Stop(transform);
        }

        public static void IndividualAttacksLiftBerserk(UnityEngine.Transform transform, int randomSeed) {
            ambientSoundTriggers.individualAttacksLiftBerserk.Play(transform, randomSeed);
        }

        public static void IndividualAttacksLiftBerserkStop(UnityEngine.Transform transform) {
            ambientSoundTriggers.individualAttacksLiftBerserk.Stop(transform);
        }

        public static void IndividualAttacksSpinNormal(UnityEngine.Transform transform, int randomSeed) {
            ambientSoundTriggers.individualAttacksSpinNormal.Play(transform, randomSeed);
        }

        public static void IndividualAttacksSpinNormalStop(UnityEngine.Transform transform) {
            ambientSoundTriggers.individualAttacksSpinNormal.Stop(transform);
        }

        public static void IndividualAttacksSpinBerserk(UnityEngine.Transform transform, int randomSeed) {
            ambientSoundTriggers.individualAttacksSpinBerserk.Play(transform, randomSeed);
        }

        public static void IndividualAttacksSpinBerserkStop(UnityEngine.Transform transform) {
            ambientSoundTriggers.individualAttacksSpinBerserk.Stop(transform);
        }

        /// <summary>
        /// A spec is either a single sound group name or a form that
        /// SoundTriggerCollection.ParseTriggers splits into several names, each played at the same
        /// transform. A null or empty spec plays nothing, as does DisableSounds.
        /// </summary>
        private static void PlaySoundGroupAtTransform(UnityEngine.Transform transform, string soundGroupSpec) {
            if (DisableSounds || string.IsNullOrEmpty(soundGroupSpec)) {
                return;
            }
            if (SoundTriggerCollection.IsSimpleTrigger(soundGroupSpec)) {
                DarkTonic.MasterAudio.MasterAudio.PlaySound3DAtTransform(soundGroupSpec, transform);
                
            } else {
                foreach(string trigger in SoundTriggerCollection.ParseTriggers(soundGroupSpec)){
                    DarkTonic.MasterAudio.MasterAudio.PlaySound3DAtTransform(trigger, transform);
                }
            }
        }

        /// <summary>
        /// Mirror of PlaySoundGroupAtTransform: fades every instance of each named group over
        /// fadeOutTime seconds.
        /// </summary>
        private static void StopSoundGroup(string soundGroupSpec, float fadeOutTime) {
            if (DisableSounds || string.IsNullOrEmpty(soundGroupSpec)) {
                return;
            }
            if (SoundTriggerCollection.IsSimpleTrigger(soundGroupSpec)) {
                DarkTonic.MasterAudio.MasterAudio.FadeOutAllOfSound(soundGroupSpec, fadeOutTime);
                
            } else {
                foreach(string trigger in SoundTriggerCollection.ParseTriggers(soundGroupSpec)){
                    DarkTonic.MasterAudio.MasterAudio.FadeOutAllOfSound(trigger, fadeOutTime);
                }
            }
        }

        /// <summary>
        /// Death start. Energy particles, the death animation trigger and, for a frozen piece, an
        /// ice shatter effect run before the DisableSounds check, so these visuals still happen
        /// with sounds off. The death sound plays at the piece's transform, or with a null
        /// transform when the piece has no GameObject.
        /// </summary>
        public static void OnPieceDiedStart(Piece killed, int randomSeed) {
            UnityEngine.GameObject pieceGO = killed.GameObject;
            PieceConfigData killedConfig = killed.GetPieceConfig();
            var gameMode = GameHub.GetGameMode;
            // Energy particles appear for enemy kills. In PVP that is any non-player creature.
            // Otherwise it is any team Two piece. This step is skipped when the piece has no
            // game object.
            if ((gameMode == GameHub.GameMode.PVP && (killed.IsCreature() && !killed.IsPlayer())) || (gameMode != GameHub.GameMode.PVP && killed.Team == Team.Two)) {
                //The killed piece was an enemy so we should give back energy to the piece.
                if (pieceGO != null)
                    Notification.SpawnGainEnergyParticleAt(pieceGO.transform.position);
            }
            
            if (pieceGO != null) {
                // A missing Animator is tolerated; the piece simply does not animate.
                UnityEngine.Animator animator = pieceGO.GetComponent<UnityEngine.Animator>();
                if(animator != null)
                    animator.SetTrigger("die");
                // The shatter effect is parented to the piece's parent and returned to the pool
                // after 2 seconds.
                if (killed.HasEffectState(DataKeys.EffectStateType.Frozen))
                    PlayParticleSystem(VFXRegistry.Instance.GetVFX(VFXId.IceShatterParticles), pieceGO.transform.position, pieceGO.transform.parent, 2.0f);
            }

            if (DisableSounds)
                return;
            
            // Needs InjectGameContext to have run; the haptic module is injected into the trigger
            // before it plays.
            killedConfig.soundTriggers.onDeath.InjectHapticModule(gameContext.hapticModule);
            killedConfig.soundTriggers.onDeath.Play(GetTransform(killed), randomSeed);
        }

        public static void OnPieceOverkillLaunch(Piece piece, int randomSeed) {
   
            // Launch effects are parented to the piece itself. One sits at mid-body height, the
            // local y of its mid transform straight up from the root; the other sits at the root
            // for the tile. Both return to the pool after 2.2 seconds.
            var overkillGOUpLocTransform = piece.GameObject.transform;
            PlayParticleSystem(VFXRegistry.Instance.GetVFX(VFXId.overkillInit), UnityEngine.Vector3.up * piece.GetPieceInternalAssets().midTransform.localPosition.y, overkillGOUpLocTransform, 2.2f);
            PlayParticleSystem(VFXRegistry.Instance.GetVFX(VFXId.overkillInitTile), UnityEngine.Vector3.zero, overkillGOUpLocTransform, 2.2f);
            
            if (DisableSounds)
                return;
            
            globalSoundTriggers.onOverkillImpact.InjectHapticModule(gameContext.hapticModule);
            // The impact sound uses the same onOverkillImpact trigger as OnPieceOverkillSlam.
            globalSoundTriggers.onOverkillImpact.Play(piece.GameObject.transform, randomSeed);
        }
        
        public static void OnPieceOverkillSlam(Piece piece, int randomSeed) {

            var overkillTileTransform = piece.GameObject.transform;
            // Parented to the piece's parent rather than to the piece, so the tile effect does not
            // follow the piece; it is released after 2.2 seconds.
            PlayParticleSystem(VFXRegistry.Instance.GetVFX(VFXId.overkillTile), overkillTileTransform.position, overkillTileTransform.parent, 2.2f);
            
            if (DisableSounds)
                return;
            
            globalSoundTriggers.onOverkillImpact.InjectHapticModule(gameContext.hapticModule);
            globalSoundTriggers.onOverkillImpact.Play(piece.GameObject.transform, randomSeed);
        }

        /// <summary>
        /// Ends the death sound only if onDeath loops. A piece without a config is ignored, and a
        /// missing GameObject passes a null transform.
        /// </summary>
        public static void OnPieceDiedEnd(Piece killed) {
            if (DisableSounds)
                return;
            
            PieceConfigData killedConfig = killed.GetPieceConfig();
            if (killedConfig == null)
                return;
            
            killedConfig.soundTriggers.onDeath.StopIfLooping(killed.GameObject?.transform);
        }

        /// <summary>
        /// Plays the killer's kill line at its transform; pieces without a config are skipped.
        /// </summary>
        public static void HeroVOOnEnemyKill(Piece killedBy, int randomSeed) {
            if (DisableSounds)
                return;

            PieceConfigData killedByConfig = killedBy.GetPieceConfig();
            if (killedByConfig == null)
                return;
            killedByConfig.soundTriggers.onKilledEnemy.Play(killedBy.GameObject?.transform, randomSeed);
        }

        /// <summary>
        /// Plays the ability's own onUse trigger. The other OnPieceUseAbility overload instead
        /// looks up a per-piece mapping by ability key.
        /// </summary>
        public static void OnPieceUseAbility(Piece piece, BoardEntities.Abilities.Ability ability, int randomSeed) {
            if (DisableSounds)
                return;

            ability.soundTriggers.onUse.InjectHapticModule(gameContext.hapticModule);
            ability.soundTriggers.onUse.Play(piece.GameObject?.transform, randomSeed);
        }

        public static void OnPieceGrabbed(Piece piece, int randomSeed) {
            if (DisableSounds)
                return;
            
            globalSoundTriggers.onPieceGrabbed.InjectHapticModule(gameContext.hapticModule);
            globalSoundTriggers.onPieceGrabbed.Play(piece.GameObject.transform, randomSeed);
        }

        public static void OnPieceDropped(Piece piece, int randomSeed) {
            if (DisableSounds)
                return;

            globalSoundTriggers.onPieceDropped.InjectHapticModule(gameContext.hapticModule);
            globalSoundTriggers.onPieceDropped.Play(piece.GameObject.transform, randomSeed);
        }

        public static void OnPieceDamaged(Piece piece, int randomSeed) {
            if (DisableSounds)
                return;

            // The hurt sound comes from the piece's config and plays at the piece's transform, or
            // a null one if it has no GameObject.
            SoundTriggerCollection soundTriggerCollection = piece.GetPieceConfig().soundTriggers.onHurt;
            UnityEngine.Transform transform = piece.GameObject?.transform;
            soundTriggerCollection.Play(transform, randomSeed);
        }

        public static void OnPieceMeleeAttack(Piece piece, int randomSeed) {
            if (DisableSounds)
                return;
            
            PieceConfigData piceConfigData = piece.GetPieceConfig();
            // Haptics are injected only when a config exists. The config is then fetched again,
            // and the attack sound plays only when that result is non-null.
            piceConfigData?.soundTriggers.onMeleeAttack.InjectHapticModule(gameContext.hapticModule);
            PieceConfigData pieceConfigData = piece.GetPieceConfig();
            if (pieceConfigData == null)
                return;
            pieceConfigData.soundTriggers.onMeleeAttack.Play(piece.GameObject?.transform, randomSeed);
        }

        /// <summary>
        /// The three melee impact methods share one pattern: inject haptics, then play the global
        /// trigger at the hit transform.
        /// </summary>
        public static void OnMeleeHit(UnityEngine.Transform transform, int randomSeed) {
            if (DisableSounds)
                return;
            
            globalSoundTriggers.onMeleeHit.InjectHapticModule(gameContext.hapticModule);
            globalSoundTriggers.onMeleeHit.Play(transform, randomSeed);
        }

        public static void OnMeleeHitArmor(UnityEngine.Transform transform, int randomSeed) {
            if (DisableSounds)
                return;
            
            globalSoundTriggers.onMeleeHitArmor.InjectHapticModule(gameContext.hapticModule);
            globalSoundTriggers.onMeleeHitArmor.Play(transform, randomSeed);
        }
        
        public static void OnMeleeHitBarkArmor(UnityEngine.Transform transform, int randomSeed) {
            if (DisableSounds)
                return;
            
            globalSoundTriggers.onMeleeHitBarkArmor.InjectHapticModule(gameContext.hapticModule);
            globalSoundTriggers.onMeleeHitBarkArmor.Play(transform, randomSeed);
        }

        /// <summary>
        /// Positional instead of transform-based: the explosion sound is played at a world point.
        /// </summary>
        public static void OnExplosion(UnityEngine.Vector3 position) {
            if (DisableSounds)
                return;
            
            globalSoundTriggers.onExplosion.InjectHapticModule(gameContext.hapticModule);
            globalSoundTriggers.onExplosion.Play(position);
        }

        /// <summary>
        /// Looks up the status effect's sound set. Effects with none configured log a warning and
        /// play nothing. Gained and lost inject haptics; the tick does not.
        /// </summary>
        public static void OnStatusEffectGained(DataKeys.EffectStateType effect, Piece piece, int randomSeed) {
            if (DisableSounds)
                return;

            var soundEffect = globalSoundTriggers?.LookupStatusEffect(effect);
            if (soundEffect == null) {
                Debug.LogWarning($"OnStatusEffectGained: StatusEffect {effect} doesn't have sound configured");
                return;
            }
            soundEffect.onGained.InjectHapticModule(gameContext.hapticModule);
            soundEffect.onGained.Play(piece.GameObject?.transform, randomSeed);
        }

        public static void OnStatusEffectTick(DataKeys.EffectStateType effect, Piece piece, int randomSeed) {
            if (DisableSounds)
                return;

            var soundEffect = globalSoundTriggers.LookupStatusEffect(effect);
            if (soundEffect == null) {
                Debug.LogWarning($"OnStatusEffectTick: StatusEffect {effect} doesn't have sound configured");
                return;
            }
            soundEffect.onTick.Play(piece.GameObject?.transform, randomSeed);
        }

        public static void OnStatusEffectLost(DataKeys.EffectStateType effect, Piece piece, int randomSeed) {
            if (DisableSounds)
                return;

            var soundEffect = globalSoundTriggers.LookupStatusEffect(effect);
            if (soundEffect == null) {
                Debug.LogWarning($"OnStatusEffectLost: StatusEffect {effect} doesn't have sound configured");
                return;
            }
            soundEffect.onLost.InjectHapticModule(gameContext.hapticModule);
            soundEffect.onLost.Play(piece.GameObject?.transform, randomSeed);
        }

        /// <summary>
        /// Turn-start audio follows one of three paths, chosen by the piece's place in the turn
        /// queue. When the first enemy starts, a random hero comments on the enemy move, the
        /// enemies-move sound starts, the music fades to 0 over 1 second, and nothing else plays
        /// for that piece. When the queue index is 0, the enemies-move loop stops, its end sound
        /// plays, the music returns over 3 seconds, and the method goes on to the per-piece sound.
        /// </summary>
        public static void OnStartTurn(Piece piece, int randomSeed, PieceAndTurnController pieceAndTurnController) {
            if (DisableSounds)
                return;

            Transform tf = GetTransform(piece);
            PieceConfigData pieceConfig = piece.GetPieceConfig();
            Piece prevPiece = pieceAndTurnController.GetPreviousPiece(piece);
            // Counts visible team Two pieces to choose between the hero's visible and hidden
            // enemy-move lines.
            bool enemiesVisible = pieceAndTurnController.GetNumberOfVisibleEnemies(Team.Two) > 0;
            bool currentPieceIsFirstEnemy = pieceAndTurnController.CurrentPieceIsFirstEnemy();
            bool currentPieceIsLast = pieceAndTurnController.GetCurrentIndexFromTurnQueue() == 0;

            if (currentPieceIsFirstEnemy) {
                var heroPieces = pieceAndTurnController.GetPlayerPieces();
                // With no hero pieces the hero line is skipped, but the enemy-move sound and the
                // fade still happen.
                if (heroPieces.Count > 0)
                    OnEnemyMove(Rnd.Factory(randomSeed).RandomElement(heroPieces), randomSeed, enemiesVisible);
                globalSoundTriggers.onEnemiesMoveStart.Play(defaultAudioTransform, randomSeed);

                DarkTonic.MasterAudio.MasterAudio.FadePlaylistToVolume(0f, 1f);
                return;
            } else if (currentPieceIsLast) {
                globalSoundTriggers.onEnemiesMoveStart.StopIfLooping(defaultAudioTransform);
                globalSoundTriggers.onEnemiesMoveEnd.Play(defaultAudioTransform, randomSeed);
                DarkTonic.MasterAudio.MasterAudio.FadePlaylistToVolume(1f, 3f);
                FadeOutEnemyMoveMusic();
            }

            // Per-piece turn sounds are skipped while the state-entry sound plays, as the reveal
            // greetings are.
            if (IsPlayingOnEnterTrigger())
                return;

            // Players get a your-turn or other-player cue, chosen by ShouldPlayOnYourTurnSound;
            // other pieces play their config's onStartTurn directly.
            if (piece.IsPlayer()) {
                if (ShouldPlayOnYourTurnSound(piece, prevPiece, pieceAndTurnController))
                    OnYourTurn(pieceConfig, tf, randomSeed);
                else
                    OnOtherPlayerTurn(pieceConfig, tf, randomSeed);
            } else
                pieceConfig.soundTriggers.onStartTurn.Play(tf, randomSeed);
        }

        /// <summary>
        /// True while the current state's entry trigger is playing at the default transform.
        /// </summary>
        private static bool IsPlayingOnEnterTrigger() {
            return currentStateConfig.onEnterTrigger.IsPlaying(defaultAudioTransform);
        }

        private static bool ShouldPlayOnYourTurnSound(Piece currentPiece, Piece prevPiece, PieceAndTurnController pieceAndTurnController) {
            if (pieceAndTurnController.IsMyPieceAndMyTurn(currentPiece.networkID)) {
                // Check if the prev piece was yours. (That means we are still on the same round)
                if (prevPiece == null)
                    return true;
                return !pieceAndTurnController.PieceBelongsToMe(prevPiece.networkID);
            }
            return false;
        }

        public static void OnYourTurnEnd(Piece piece, int randomSeed) {
            if (DisableSounds)
                return;

            // Passes no piece sound, so a selector set to PlayPieceConfigSoundOnly plays nothing
            // here.
            PlaySoundFromPieceConfigOrSoundTrigger(globalSoundTriggers.onYourTurnEnd, GetTransform(piece), null,  randomSeed);
        }

        /// <summary>
        /// Plays the hero's reaction line for enemies moving in sight or out of sight; a hero
        /// without a config is skipped.
        /// </summary>
        public static void OnEnemyMove(Piece player, int randomSeed, bool enemiesVisible) {
            if (DisableSounds)
                return;

            if (enemiesVisible) {
                PieceConfigData pieceConfig = player.GetPieceConfig();
                if (pieceConfig == null)
                    return;
                pieceConfig.soundTriggers.onVisibleEnemyMoves.Play(player.GameObject?.transform, randomSeed);
            } else {
                PieceConfigData pieceConfig = player.GetPieceConfig();
                if (pieceConfig == null)
                    return;
                pieceConfig.soundTriggers.onHiddenEnemyMoves.Play(player.GameObject?.transform, randomSeed);
            }
        }

        /// <summary>
        /// Scans the attacker's custom ability sounds and plays only the first mapping whose key
        /// matches. A null mapping array, or no match, plays nothing.
        /// </summary>
        public static void OnPieceUseAbility(Piece attacker, DataKeys.AbilityKey ability, int randomSeed) {
            if (DisableSounds)
                return;

            // The is not { } pattern returns when customAbilitySounds is null, and otherwise binds
            // it to abilitySoundMappings.
            if (attacker.GetPieceConfig().soundTriggers.customAbilitySounds is not { } abilitySoundMappings)
                return;

            for (int i = 0; i < abilitySoundMappings.Length; i++)
                if (abilitySoundMappings[i].abilityKey == ability)
                {
                    UnityEngine.Transform piceTransform = attacker.GameObject?.transform;
                    abilitySoundMappings[i].trigger.Play(piceTransform, randomSeed);
                    return;
                }
        }

        /// <summary>
        /// Unity's overloaded == treats a destroyed GameObject as null, so this returns null for
        /// both missing and destroyed pieces.
        /// </summary>
        private static UnityEngine.Transform GetTransform(Piece piece) {
            UnityEngine.GameObject tempGOForSound = piece.GameObject;
            return (tempGOForSound == null) ? null : tempGOForSound.transform;
        }

        /// <summary>
        /// Takes a pooled instance under parent, sets its local position, schedules its release
        /// after removeAfterTime seconds, and plays every ParticleSystem on it and its children.
        /// pos is interpreted in parent's local space.
        /// </summary>
        private static void PlayParticleSystem(UnityEngine.GameObject particleSystemPrefab, UnityEngine.Vector3 pos, UnityEngine.Transform parent, float removeAfterTime) {
            PrefabRegistries.PooledGameObject pgo = PrefabRegistries.GameObjectPool.Instance.AquireGameObject(particleSystemPrefab, parent);
            pgo.gameObject.transform.localPosition = pos;
            PrefabRegistries.GameObjectPool.Instance.ReleaseAfterTime(pgo, removeAfterTime);

            var particleSystems = pgo.gameObject.GetComponentsInChildren<UnityEngine.ParticleSystem>();
            foreach (var particle in particleSystems) {
                particle.Play();
            }
        }

        /// <summary>
        /// Both turn cues go through the selector, so config decides whether the global cue, the
        /// piece's onStartTurn, both, or neither play.
        /// </summary>
        private static void OnOtherPlayerTurn(PieceConfigData pieceConfig, UnityEngine.Transform pieceTransform, int randomSeed) {
            if (DisableSounds)
                return;

            PlaySoundFromPieceConfigOrSoundTrigger(globalSoundTriggers.onOtherPlayerTurn, pieceTransform, pieceConfig.soundTriggers.onStartTurn, randomSeed);
        }

        private static void OnYourTurn(PieceConfigData pieceConfig, UnityEngine.Transform pieceTransform, int randomSeed) {
            if (DisableSounds)
                return;

            PlaySoundFromPieceConfigOrSoundTrigger(globalSoundTriggers.onYourTurn, pieceTransform, pieceConfig.soundTriggers.onStartTurn, randomSeed);
        }

        /// <summary>
        /// sourceType chooses what plays at tf: only the piece sound, only the selector's own
        /// trigger, both in that order, or nothing. An unknown value logs a warning. A null
        /// pieceConfigSound is skipped by the ?. calls, while the selector trigger is used
        /// directly.
        /// </summary>
        private static void PlaySoundFromPieceConfigOrSoundTrigger(Sound.PieceConfigOrSoundTriggerSelector soundTriggerSelector, UnityEngine.Transform tf, SoundTriggerCollection? pieceConfigSound, int randomSeed) {
            switch (soundTriggerSelector.sourceType) {
                case Sound.PieceConfigOrSoundTriggerType.PlayPieceConfigSoundOnly:
                    pieceConfigSound?.InjectHapticModule(gameContext.hapticModule);
                    pieceConfigSound?.Play(tf, randomSeed);
                    break;
                case Sound.PieceConfigOrSoundTriggerType.PlayThisSoundTriggerOnly:
                    soundTriggerSelector.soundTrigger.InjectHapticModule(gameContext.hapticModule);
                    soundTriggerSelector.soundTrigger.Play(tf, randomSeed);
                    break;
                case Sound.PieceConfigOrSoundTriggerType.PlayBoth:
                    pieceConfigSound?.InjectHapticModule(gameContext.hapticModule);
                    pieceConfigSound?.Play(tf, randomSeed);
                    soundTriggerSelector.soundTrigger.InjectHapticModule(gameContext.hapticModule);
                    soundTriggerSelector.soundTrigger.Play(tf, randomSeed);
                    break;
                case Sound.PieceConfigOrSoundTriggerType.PlayNone:
                    break;
                default:
                    Prototyping.RG.LogWarn($"Invalid {nameof(Sound.PieceConfigOrSoundTriggerType)}: {soundTriggerSelector.sourceType}");
                    break;
            }
        }

        /// <summary>
        /// Fades the dice drums over 1 second; playlist volume is left where DiceAppear put it.
        /// </summary>
        public static void DiceDisappear() {
            DarkTonic.MasterAudio.MasterAudio.FadeOutAllOfSound("DiceTurnDrums", 1f);
        }

        public static void KeyObtained(UnityEngine.Transform transform)
        {
            DarkTonic.MasterAudio.MasterAudio.PlaySound3DAtTransform("keypickup", transform);
        }

        public static void OnSelectHero(BoardPieceId hero, UnityEngine.Vector3 position)
        {
            // The hero's selection sound is picked by id from onSelectHero and played at a world
            // position, with haptics.
            var soundTriggerCollection = globalSoundTriggers.onSelectHero.GetSoundTrigger(hero);
            soundTriggerCollection.InjectHapticModule(gameContext.hapticModule);
            soundTriggerCollection.Play(position);
        }

        /// <summary>
        /// Switches to a random boss playlist drawn with the caller's generator, then to the boss
        /// ambiences. It returns early when the adventure has no boss playlists, leaving the
        /// current music playing, or when a boss playlist is already current. currentStatePlaylist
        /// is left unchanged so StopBossMusic can go back to it.
        /// </summary>
        public static void StartBossMusic(IRnd rnd)
        {
            if (DisableSounds)
                return;

            if (currentAdventureConfig.boss.playlists.Count == 0) {
                Prototyping.RG.Log(LOG_CAT, "No boss music specified. Will continue playing current playlist");
                return;
            }

            if (IsPlayingBossMusic()) {
                Prototyping.RG.Log(LOG_CAT, "Boss music already playing, no need to start it again.");
                return;
            }

            Prototyping.RG.Log(LOG_CAT, "Starting boss music.");

            StopAmbience();
            StartOrStopMusic(rnd.RandomElement(currentAdventureConfig.boss.playlists));
            PlayAmbience(currentAdventureConfig.boss.ambiences);
        }

        /// <summary>
        /// True when the current playlist's name matches any boss playlist of the current
        /// adventure.
        /// </summary>
        private static bool IsPlayingBossMusic()
        {
            int n = currentAdventureConfig.boss.playlists.Count;
            for (int i = 0; i < n; i++)
                if (IsCurrentPlaylist(currentAdventureConfig.boss.playlists[i]))
                    return true;

            return false;
        }

        private static bool IsCurrentPlaylist(string playlist)
        {
            // Only the first PlaylistController is checked; with no controllers the answer is
            // false.
            if (DarkTonic.MasterAudio.PlaylistController.Instances.Count > 0)
                return DarkTonic.MasterAudio.PlaylistController.Instances[0].CurrentPlaylist?.playlistName == playlist;

            return false;
        }

        /// <summary>
        /// Reverses StartBossMusic, but only when a boss playlist is current. It replays the
        /// state's ambiences, restores playlist volume over 3 seconds, and restarts the stored
        /// state playlist, or stops music if that playlist was null.
        /// </summary>
        public static void StopBossMusic()
        {
            if (DisableSounds)
                return;

            if (!IsPlayingBossMusic()) {
                Prototyping.RG.Log(LOG_CAT, "Boss music not playing. No need to stop it.");
                return;
            }

            Prototyping.RG.Log(LOG_CAT, "Stopping boss music and starting previous music and ambience");
            StopAmbience();
            PlayAmbience(GetAmbiencesForCurrentState());
            DarkTonic.MasterAudio.MasterAudio.FadePlaylistToVolume(1f, 3f);
            StartOrStopMusic(currentStatePlaylist);
        }

        /// <summary>
        /// The PVP announcements all play at the default transform with the caller's seed.
        /// </summary>
        public static void PVPPlayTurnTimeRunningOutWarning1(int randomSeed) {
            pvpSoundTriggers.turnTimeRunningOutWarning1.Play(defaultAudioTransform, randomSeed);
        }

        public static void PVPPlayTurnTimeRunningOutWarning2(int randomSeed) {
            pvpSoundTriggers.turnTimeRunningOutWarning2.Play(defaultAudioTransform, randomSeed);
        }

        public static void PVPPlayTurnTimeRanOut(int randomSeed) {
            pvpSoundTriggers.turnTimeRanOut.Play(defaultAudioTransform, randomSeed);
        }

        public static void PVPMatchStartsWarning1(int randomSeed) {
            pvpSoundTriggers.matchStartsWarning1.Play(defaultAudioTransform, randomSeed);
        }

        public static void PVPMatchStartsWarning2(int randomSeed) {
            pvpSoundTriggers.matchStartsWarning2.Play(defaultAudioTransform, randomSeed);
        }

        public static void PVPMatchStartsWarning3(int randomSeed) {
            pvpSoundTriggers.matchStartsWarning3.Play(defaultAudioTransform, randomSeed);
        }
        
        public static void PVPPlayThreeRoundsLeft(int randomSeed) {
            pvpSoundTriggers.threeRoundsLeft.Play(defaultAudioTransform, randomSeed);
        }

        public static void PVPPlayTwoRoundsLeft(int randomSeed) {
            pvpSoundTriggers.twoRoundsLeft.Play(defaultAudioTransform, randomSeed);
        }

        public static void PVPPlayOneRoundLeft(int randomSeed) {
            pvpSoundTriggers.oneRoundLeft.Play(defaultAudioTransform, randomSeed);
        }

        public static void PVPPlayAHeroIsDowned(int randomSeed) {
            pvpSoundTriggers.aHeroIsDowned.Play(defaultAudioTransform, randomSeed);
        }

        public static void PVPPlayYourHeroIsDowned(int randomSeed) {
            pvpSoundTriggers.yourHeroIsDowned.Play(defaultAudioTransform, randomSeed);
        }

        public static void PVPPlayAHeroHasDied(int randomSeed) {
            pvpSoundTriggers.aHeroHasDied.Play(defaultAudioTransform, randomSeed);
        }
        
        public static void PVPPlayYourHeroHasDied(int randomSeed) {
            pvpSoundTriggers.yourHeroHasDied.Play(defaultAudioTransform, randomSeed);
        }

        public static void PVPGameWon(int randomSeed) {
            pvpSoundTriggers.wonGame.Play(defaultAudioTransform, randomSeed);
        }

        public static void PVPGameWonByPoints(int randomSeed) {
            pvpSoundTriggers.wonGameByPoints.Play(defaultAudioTransform, randomSeed);
        }
        public static void PVPGameWonByElimination(int randomSeed) {
            pvpSoundTriggers.wonGameByElimination.Play(defaultAudioTransform, randomSeed);
        }

        public static void PVPGameFailed(int randomSeed) {
            pvpSoundTriggers.lostGame.Play(defaultAudioTransform, randomSeed);
        }

        public static void PVPTeamOneStarts(int randomSeed) {
            pvpSoundTriggers.teamOneStarts.Play(defaultAudioTransform, randomSeed);
        }

        public static void PVPTeamTwoStarts(int randomSeed) {
            pvpSoundTriggers.teamTwoStarts.Play(defaultAudioTransform, randomSeed);
        }

        public static void PVPTeamChatOn(int randomSeed) {
            pvpSoundTriggers.teamChatOn.Play(defaultAudioTransform, randomSeed);
        }

        public static void PVPTeamChatOff(int randomSeed) {
            pvpSoundTriggers.teamChatOff.Play(defaultAudioTransform, randomSeed);
        }

        public static void ARTransitionToAR(Transform transform) {
            // The AR transition sounds use the Play overload with -1 and true as its extra
            // arguments, the same call form as the non-VR camera transitions.
            arSoundTriggers.transitionToAR.Play(transform, -1, true);
        }

        public static void ARTransitionToVR(Transform transform) {
            arSoundTriggers.transitionToVR.Play(transform, -1, true);
        }

        public static void ARSnappingGameBoard(Transform transform) {
            arSoundTriggers.snappingGameBoard.Play(transform, -1, true);
        }

        public static void ARUnSnappingGameBoard(Transform transform) {
            arSoundTriggers.unsnappingGameBoard.Play(transform, -1, true);
        }

        public static void ARAbortARTransition(Transform transform) {
            arSoundTriggers.abortARTransition.Play(transform, -1, true);
        }

        public static void ARAbortVRTransition(Transform transform) {
            arSoundTriggers.abortVRTransition.Play(transform, -1, true);
        }

        public static void BossWasKilled(UnityEngine.Transform transform) {
            if (DisableSounds)
                return;

            // Switches music to the Lobby playlist through the same start-or-stop path as state
            // entry.
            StartOrStopMusic("Lobby");
        }

        public static void KeyTransitionStarted(UnityEngine.Transform transform)
        {
            if (DisableSounds)
                return;

            // The three key transition steps play fixed sound group names at the key's transform.
            DarkTonic.MasterAudio.MasterAudio.PlaySound3DAtTransform("AlterationProjectile", transform);
            DarkTonic.MasterAudio.MasterAudio.PlaySound3DAtTransform("ScoreBoardChimes", transform);
        }

        public static void KeyTransitionFloatTowardsChest(UnityEngine.Transform transform)
        {
            if (DisableSounds)
                return;

            DarkTonic.MasterAudio.MasterAudio.PlaySound3DAtTransform("MagicShine", transform);
        }

        public static void KeyTransitionEnterLock(UnityEngine.Transform transform)
        {
            if (DisableSounds)
                return;

            DarkTonic.MasterAudio.MasterAudio.PlaySound3DAtTransform("Dooropen", transform);
        }

        /// <summary>
        /// Returns how long a given end sequence VO line is, in seconds.
        /// If no line exists, returns 0.
        /// </summary>
        /// <param name="endSequenceVOIndex">The index that can be fed into
        /// currentAdventureConfig.GetEndSequenceVOSoundGroup to determine which line
        /// to use.</param>
        /// <param name="randomSeed">The seed used to find which voice line variation
        /// to pick, if multiple ones exist.</param>
        /// <returns>The length of the voice line, in seconds, or 0 if not available.</returns>
        public static float GetEndSequenceVOLengthInSeconds(int endSequenceVOIndex, int randomSeed)
        {
            string soundGroup = currentAdventureConfig.GetEndSequenceVOSoundGroup(endSequenceVOIndex);
            if (string.IsNullOrEmpty(soundGroup))
                return 0;

            // The variation is resolved here rather than by MasterAudio at play time.
            // PlayEndSequenceVO with the same index and seed therefore takes the same steps to the
            // same variation, as long as the group's variation list is unchanged, so the length
            // matches the line that plays.
            string randomVariation = GetRandomVariation(soundGroup, randomSeed);
            if (string.IsNullOrEmpty(randomVariation))
                return 0;
            return DarkTonic.MasterAudio.MasterAudio.GetVariationLength(soundGroup, randomVariation);
        }
        
        /// <summary>
        /// Length counterpart of PlayBossKilledDmVO: the sound group comes from the current
        /// adventure config by boss id, and a missing group or variation gives 0.
        /// </summary>
        public static float GetBossKilledDmVOLengthInSeconds(BoardPieceId killedBossBoardPieceId, int randomSeed)
        {
            string soundGroup = currentAdventureConfig.GetBossKilledDmVOSoundGroup(killedBossBoardPieceId);
            if (string.IsNullOrEmpty(soundGroup))
                return 0;

            string randomVariation = GetRandomVariation(soundGroup, randomSeed);
            if (string.IsNullOrEmpty(randomVariation))
                return 0;
            return DarkTonic.MasterAudio.MasterAudio.GetVariationLength(soundGroup, randomVariation);
        }

        public static void PlayBossKilledDmVO(BoardPieceId killedBossBoardPieceId, UnityEngine.Transform transform, int randomSeed)
        {
            if (DisableSounds)
                return;

            string soundGroup = currentAdventureConfig.GetBossKilledDmVOSoundGroup(killedBossBoardPieceId);
            if (string.IsNullOrEmpty(soundGroup))
                return;

            string randomVariation = GetRandomVariation(soundGroup, randomSeed);
            if (string.IsNullOrEmpty(randomVariation))
                return;

            // Naming the variation makes this play the line that GetBossKilledDmVOLengthInSeconds
            // measured for the same seed.
            DarkTonic.MasterAudio.MasterAudio.PlaySound3DAtTransform(soundGroup, transform, variationName: randomVariation);
        }

        public static void PlayEndSequenceVO(int endSequenceVOIndex, UnityEngine.Transform transform, int randomSeed)
        {
            if (DisableSounds)
                return;

            string soundGroup = currentAdventureConfig.GetEndSequenceVOSoundGroup(endSequenceVOIndex);
            if (string.IsNullOrEmpty(soundGroup))
                return;

            string randomVariation = GetRandomVariation(soundGroup, randomSeed);
            if (string.IsNullOrEmpty(randomVariation))
                return;

            DarkTonic.MasterAudio.MasterAudio.PlaySound3DAtTransform(soundGroup, transform, variationName: randomVariation);
        }

        /// <summary>
        /// Builds a generator from randomSeed and picks one AudioInfo from all variations of the
        /// group, with true passed as the second argument to GetAllVariationsOfGroup. Returns that
        /// variation's GameObject name, or null when the group has none or the pick has no
        /// variation.
        /// </summary>
        private static string GetRandomVariation(string soundGroup, int randomSeed)
        {
            IRnd rnd = Rnd.Factory(randomSeed);

            List<DarkTonic.MasterAudio.MasterAudio.AudioInfo> audios = DarkTonic.MasterAudio.MasterAudio.GetAllVariationsOfGroup(soundGroup, true);
            if (audios == null || audios.Count == 0)
                return null;

            DarkTonic.MasterAudio.MasterAudio.AudioInfo randomAudio = rnd.RandomElement(audios);
            if (randomAudio == null || randomAudio.Variation == null)
                return null;

            return randomAudio.Variation.name;
        }

        public static void PlayerConnected() {
            if (DisableSounds)
                return;

            // Connect, disconnect and kick all play the same chime at the default transform.
            DarkTonic.MasterAudio.MasterAudio.PlaySound3DAtTransform("ScoreBoardChimes", defaultAudioTransform);
        }

        public static void PlayerDisconnected() {
            if (DisableSounds)
                return;

            DarkTonic.MasterAudio.MasterAudio.PlaySound3DAtTransform("ScoreBoardChimes", defaultAudioTransform);
        }

        public static void PlayerKicked() {
            if (DisableSounds)
                return;

            DarkTonic.MasterAudio.MasterAudio.PlaySound3DAtTransform("ScoreBoardChimes", defaultAudioTransform);
        }

        public static void CharacterSelect(UnityEngine.Transform transform, BoardPieceId id) {
            if (DisableSounds)
                return;

            //Play vo logic
            globalSoundTriggers.onSelectHeroVoice.GetSoundTrigger(id).Play(transform);
        }

        public static void ProgressBarIsAnimating(UnityEngine.Transform transform) {
            if (DisableSounds)
                return;

            DarkTonic.MasterAudio.MasterAudio.PlaySound3DAtTransform("ProgressBarIsAnimating", transform);
        }

        public static void ProgressBarStoppedAnimating(UnityEngine.Transform transform) {
            if (DisableSounds)
                return;

            // Plays the stop sound and fades the animating sound out over 0.3 seconds.
            DarkTonic.MasterAudio.MasterAudio.PlaySound3DAtTransform("ProgressBarIsAnimatingStop", transform);
            DarkTonic.MasterAudio.MasterAudio.FadeOutAllOfSound("ProgressBarIsAnimating", 0.3f);
        }

        public static void NewUnlock(UnityEngine.Transform transform) {
            if (DisableSounds)
                return;

            DarkTonic.MasterAudio.MasterAudio.PlaySound3DAtTransform("Unlock", transform);
        }

        public static void OnBurrow(UnityEngine.Transform transform) {
            if (DisableSounds)
                return;
            
            // Burrow, blocked attack and corruption node strengthening each inject haptics and
            // play a global trigger at the given transform.
            globalSoundTriggers.onBurrow.InjectHapticModule(gameContext.hapticModule);
            globalSoundTriggers.onBurrow.Play(transform);
        }

        public static void OnAttackBlocked(UnityEngine.Transform transform) {
            if (DisableSounds)
                return;
            
            globalSoundTriggers.onAttackBlocked.InjectHapticModule(gameContext.hapticModule);
            globalSoundTriggers.onAttackBlocked.Play(transform);
        }

        public static void OnStrengthenCorruptionNode(UnityEngine.Transform transform) {
            if (DisableSounds)
                return;
            
            globalSoundTriggers.onStrengthenCorruptionNode.InjectHapticModule(gameContext.hapticModule);
            globalSoundTriggers.onStrengthenCorruptionNode.Play(transform);
        }

        #region NonVR

        public static void OnNonVrAdventureLeafletHover(Transform transform)
        {
            if (DisableSounds)
                return;

            nonVrSoundTriggers.onAdventureLeafletHover.Play(transform);
        }

        public static void OnNonVrAdventureLeafletSelect(Transform transform)
        {
            if (DisableSounds)
                return;
            
            nonVrSoundTriggers.onAdventureLeafletSelect.Play(transform);
        }

        public static void OnNonVrEntranceLevelCameraTransition(Transform transform)
        {
            if (DisableSounds)
                return;
            
            nonVrSoundTriggers.onEntranceLevelCameraTransition.Play(transform, -1, true);
        }

        public static void OnNonVrOnboardingLevelCameraTransition(Transform transform)
        {
            if (DisableSounds)
                return;
            
            nonVrSoundTriggers.onOnboardingLevelCameraTransition.Play(transform, -1, true);
        }

        public static void OnNonVrFirstPersonViewEnter(Transform transform)
        {
            if (DisableSounds)
                return;
            
            // Enter and exit each stop the other's trigger at the same transform before playing,
            // so only one transition sound is heard.
            nonVrSoundTriggers.onFirstPersonViewExit.Stop(transform);
            nonVrSoundTriggers.onFirstPersonViewEnter.Play(transform, -1, true);
        }

        public static void OnNonVrFirstPersonViewExit(Transform transform)
        {
            if (DisableSounds)
                return;
            
            nonVrSoundTriggers.onFirstPersonViewEnter.Stop(transform);
            nonVrSoundTriggers.onFirstPersonViewExit.Play(transform, -1, true);
        }

        public static void OnNonVrCosmeticCardUnlock(Transform transform)
        {
            if (DisableSounds)
                return;
            
            nonVrSoundTriggers.onCosmeticCardUnlock.Play(transform);
        }

        public static void OnNonVrCardTargetSnap(Transform transform)
        {
            if (DisableSounds)
                return;
            
            // Passes a fixed seed of 0 instead of a caller seed.
            nonVrSoundTriggers.onCardTargetSnap.Play(transform, 0);
        }
        #endregion

        /// <summary>
        /// Set the music volume.
        /// </summary>
        /// <param name="vol">Volume level, max 1f, 0f is muted.</param>
        public static void SetMusicVolume(float vol) {
            // Writes the same dB to musicVol and loadingVol. Example on VR with a 0 dB default:
            // vol 0.5 gives 20*log10(0.5), about -6.02 dB.
            float db = VolumeToDecibel(vol, defauleMusicDBValue);
            musicMixer.audioMixer.SetFloat(MIXER_PROPERTY_MUSICVOL, db);
            musicMixer.audioMixer.SetFloat(MIXER_PROPERTY_LOADINGVOL, db); // Loading volume will follow the same mix settings as the music.
        }

        /// <summary>
        /// Returns the current music volume as a value in ragen [0f-1f]
        /// </summary>
        public static float GetMusicVolume() {
            float db;
            // Converts the raw mixer dB. With a 0 dB default, a slider set to 0.5 reads back as
            // 0.5.
            musicMixer.audioMixer.GetFloat(MIXER_PROPERTY_MUSICVOL, out db);
            return DecibelToVolume(db);
        }

        /// <summary>
        /// Set the volume of the sound mixer.
        /// </summary>
        /// <param name="vol">Volume level, max 1f, 0f is muted.</param>
        public static void SetSoundVolume(float vol) {
            float db = VolumeToDecibel(vol, defaultSoundDBValue);
            soundMixer.audioMixer.SetFloat(MIXER_PROPERTY_SOUNDVOL, db);
        }

        /// <summary>
        /// Returns the current sound volume as a value in ragen [0f-1f]
        /// </summary>
        public static float GetSoundVolume() {
            float db;
            soundMixer.audioMixer.GetFloat(MIXER_PROPERTY_SOUNDVOL, out db);
            return DecibelToVolume(db);
        }

        /// <summary>
        /// Set the volume of the voice mixer.
        /// </summary>
        /// <param name="vol">Volume level, max 1f, 0f is muted.</param>
        public static void SetVoiceVolume(float vol) {
            // Stores the new level, then rewrites every slot: muted slots stay at -80 dB and the
            // rest take the new level.
            voiceDBValue = VolumeToDecibel(vol, defaultVoiceDBValue);
            for (int i = 0, n = voiceMixers.Length; i < n; i++) {
                float dbValue = voiceMuteStates[i] ? MIN_MIXER_DB_VALUE : voiceDBValue;
                SetVoiceDBValueForSlot(i, dbValue);
            }
        }


        /// <summary>
        /// Returns the current voice volume as a value in ragen [0f-1f]
        /// </summary>
        public static float GetVoiceVolume() {
            float db;
            // Reads only voice slot 0's parameter, so the result reflects that slot alone.
            voiceMixers[0].audioMixer.GetFloat(MIXER_PROPERTY_VOICEVOL + 1, out db);
            return DecibelToVolume(db);
        }

        public static void SetVoiceMutedForSlot(int slot, bool muted) {
            // Out-of-range slots are ignored. Unmuting restores the last level set by
            // SetVoiceVolume or Init.
            if (slot < 0 || slot >= voiceMuteStates.Length) 
                return;
            voiceMuteStates[slot] = muted;
            float dbValue = muted ? MIN_MIXER_DB_VALUE : voiceDBValue;
            SetVoiceDBValueForSlot(slot, dbValue);
        }

        public static bool GetVoiceMutedForSlot(int slot) {
            // Out-of-range slots report not muted.
            if (slot < 0 || slot >= voiceMuteStates.Length)
                return false;
            return voiceMuteStates[slot];
        }

        
        private static void SetVoiceDBValueForSlot(int slot, float voiceSlotDBValue) {
            // Slot 0 writes voiceVol1, slot 1 writes voiceVol2, and so on; the group at
            // voiceMixers[slot] supplies the mixer.
            voiceMixers[slot].audioMixer.SetFloat($"{MIXER_PROPERTY_VOICEVOL}{slot+1}", voiceSlotDBValue);
        }

        /// <summary>
        /// Converts the given volume value to a Decibel value that follows a similar curve
        /// as the iOS/android sound level switches. (Done in expense of low-sound quality in unity which is sad,
        /// but then we could support existing voice solutions, such as PUN2)
        /// </summary>
        /// <param name="volume">Sound level (0-1)</param>
        /// <param name="defaultDB">The default dB value of the mixer this volume relates to. This value will be subtracted
        /// from the dB value to ensure that turning up the volume won't go above the default value.</param>
        /// <returns>The volume level in dB that best resembles the iOS volume curve.</returns>
        public static float VolumeToDecibel(float volume, float defaultDB) {
            // Worked example with defaultDB = -10 and volume 0.5: 20*log10(0.5) = -6.02, minus 10
            // gives -16.02 on VR, and the offset makes it -21.02 on non-VR; both lie in [-80,
            // -10]. Volume 0 gives log10(0), negative infinity, which the final clamp turns into
            // -80. Volume 1 on VR gives 0 - 10 = -10, the default itself.
            var dbFromDefault = 20 * Mathf.Log10(Mathf.Clamp01(volume));
            dbFromDefault -= Mathf.Abs(defaultDB); // Subtract the default db value to make sure that the volume can't boost over the default value.
            
            // Offset the voice volume on non-VR platforms because all of the voice volumes are set abnormally high
            // and we need to adjust it down to a more reasonable level that matches the other mixers.
            if (MotherbrainGlobalVars.IsRunningOnNonVRPlatform)
                dbFromDefault += NONVR_VOLUME_OFFSET;

            // The voice volume set for the user should not go lower than the minimum volume for any of the mixers,
            // and no higher than their respective default volumes (i.e. 0dB)
            return Mathf.Clamp(dbFromDefault, MIN_MIXER_DB_VALUE, defaultDB);
        }

        /// <summary>
        /// Reverses the slider curve but not the default subtraction: it adds back the non-VR
        /// offset, then computes 10^(dB/20). Example on VR: -6.02 dB gives about 0.5, and the -80
        /// dB floor gives 0.0001.
        /// </summary>
        public static float DecibelToVolume(float dBValue) {
            // Remove the on non-VR offset on non-VR platforms because it's added back in the volume to dB conversion.
            if (MotherbrainGlobalVars.IsRunningOnNonVRPlatform)
                dBValue -= NONVR_VOLUME_OFFSET;
            
            return Mathf.Pow(10, dBValue / 20.0f);
        }

        public static void OnCustomSoundEvent(Sound.CustomSoundTriggers.SoundTriggerKey soundTriggerKey, Transform transform) {
             // Finds the first custom trigger with this key and plays its sound group at the
             // transform; an unknown key does nothing.
             var soundTrigger = customSoundTriggers.soundTriggers.Find(trigger => trigger.key == soundTriggerKey);
     
             if (soundTrigger != null) 
                 DarkTonic.MasterAudio.MasterAudio.PlaySound3DAtTransform(soundTrigger.trigger, transform);
        }

        public static void StopCustomSoundEvent(Sound.CustomSoundTriggers.SoundTriggerKey soundTriggerKey) {
            // Stops every instance of the key's sound group at once, with no fade; unknown keys
            // are ignored.
            var soundTrigger = customSoundTriggers.soundTriggers.Find(trigger => trigger.key == soundTriggerKey);
            
            if (soundTrigger != null) 
                DarkTonic.MasterAudio.MasterAudio.StopAllOfSound(soundTrigger.trigger);
        }
    }
}
