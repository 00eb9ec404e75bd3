using UnityEngine;

/// <summary>
/// Holds the OK button of the connectivity popup shown during the intro.
/// </summary>
public class IntroInternetConnectivityPopup : MonoBehaviour
{
    public ClickableButton okButton;
}
