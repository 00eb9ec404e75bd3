/*
 * Holds a set of MasterAudio sound group names, set in the inspector or parsed from a comma or
 * semicolon separated string, and plays, queries and stops them as one unit. The play, query and
 * stop methods return early when the list is empty or no MasterAudio instance exists. The trigger
 * loops in the public methods catch exceptions from MasterAudio and log them as warnings. A seeded
 * Play goes through the variation-picking helpers when any group has several variations; otherwise
 * each group is played in turn. Being a struct, each copy carries its own settings and haptic
 * module reference.
 */
using Boardgame.Haptic;
using Boardgame.Sound;
using DarkTonic.MasterAudio;
using System;
using System.Collections.Generic;
using UnityEngine;
using Utils;

namespace Boardgame
{
    [Serializable]
    public struct SoundTriggerCollection
    {
        /// <summary>
        /// Group names played together; may hold empty strings when parsed from input such as
        /// "a,,b".
        /// </summary>
        [SerializeField]
        [MotherbrainSoundGroup]
        string[] triggerArray;

        /// <summary>
        /// When set, Stop returns at once, leaving sounds to end by themselves.
        /// </summary>
        [SerializeField]
        bool ignoreStop;

        /// <summary>
        /// Above zero, Stop and StopIfLooping fade out over this many seconds instead of stopping
        /// at once.
        /// </summary>
        [SerializeField]
        float fadeOutSeconds;

        /// <summary>
        /// Passed as the start delay to every play call.
        /// </summary>
        [SerializeField]
        float delaySeconds;

        static readonly char[] triggerSeparators = new[] { ',', ';' };

        /// <summary>
        /// Not serialized; only set through InjectHapticModule or cleared by the constructor.
        /// </summary>
        IHapticModule hapticModule;

        /// <summary>
        /// Counts entries only, so an array of empty strings still reports a trigger.
        /// </summary>
        public bool HasTrigger => !IsTriggerArrayNullOrEmpty;
        private bool IsTriggerArrayNullOrEmpty => triggerArray == null || triggerArray.Length == 0;

        /// <summary>
        /// Example: new SoundTriggerCollection("Hit; Thud") stores ["Hit","Thud"] with ignoreStop
        /// false and no haptic module.
        /// </summary>
        public SoundTriggerCollection(string triggers, float fadeOutSeconds = 0, float delaySeconds = 0)
        {
            ignoreStop = false;
            this.fadeOutSeconds = fadeOutSeconds;
            this.delaySeconds = delaySeconds;
            triggerArray = ParseTriggers(triggers);
            hapticModule = null;
        }

        /// <summary>
        /// This mutates a struct, so calling it on a copy, such as a value returned from a
        /// property, leaves the stored value unchanged.
        /// </summary>
        public void InjectHapticModule(IHapticModule hapticModule)
        {
            this.hapticModule = hapticModule;
        }

        /// <summary>
        /// True for null or whitespace input or a single name without ',' or ';'; "a;b" gives
        /// false.
        /// </summary>
        public static bool IsSimpleTrigger(string triggers)
        {
            return string.IsNullOrWhiteSpace(triggers) || triggers.IndexOfAny(triggerSeparators) == -1;
        }

        /// <summary>
        /// Split keeps empty pieces, so "a, ,b" gives ["a","","b"] after trimming; null or
        /// whitespace gives an empty array rather than null.
        /// </summary>
        public static string[] ParseTriggers(string triggers)
        {
            if (string.IsNullOrWhiteSpace(triggers)) {
                return Array.Empty<string>();
            }

            var triggerArray = triggers.Split(triggerSeparators);
            for (int i = 0, n = triggerArray.Length; i < n; i++) {
                triggerArray[i] = triggerArray[i].Trim();
            }

            return triggerArray;
        }

        public void Play(Transform transform, int? randomSeed = null, bool follow = false)
        {
            if (IsTriggerArrayNullOrEmpty || MasterAudio.Instance == null) {
                return;
            }

            // With a seed, if any group has more than one variation, every trigger is played through
            // the seeded path and the follow flag is ignored. Without a seed MasterAudio picks the
            // variation itself.
            if (randomSeed.HasValue && HasVariations()) {
                PlaySoundVariationFromRandomNumber(transform, randomSeed.Value);
                return;
            }

            // Haptics play once per call, for the first trigger whose play call did not throw,
            // whether or not its group was found.
            bool haptic = false;
            foreach (var currentTrigger in triggerArray) {
                try {
                    PlaySoundResult result = follow
                        ? MasterAudio.PlaySound3DFollowTransform(currentTrigger, transform, 1, delaySeconds: delaySeconds)
                        : MasterAudio.PlaySound3DAtTransform(currentTrigger, transform, delaySeconds: delaySeconds);
                    if (haptic == false) {
                        hapticModule?.Play(HapticHand.Unspecified, currentTrigger);
                        haptic = true;
                    }

                    // A null result is taken to mean the group name is unknown to MasterAudio.
                    if (result == null) {
                        Debug.LogWarning($"Sound group \"{currentTrigger}\" for GameObject \"{GetGameObjectName(transform)}\" not found!!!");
                    }
                } catch (Exception ex) {
                    Debug.LogWarning(ex);
                }
            }
        }

