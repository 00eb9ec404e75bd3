/*
 * Keeps one settings panel visible at a time. ShowSettings reads currentState, hides all eight
 * panels and activates the one that matches, and shows the shared background for every state
 * except the save-game panel.
 */
using UnityEngine;

public class SettingsSelector : MonoBehaviour
{
    /// <summary>
    /// Each value selects one panel in ShowSettings; adding a value needs a panel field, a case, a
    /// show method and a line in HideAllSettings.
    /// </summary>
    public enum ActiveState
    {
        GameSettings,
        LanguageSettings,
        OtherSettings,
        AudioSettings,
        HostGameSettings,
        SkirmishSettings,
        QuickPlaySettings,
        SaveGameSettings
    }

    [SerializeField]
    private GameObject settingsPanelBackground;
    [SerializeField]
    private GameObject gameSettings;
    [SerializeField]
    private GameObject languageSettings;
    [SerializeField]
    private GameObject otherSettings;
    [SerializeField]
    private GameObject audioSettings;
    [SerializeField]
    private GameObject hostGameSettings;
    [SerializeField]
    private GameObject skirmishSettings;
    [SerializeField]
    private GameObject quickPlaySettings;
    [SerializeField]
    private GameObject saveGameSettings;
    
    /// <summary>
    /// Public so it can be set from outside before ShowSettings runs, such as when
    /// LobbyMenuSettingsBehaviour calls it on animator state exit.
    /// </summary>
    public ActiveState currentState;

    public void ShowSettings()
    {
        // The background is optional and null-checked, unlike the panels, which must all be
        // assigned.
        if (settingsPanelBackground != null)
        {
            settingsPanelBackground.SetActive(currentState != ActiveState.SaveGameSettings);
        }

        switch (currentState)
        {
            case ActiveState.GameSettings:
                ShowGameSettings();
                break;
            case ActiveState.LanguageSettings:
                ShowLanguageSettings();
                break;
            case ActiveState.OtherSettings:
                ShowOtherSettings();
                break;
            case ActiveState.AudioSettings:
                ShowAudioSettings();
                break;
            case ActiveState.HostGameSettings:
                ShowHostGameSettings();
                break;
            case ActiveState.SkirmishSettings:
                ShowSkirmishSettings();
                break;
            case ActiveState.QuickPlaySettings:
                ShowQuickPlaySettings();
                break;
            case ActiveState.SaveGameSettings:
                ShowSaveGameSettings();
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// The only show method callable from outside; it bypasses currentState and leaves the
    /// background as it is.
    /// </summary>
    public void ShowGameSettings()
    {
        HideAllSettings();
        gameSettings.SetActive(true);
    }

    void ShowLanguageSettings()
    {
        HideAllSettings();
        languageSettings.SetActive(true);
    }

    void ShowOtherSettings()
    {
        HideAllSettings();
        otherSettings.SetActive(true);
    }

    void ShowAudioSettings()
    {
        HideAllSettings();
        audioSettings.SetActive(true);
    }

    void ShowHostGameSettings()
    {
        HideAllSettings();
        hostGameSettings.SetActive(true);
    }

    void ShowSkirmishSettings()
    {
        HideAllSettings();
        skirmishSettings.SetActive(true);
    }

    private void ShowQuickPlaySettings()
    {
        HideAllSettings();
        quickPlaySettings.SetActive(true);
    }

    void ShowSaveGameSettings()
    {
        HideAllSettings();
        saveGameSettings.SetActive(true);
    }

    /// <summary>
    /// Turns off every panel, so that each show method leaves exactly one active.
    /// </summary>
    void HideAllSettings()
    {
        gameSettings.SetActive(false);
        languageSettings.SetActive(false);
        otherSettings.SetActive(false);
        audioSettings.SetActive(false);
        hostGameSettings.SetActive(false);
        skirmishSettings.SetActive(false);
        quickPlaySettings.SetActive(false);
        saveGameSettings.SetActive(false);
    }
}
