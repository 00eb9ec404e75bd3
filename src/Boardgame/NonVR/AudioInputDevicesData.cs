/*
 * Keeps the microphone names reported by two sources, Unity and the Photon plugin, and tracks
 * which name is current. microphoneType picks the list that the index-based lookups read.
 * defaultDevice is only ever taken from the first Unity entry, even when the Photon list is
 * active, so the Photon fallback has to search the plugin list for it by name. Callers refresh the
 * lists first, then resolve an index with AssignCurrentMicrophoneName or GetMicrophoneName;
 * GetPluginDeviceId maps the current name back to a plugin index.
 */
using System.Collections.Generic;
using UnityEngine;
using Photon.Voice.Unity;

namespace Boardgame.NonVR
{
    public class AudioInputDevicesData
    {
        public enum MicrophoneType
        {
            Unity,
            Photon
        }

        public readonly int[] supportedSamplingRates = new int[] { 8000, 16000, 48000 };
        public string CurrnetDeviceName { get; private set; }
        /// <summary>
        /// Picks which list AssignCurrentMicrophoneName, GetMicrophoneName and
        /// CheckIfCurrentMicrophoneExists read.
        /// </summary>
        public MicrophoneType microphoneType;
        public List<string> pluginInputSources = new List<string>();
        public List<string> unityInputSources = new List<string>();
        public string defaultDevice;
        public string lastUsedDevice;

        /// <summary>
        /// Replaces the plugin list outright; defaultDevice is not touched here.
        /// </summary>
        public void UpdatePluginVoiceSources(IEnumerable<string> devices)
        {
            pluginInputSources.Clear();
            pluginInputSources.AddRange(devices);
        }

        /// <summary>
        /// Replaces the Unity list and derives defaultDevice from it: the first entry, or empty
        /// when the list is empty.
        /// </summary>
        public void UpdateUnityVoiceSources(IEnumerable<string> devices)
        {
            unityInputSources.Clear();
            unityInputSources.AddRange(devices);

            if (unityInputSources.Count > 0)
            {
                defaultDevice = unityInputSources[0];
                Log($"Default microphone: {defaultDevice}");
            }
            else
            {
                defaultDevice = string.Empty;
                LogError("None microphone is connected");
            }
        }

        public void SetCurrentMicrophoneName(string name)
        {
            CurrnetDeviceName = name;
            Log($"Setting current Photon microphone name: {name}");
        }

        /// <summary>
        /// Sets CurrnetDeviceName based on deviceId if device is valid or sets default device and returns false if device in invalid.
        /// </summary>
        /// <param name="deviceId">Id od device that CurrnetDeviceName should be changed to</param>
        /// <returns>True - Input device is valid</returns>
        public bool AssignCurrentMicrophoneName(int deviceId, out int changedIndex)
        {
            // Stays -1 when the requested index was used or no fallback applied; otherwise it
            // holds the fallback index the caller should adopt, and the method returns false.
            changedIndex = -1;

            switch (microphoneType)
            {
                case MicrophoneType.Unity:
                    if (deviceId < unityInputSources.Count)
                    {
                        SetCurrentMicrophoneName(unityInputSources[deviceId]);
                    }
                    else
                    {
                        if (!string.IsNullOrEmpty(defaultDevice))
                        {
                            // defaultDevice is unityInputSources[0], so the Unity fallback index
                            // is always 0.
                            changedIndex = 0;
                            SetCurrentMicrophoneName(defaultDevice);
                            return false;
                        }
                        else
                        {
                            // The name is cleared, so HasMicrophone turns false, and this path
                            // still reaches the final return true.
                            SetCurrentMicrophoneName(string.Empty);
                            LogError($"Missing microphone device with id: {deviceId}");
                        }
                    }
                    break;
                case MicrophoneType.Photon:
                    if (deviceId < pluginInputSources.Count)
                    {
                        SetCurrentMicrophoneName(pluginInputSources[deviceId]);
                    }
                    else if (!string.IsNullOrEmpty(defaultDevice))
                    {
                        // Case-insensitive search that keeps the last match. Example: plugin list
                        // [A, B], defaultDevice "b", deviceId 5 gives changedIndex 1, current name
                        // "B", and a return of false.
                        for (int i = 0; i < pluginInputSources.Count; i++)
                        {
                            if (pluginInputSources[i].Equals(defaultDevice, System.StringComparison.OrdinalIgnoreCase))
                            {
                                changedIndex = i;
                            }
                        }

                        if (changedIndex > -1)
                        {
                            SetCurrentMicrophoneName(pluginInputSources[changedIndex]);
                            return false;
                        }
                        else
                        {
                            // The current name is left unchanged here and the method returns true.
                            LogError($"Couldn't find defaultDevice: {defaultDevice} in pluginInputSources");
                        }
                    }
                    else
                    {
                        SetCurrentMicrophoneName(string.Empty);
                        LogError($"Missing microphone device with id: {deviceId}");
                    }
                    break;
                default:
                    break;
            }

            return true;
        }