        /// <summary>
        /// Plays each group at a fixed world point; there is no follow, seed or haptic path here.
        /// </summary>
        public void Play(Vector3 position)
        {
            if (IsTriggerArrayNullOrEmpty || MasterAudio.Instance == null) {
                return;
            }

            foreach (var currentTrigger in triggerArray) {
                try {
                    PlaySoundResult result = MasterAudio.PlaySound3DAtVector3(currentTrigger, position, delaySeconds: delaySeconds);
                    if (result == null) {
                        Debug.LogWarning($"Sound group \"{currentTrigger}\" not found!!!");
                    }
                } catch (Exception ex) {
                    Debug.LogWarning(ex);
                }
            }
        }

        /// <summary>
        /// Same choices as Play(Transform, ...) without haptics, collecting each result. The list
        /// may hold nulls for unknown groups and leaves out groups whose call threw, so its count
        /// need not match the trigger count.
        /// </summary>
        public List<PlaySoundResult> PlayAndReturnSoundResults(Transform transform, int? randomSeed = null, bool follow = false)
        {
            var result = new List<PlaySoundResult>();
            if (IsTriggerArrayNullOrEmpty || MasterAudio.Instance == null) {
                return result;
            }

            if (randomSeed.HasValue && HasVariations()) {
                return PlaySoundVariationFromRandomNumberAndReturnResult(transform, randomSeed.Value);
            }

            foreach (var currentTrigger in triggerArray) {
                try {
                    PlaySoundResult currentResult = follow
                        ? MasterAudio.PlaySound3DFollowTransform(currentTrigger, transform, 1, delaySeconds: delaySeconds)
                        : MasterAudio.PlaySound3DAtTransform(currentTrigger, transform, delaySeconds: delaySeconds);
                    if (currentResult == null) {
                        Debug.LogWarning($"Sound group \"{currentTrigger}\" for GameObject \"{GetGameObjectName(transform)}\" not found!!!");
                    }
                    result.Add(currentResult);
                } catch (Exception ex) {
                    Debug.LogWarning(ex);
                }
            }

            return result;
        }

        /// <summary>
        /// True as soon as any group is playing on this transform; an exception for one group is
        /// logged and the next is tried.
        /// </summary>
        public bool IsPlaying(Transform transform)
        {
            if (IsTriggerArrayNullOrEmpty || MasterAudio.Instance == null) {
                return false;
            }

            foreach (var currentTrigger in triggerArray) {
                try {
                    if (MasterAudio.IsTransformPlayingSoundGroup(currentTrigger, transform)) {
                        return true;
                    }
                } catch (Exception ex) {
                    Debug.LogWarning(ex);
                }
            }

            return false;
        }

        /// <summary>
        /// Checks the loop flag of every source in each group; missing groups log a warning and are
        /// skipped.
        /// </summary>
        public bool ContainsLoopingSound()
        {
            if (IsTriggerArrayNullOrEmpty || MasterAudio.Instance == null) {
                return false;
            }

            foreach (var currentTrigger in triggerArray) {
                try {
                    var groupInfo = MasterAudio.GetGroupInfo(currentTrigger);
                    if (groupInfo == null) {
                        Debug.LogWarning($"Sound group \"{currentTrigger}\" not found!!!");
                        continue;
                    }

                    foreach (var source in groupInfo.Sources) {
                        if (source.Source.loop) {
                            return true;
                        }
                    }
                } catch (Exception ex) {
                    Debug.LogWarning(ex);
                }
            }

            return false;
        }

        /// <summary>
        /// True when at least one found group has two or more variations; this is what sends a
        /// seeded Play down the variation-picking path.
        /// </summary>
        public bool HasVariations()
        {
            if (IsTriggerArrayNullOrEmpty || MasterAudio.Instance == null) {
                return false;
            }

            foreach (var currentTrigger in triggerArray) {
                try {
                    var groupInfo = MasterAudio.GetGroupInfo(currentTrigger);
                    if (groupInfo != null && groupInfo.Group.groupVariations.Count > 1) {
                        return true;
                    }
                } catch (Exception ex) {
                    Debug.LogWarning(ex);
                }
            }
            return false;
        }

        /// <summary>
        /// Longest variation length across all found groups. Example: group A with variations of
        /// 1.5 and 2.0 and group B with 0.8 gives 2.0; with no group found it stays 0.
        /// </summary>
        public float MaxLength()
        {
            if (IsTriggerArrayNullOrEmpty || MasterAudio.Instance == null) {
                return 0;
            }

            var maxLength = 0f;
            foreach (var currentTrigger in triggerArray) {
                try {
                    var groupInfo = MasterAudio.GetGroupInfo(currentTrigger);
                    if (groupInfo == null) {
                        continue;
                    }

                    foreach (var currentVariation in groupInfo.Group.groupVariations) {
                        var currentLength = MasterAudio.GetVariationLength(currentTrigger, currentVariation.name);
                        if (currentLength > maxLength) {
                            maxLength = currentLength;
                        }
                    }
                } catch (Exception ex) {
                    Debug.LogWarning(ex);
                }
            }
            return maxLength;
        }

