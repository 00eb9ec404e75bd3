/*
 * Holds debug session flags and applies remote configuration overrides. DebugSettings keeps an
 * autostart scene and an offline-mode flag as strings in session state. The cloud configuration
 * controller fetches a versioned JSON file from cloud storage with a local cache fallback, or uses
 * an empty provider. ConfigOverrideController then routes each top-level override key to the
 * handler registered for it, so handlers must be registered before Apply. One handler toggles
 * level entries by scene name; the other resets the PVP settings to their defaults and then fills
 * them from the JSON.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine.Assertions;

public static class DebugSettings
{
    public static bool EnableCloudSyncing = true;

    /// <summary>
    /// Backing value for the scene to load after boot. HasAutoStartScene treats a null or empty
    /// value as no scene.
    /// </summary>
    private static string AutoloadSceneAfterBoot
    {
        get
        {
            return SessionStateWrapper.GetString("AutostartScene", "");
        }
        set
        {
            SessionStateWrapper.SetString("AutostartScene", value);
        }
    }

    public static bool HasAutoStartScene => !string.IsNullOrEmpty(AutoloadSceneAfterBoot);

    /// <summary>
    /// Write-once, read-once value. Setting an empty string clears it. Reading returns the stored
    /// name and clears it, so a second read gives an empty string.
    /// </summary>
    public static string AutostartScene
    {
        set
        {
            if (value == "")
            {
                AutoloadSceneAfterBoot = "";
                return;
            }
            // A second non-empty assignment throws unless the value was read or cleared in
            // between.
            if (!string.IsNullOrEmpty(AutoloadSceneAfterBoot))
                throw new Exception("Cannot set twice");
            AutoloadSceneAfterBoot = value;
            // Removes every occurrence, so "QuestLobbyQuest" is stored as "Lobby".
            if (AutoloadSceneAfterBoot.Contains("Quest"))
                AutoloadSceneAfterBoot = AutoloadSceneAfterBoot.Replace("Quest", "");
        }
        get
        {
            string result = AutoloadSceneAfterBoot;
            AutoloadSceneAfterBoot = "";
            return result;
        }
    }

    /// <summary>
    /// Stored as the string "true" or "false". A missing key reads as false, and so does any stored
    /// value other than "true".
    /// </summary>
    public static bool AutostartInOfflineMode
    {
        get
        {
            return SessionStateWrapper.GetString("AutostartInOfflineMode", "false") == "true";
        }

        set
        {
            SessionStateWrapper.SetString("AutostartInOfflineMode", value ? "true" : "false");
        }
    }
}
/// <summary>
/// Declares no members of its own, so the JSON extension data attribute collects every property
/// into Fields.
/// </summary>
public class ConfigOverride
{
    [JsonExtensionData]
    public IDictionary<string, JToken> Fields;
}
public class ConfigOverrideController
{
    public string AppliedConfigId { get; private set; } = string.Empty;
    public string AppliedConfigName { get; private set; } = string.Empty;

    readonly Dictionary<string, IOverrideHandler> handlers = new Dictionary<string, IOverrideHandler>();

    public void RegisterHandler(string key, IOverrideHandler handler)
    {
        // Dictionary.Add throws on a duplicate key, so each key can have only one handler.
        handlers.Add(key, handler);
    }

    public void Apply(DemeoCloudConfiguration configuration)
    {
        // A null configuration or null override map returns early and leaves the applied id and
        // name unchanged.
        if (configuration?.Overrides == null)
            return;

        AppliedConfigId = configuration.GenerationId ?? string.Empty;
        AppliedConfigName = configuration.ConfigName ?? string.Empty;

        // An unknown key is logged as an error and skipped, so the remaining keys are still
        // applied.
        foreach (var (key, token) in configuration.Overrides)
        {
            if (handlers.TryGetValue(key, out IOverrideHandler handler))
                handler.Apply(token);
            else
                UnityEngine.Debug.LogError("Unhandled config override with key: " + key);
        }
    }
}
/// <summary>
/// GenerationId and ConfigName bind to their own JSON properties. Every other top-level property
/// goes into Overrides, keyed by its property name.
/// </summary>
public class DemeoCloudConfiguration : ICloudConfiguration
{
    public string GenerationId { get; set; } = string.Empty;
    public string ConfigName { get; set; } = string.Empty;

    [JsonExtensionData]
    public IDictionary<string, JToken> Overrides { get; set; } = new Dictionary<string, JToken>();
}

public class DemeoCloudConfigurationController
{
    readonly IConfigurationProvider<DemeoCloudConfiguration> configProvider;

    /// <summary>
    /// For major-minor version "1.2" this gives "_1_2", so each version reads and caches its own
    /// configuration file.
    /// </summary>
    string VersionSuffix => "_" + EvbeDex.VersionInformationExt.MajorMinorVersion.Replace(".", "_");
    string MetadataUri => $"https://www.googleapis.com/storage/v1/b/demeo-public/o/pvpconfiguration{VersionSuffix}.json";
    string DataUri => $"https://www.googleapis.com/download/storage/v1/b/demeo-public/o/pvpconfiguration{VersionSuffix}.json?alt=media";
    /// <summary>
    /// With cloud data it loads from storage and falls back to a per-version cache file under the
    /// persistent data path; without cloud data it uses an empty provider.
    /// </summary>
    public DemeoCloudConfigurationController(bool useCloudData)
    {
        if (useCloudData)
        {
            var fetcher = new GoogleCloudStorageTextLoader(DataUri, MetadataUri);
            var fallback = new LocalStoragePersistentCache(System.IO.Path.Combine(UnityEngine.Application.persistentDataPath, $"cloudConfigCache{VersionSuffix}.json"));
            configProvider = new ConfigurationProvider<DemeoCloudConfiguration>(fetcher, fallback);
        }
        else
        {
            configProvider = new EmptyConfigurationProvider<DemeoCloudConfiguration>();
        }
    }

    /// <summary>
    /// Coroutine that starts the fetch and waits frame by frame until the task completes. It then
    /// passes the task's boolean result and the provider's cached configuration to onDone, which
    /// may be null.
    /// </summary>
    public IEnumerator Fetch(Action<bool, DemeoCloudConfiguration> onDone)
    {
        var fetchTask = configProvider.Fetch();

        yield return new UnityEngine.WaitUntil(() => fetchTask.IsCompleted);

        onDone?.Invoke(fetchTask.Result, configProvider.Cached);
    }

    public DemeoCloudConfiguration Config => configProvider.Cached;
}
public class LevelSequenceConfigurationOverrideHandler : IOverrideHandler
{
    LevelSequenceConfiguration configuration;


    public LevelSequenceConfigurationOverrideHandler(LevelSequenceConfiguration configuration)
    {
        this.configuration = configuration;
    }

    public void Apply(JToken root)
    {
        // Deserializes the token into Enable and Disable scene-name lists. A null diff or a
        // missing level list makes the call do nothing.
        var diff = root.ToObject<LevelSequenceDiff>();

        if (diff == null || configuration.levelDefinitionsList == null)
            return;

        if (diff.Enable != null)
            foreach (var sceneName in diff.Enable)
                SetIsEnabledBySceneName(sceneName, true);
        
        // Disable runs after Enable, so a scene listed in both ends up disabled.
        if (diff.Disable != null)
            foreach (var sceneName in diff.Disable)
                SetIsEnabledBySceneName(sceneName, false);
    }

    void SetIsEnabledBySceneName(string sceneName, bool isEnabled)
    {
        // Only the first entry with a matching scene name changes, and unknown names are ignored.
        var index = configuration.levelDefinitionsList.FindIndex(l => l.sceneName == sceneName);
        if (index != -1)
        {
            // The entry is copied out, changed and stored back, so the list is updated even if its
            // entries are structs, where changing the copy alone would not be enough.
            var entry = configuration.levelDefinitionsList[index];
            entry.isEnabled = isEnabled;
            configuration.levelDefinitionsList[index] = entry;
        }
    }
    public class LevelSequenceDiff
    {
        public List<string> Enable { get; set; }
        public List<string> Disable { get; set; }
    }
}
public class PvpGameConfigurationOverrideHandler : IOverrideHandler
{
    PVPGameConfiguration pvpGameConfiguration;
    readonly PVPGameConfiguration defaultConfig = new PVPGameConfiguration();
    public PvpGameConfigurationOverrideHandler(PVPGameConfiguration pvpGameConfiguration)
    {
        this.pvpGameConfiguration = pvpGameConfiguration;
    }
    public void Apply(JToken root)
    {
        // Each public field is reset from a freshly constructed default, so fields missing from
        // this override do not keep values from an earlier one.
        foreach (var field in typeof(PVPGameConfiguration).GetFields())
        {
            field.SetValue(pvpGameConfiguration, field.GetValue(defaultConfig));
        }
        // Populate then writes only the properties present in the JSON onto the existing object.
        using (var reader = root.CreateReader())
            JsonSerializer.CreateDefault().Populate(reader, pvpGameConfiguration);
    }
}
