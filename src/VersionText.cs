/*
 * Shows the game's version and the selected platform on this object. UpdateVersionText runs from
 * Init, OnEnable and AppendToVersion. It prefers a LocalizedText's template arguments and
 * otherwise writes a fixed English format into a TMP_Text with a warning. On PlayStation 5, the
 * version comes from the build information when that is available.
 */
using Fidelity;
using Fidelity.Localization;
using Fidelity.UnityMisc;
using Fidelity.VersionInfo;
using TMPro;
using UnityEngine;

/// <summary>
/// This components is used to display game version to user.
/// </summary>
public class VersionText: MonoBehaviour
{
    private ConnectionStringProvider connectionStringProvider;
    private ConfigOverrideController configOverrideController;
    
    /// <summary>
    /// The suffix is replaced rather than added to, so AppendToVersion("dev") followed by
    /// AppendToVersion("qa") gives " - qa".
    /// </summary>
    private string appendedText = "";

    private const string DEFAULT_UNLOCALIZED_TEXT = "Version: {0} {1}";

    public void Init(ConnectionStringProvider connectionStringProvider, ConfigOverrideController configOverrideController)
    {
        this.connectionStringProvider = connectionStringProvider;
        this.configOverrideController = configOverrideController;
        UpdateVersionText();
    }

    private void OnEnable()
    {
        UpdateVersionText();
    }

    private void UpdateVersionText()
    {
        LocalizedText localizedText = GetComponent<LocalizedText>();
        string version = VersionInformation.Version;
        if (MotherbrainGlobalVars.IsRunningOnPlayStation5)
        {
            var buildInformation = BuildInformation.GetInstance();
            if (buildInformation != null)
            {
                version = $"{string.Join(".", buildInformation.versionArray)}.{buildInformation.buildNumber}";
            }
        }
        
        if (localizedText != null)
        {
            // Here the suffix follows the version in argument 0, while the fallback below adds it
            // after the whole string, after the platform.
            localizedText.SetTemplateArgument(0, version + appendedText);
            localizedText.SetTemplateArgument(1, MotherbrainGlobalVars.SelectedPlatform.ToString() ?? "");
            localizedText.GetCurrentText();
        }
        else
        {
            Debug.LogWarning("Please add a LocalizedText to the Version Text object to support nonstandard language fonts! "
                + "(Location: " + gameObject.name + " under " + transform.root.name + ")");
            TMP_Text textComponent = Find.ComponentOnGameObject<TMP_Text>(this);
            if (textComponent != null)
            {
                // For example, version 1.2, platform PC and suffix " - dev" give "Version: 1.2 PC
                // - dev".
                textComponent.text = string.Format(DEFAULT_UNLOCALIZED_TEXT, version, MotherbrainGlobalVars.SelectedPlatform) + appendedText;
            }
        }
    }

    public void AppendToVersion(string append)
    {
        // An empty append still leaves the " - " separator.
        appendedText = " - " + append;
        UpdateVersionText();
    }
}