        /// <summary>
        /// Stops or fades only the groups' sounds on this transform; with ignoreStop set the call
        /// returns before touching any.
        /// </summary>
        public void Stop(Transform transform)
        {
            try {
                if (IsTriggerArrayNullOrEmpty || ignoreStop || MasterAudio.Instance == null) {
                    return;
                }

                foreach (var currentTrigger in triggerArray) {
                    if (fadeOutSeconds > 0f) {
                        MasterAudio.FadeOutSoundGroupOfTransform(transform, currentTrigger, fadeOutSeconds);
                    } else {
                        MasterAudio.StopSoundGroupOfTransform(transform, currentTrigger);
                    }
                }
            } catch (Exception ex) {
                Debug.LogWarning(ex);
            }
        }

        /// <summary>
        /// If any group loops, every group on the transform is stopped or faded, looping or not;
        /// ContainsLoopingSound also supplies the empty and no-instance checks.
        /// </summary>
        public void StopIfLooping(Transform transform)
        {
            try {
                if (!ContainsLoopingSound()) {
                    return;
                }

                foreach (var currentTrigger in triggerArray) {
                    if (fadeOutSeconds > 0f) {
                        MasterAudio.FadeOutSoundGroupOfTransform(transform, currentTrigger, fadeOutSeconds);
                    } else {
                        MasterAudio.StopSoundGroupOfTransform(transform, currentTrigger);
                    }
                }
            } catch (Exception ex) {
                Debug.LogWarning(ex);
            }
        }

        /// <summary>
        /// For each found group, picks one variation by index and plays it at the transform by
        /// name, so follow has no effect here. A single-variation group plays index 0 without
        /// drawing; otherwise a generator built from the seed draws an index from 0 up to the
        /// variation count.
        /// </summary>
        private void PlaySoundVariationFromRandomNumber(Transform transform, int randomSeed)
        {
            if (IsTriggerArrayNullOrEmpty || MasterAudio.Instance == null) {
                return;
            }

            bool haptic = false;
            foreach (var currentTrigger in triggerArray) {
                var groupInfo = MasterAudio.GetGroupInfo(currentTrigger);
                if (groupInfo == null) {
                    Debug.LogWarning($"Sound group \"{currentTrigger}\" for GameObject \"{GetGameObjectName(transform)}\" not found!!!");
                    continue;
                }

                int variationCount = groupInfo.Group.groupVariations.Count;
                if (variationCount == 0) {
                    return;
                }

                int randomVariation = 0;
                if (variationCount > 1) {
                    randomVariation = Rnd.Factory(randomSeed).Range(0, variationCount);
                }

                if (groupInfo.Group.groupVariations[randomVariation] == null) {
                    return;
                }

                string soundName = groupInfo.Group.groupVariations[randomVariation].name;
                MasterAudio.PlaySound3DAtTransform(currentTrigger, transform, 1, delaySeconds: delaySeconds, variationName: soundName);
                // Haptics fire once, for the first group that is played.
                if (haptic == false) {
                    hapticModule?.Play(HapticHand.Unspecified, currentTrigger);
                    haptic = true;
                }
            }
        }

        /// <summary>
        /// Same steps as PlaySoundVariationFromRandomNumber without haptics, collecting each play
        /// result in order.
        /// </summary>
        private List<PlaySoundResult> PlaySoundVariationFromRandomNumberAndReturnResult(Transform transform, int randomSeed)
        {
            var results = new List<PlaySoundResult>();
            if (IsTriggerArrayNullOrEmpty || MasterAudio.Instance == null) {
                return results;
            }

            foreach (var currentTrigger in triggerArray) {
                var groupInfo = MasterAudio.GetGroupInfo(currentTrigger);
                if (groupInfo == null) {
                    Debug.LogWarning($"Sound group \"{currentTrigger}\" for GameObject \"{GetGameObjectName(transform)}\" not found!!!");
                    continue;
                }

                int variationCount = groupInfo.Group.groupVariations.Count;
                if (variationCount == 0) {
                    return results;
                }

                int randomVariation = 0;
                if (variationCount > 1) {
                    randomVariation = Rnd.Factory(randomSeed).Range(0, variationCount);
                }

                if (groupInfo.Group.groupVariations[randomVariation] == null) {
                    return results;
                }

                string soundName = groupInfo.Group.groupVariations[randomVariation].name;
                results.Add(MasterAudio.PlaySound3DAtTransform(currentTrigger, transform, 1, delaySeconds: delaySeconds, variationName: soundName));
            }

            return results;
        }

        /// <summary>
        /// Used only in warnings; a null name interpolates as empty text.
        /// </summary>
        private string GetGameObjectName(Transform transform)
        {
            if (transform == null || transform.gameObject == null) {
                return null;
            }
            return transform.gameObject.name;
        }
    }
}