        /// <summary>
        /// Returns name based on deviceId.
        /// <para>If <paramref name="deviceId"/> is invalid returns an empty string.</para>
        /// </summary>
        public string GetMicrophoneName(int deviceId)
        {
            switch (microphoneType)
            {
                case MicrophoneType.Unity:
                    if (deviceId < unityInputSources.Count)
                        return unityInputSources[deviceId];
                    break;
                case MicrophoneType.Photon:
                    if (deviceId < pluginInputSources.Count)
                        return pluginInputSources[deviceId];
                    break;
                default:
                    break;
            }

            return string.Empty;
        }

        /// <summary>
        /// Searches the plugin list whatever microphoneType is, ignoring case; when no name
        /// matches, an empty list included, it logs and returns 0.
        /// </summary>
        public int GetPluginDeviceId()
        {
            for (int i = 0; i < pluginInputSources.Count; i++)
            {
                if (pluginInputSources[i].Equals(CurrnetDeviceName, System.StringComparison.OrdinalIgnoreCase))
                {
                    return i;
                }
            }

            LogError($"Missing {microphoneType} plugin input device with name: {CurrnetDeviceName}");
            return 0;
        }

        public bool CheckIfCurrentMicrophoneExists()
        {
            switch (microphoneType)
            {
                case MicrophoneType.Unity:
                    // Unlike the other lookups, these comparisons are ordinal and case-sensitive,
                    // so "Mic" does not match "mic".
                    foreach (var item in unityInputSources)
                    {
                        if (item.Equals(CurrnetDeviceName))
                            return true;
                    }
                    break;
                case MicrophoneType.Photon:
                    foreach (var item in pluginInputSources)
                    {
                        if (item.Equals(CurrnetDeviceName))
                            return true;
                    }
                    break;
            }

            return false;
        }

        /// <summary>
        /// Reads Unity's live device list rather than the stored lists, and clears the name when no
        /// device is present.
        /// </summary>
        public void ResetToSystemDefault()
        {
            if (UnityEngine.Microphone.devices.Length == 0)
            {
                SetCurrentMicrophoneName(string.Empty);
            }
            else
            {
                SetCurrentMicrophoneName(UnityEngine.Microphone.devices[0]);
            }
        }

        /// <summary>
        /// Only the empty string, which the clearing paths set, counts as having no microphone.
        /// </summary>
        public bool HasMicrophone => CurrnetDeviceName != string.Empty;

        private void Log(string text)
        {
            Prototyping.RG.Log($"[{GetType().Name}] - " + text);
        }

        private void LogError(string text)
        {
            Prototyping.RG.LogError($"[{GetType().Name}] - Error - " + text);
        }

        public Recorder.MicType GetMicType()
        {
            // Maps the local enum to the Photon recorder's enum: Unity maps to Unity, and anything
            // else to Photon.
            return microphoneType == MicrophoneType.Unity ? Recorder.MicType.Unity : Recorder.MicType.Photon;
        }
    } 
}
