/*
 * Shows a one-time PVP tutorial panel. It starts active only while the ShowedPVPTutorial
 * preference is 0, and once enabled it sets that preference to 1, so later loads keep the panel
 * hidden.
 */
using UnityEngine;
using Boardgame.NonVR.Ui;
using Boardgame.BoardEntities;

public class PVPTutorialView : MonoBehaviour
{
    [SerializeField] private Boardgame.NonVR.Ui.NonVrButton closeButton;
    private const string showedTutorialPlayerPrefsString = "ShowedPVPTutorial";

    private void Awake()
    {
        // GetInt returns 0 for a missing key, so the panel shows on a first run.
        gameObject.SetActive(PlayerPrefs.GetInt(showedTutorialPlayerPrefsString) == 0);
    }

    private void OnEnable()
    {
        PlayerPrefs.SetInt(showedTutorialPlayerPrefsString, 1);
        closeButton.clickCallback += OnCloseButtonClicked;
    }

    private void OnDisable()
    {
        closeButton.clickCallback -= OnCloseButtonClicked;
    }

    private void OnCloseButtonClicked()
    {
        gameObject.SetActive(false);
    }
}
